#!/bin/bash
# Shared by test.sh and run.sh: installs what is missing, builds, starts and stops the local servers
# (MariaDB, influxd, an SMTP sink), all on 127.0.0.1.
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
DATA="${WELRAVIK_DATA:-$ROOT/.data}"
MYSQL_PORT=${WELRAVIK_MYSQL_PORT:-13306}
INFLUX_PORT=${WELRAVIK_INFLUX_PORT:-18086}
SMTP_PORT=${WELRAVIK_SMTP_PORT:-12525}
export WELRAVIK_DATA=$DATA WELRAVIK_MYSQL_PORT=$MYSQL_PORT WELRAVIK_INFLUX_PORT=$INFLUX_PORT WELRAVIK_SMTP_PORT=$SMTP_PORT

install_missing() {
	local need=""
	command -v mono >/dev/null || need="$need mono-complete"
	command -v xvfb-run >/dev/null || need="$need xvfb xauth"
	command -v mariadbd >/dev/null || need="$need mariadb-server"
	command -v influxd >/dev/null || need="$need influxdb"
	/usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null || need="$need python3-aiosmtpd"
	if [ -n "$need" ]; then
		apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $need || return 1
	fi
	command -v dotnet >/dev/null || { echo "dotnet SDK is missing" >&2; return 1; }
}

build() {
	dotnet build "$ROOT/${1:-Welravik.Server.csproj}" -c Release -nologo -v q 2>&1 | grep -E ' error |rror\(s\)|Warn.*\(s\)' | sort -u
	return ${PIPESTATUS[0]}
}

start_servers() {
	mkdir -p "$DATA"
	start_mariadb && start_influx && start_smtp
}

start_mariadb() {
	local d="$DATA/mysql"
	if [ ! -d "$d/mysql" ]; then
		mkdir -p "$d"
		mariadb-install-db --no-defaults --datadir="$d" --user=root --auth-root-authentication-method=normal >"$DATA/mysql-install.log" 2>&1 || return 1
	fi
	mariadbd --no-defaults --datadir="$d" --socket="$d/mysql.sock" --port=$MYSQL_PORT --bind-address=127.0.0.1 \
		--user=root --pid-file="$d/mysql.pid" --old-mode=UTF8_IS_UTF8MB3,NO_NULL_COLLATION_IDS >"$DATA/mysql.log" 2>&1 &
	for i in $(seq 60); do
		mariadb --no-defaults -S "$d/mysql.sock" -uroot -e 'select 1' >/dev/null 2>&1 && break
		sleep 1
	done
	mariadb --no-defaults -S "$d/mysql.sock" -uroot <"$ROOT/sql/setup.sql" 2>/dev/null
	for f in "$ROOT"/sql/[0-9]*.sql; do
		[ -e "$f" ] && mariadb --no-defaults -S "$d/mysql.sock" -uroot welravik <"$f"
	done
	return 0
}

start_influx() {
	local d="$DATA/influx"
	mkdir -p "$d"
	cat >"$d/influxdb.conf" <<CONF
reporting-disabled = true
bind-address = "127.0.0.1:$((INFLUX_PORT + 1))"
[meta]
  dir = "$d/meta"
[data]
  dir = "$d/data"
  wal-dir = "$d/wal"
[http]
  bind-address = "127.0.0.1:$INFLUX_PORT"
CONF
	influxd -config "$d/influxdb.conf" >"$DATA/influx.log" 2>&1 &
	echo $! >"$d/pid"
	for i in $(seq 30); do
		curl -s "http://127.0.0.1:$INFLUX_PORT/ping" >/dev/null && return 0
		sleep 1
	done
	return 0
}

start_smtp() {
	PYTHONUNBUFFERED=1 /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:$SMTP_PORT >"$DATA/smtp.log" 2>&1 &
	echo $! >"$DATA/smtp.pid"
}

stop_servers() {
	[ -f "$DATA/mysql/mysql.pid" ] && kill "$(cat "$DATA/mysql/mysql.pid")" 2>/dev/null
	[ -f "$DATA/influx/pid" ] && kill "$(cat "$DATA/influx/pid")" 2>/dev/null
	[ -f "$DATA/smtp.pid" ] && kill "$(cat "$DATA/smtp.pid")" 2>/dev/null
	rm -f "$DATA/influx/pid" "$DATA/smtp.pid"
}
