#!/bin/bash
# Installs what is missing, builds the server, starts the local servers it uses (MariaDB, influxd, an SMTP
# sink, all on 127.0.0.1) and runs it under Mono with config/configure.xml (under xvfb-run when there is no
# display). The local servers are stopped when the server exits.
. "$(dirname "$0")/scripts/env.sh"
install_missing || exit 1
build Welravik.Server.csproj || exit 1
start_servers
trap stop_servers EXIT

# config/configure.xml with the ports of the servers just started
BUS_PORT=${WELRAVIK_BUS_PORT:-17100}
sed -e "s/13306/$MYSQL_PORT/; s/18086/$INFLUX_PORT/; s/port=\"17100\"/port=\"$BUS_PORT\"/" \
	"$ROOT/config/configure.xml" >"$DATA/configure.xml"

# the mail service reads its SMTP settings from the (Mono) registry: point them at the local sink
REG="$HOME/.mono/registry/CurrentUser/software/solrenex/smtp"
mkdir -p "$REG"
cat >"$REG/values.xml" <<XML
<values>
<value name="server" type="string">127.0.0.1</value>
<value name="port" type="int">$SMTP_PORT</value>
<value name="from" type="string">welravik@127.0.0.1</value>
<value name="ssl" type="string">False</value>
<value name="user" type="string"></value>
<value name="password" type="string"></value>
</values>
XML

EXE="$ROOT/bin/Release/net48/Welravik.Server.exe"
if [ -z "$DISPLAY" ]; then
	xvfb-run -a -s "-screen 0 1280x900x24" mono "$EXE" "$DATA/configure.xml"
else
	mono "$EXE" "$DATA/configure.xml"
fi
