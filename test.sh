#!/bin/bash
# Builds the server and its tests, starts the local servers the tests use, runs the tests under Mono
# and prints "N passed, N failed".
. "$(dirname "$0")/scripts/env.sh"
install_missing || exit 1
build tests/Welravik.Tests/Welravik.Tests.csproj || { echo "0 passed, 1 failed"; exit 1; }
start_servers
trap stop_servers EXIT
OUT="$ROOT/tests/Welravik.Tests/bin/Release/net48"
mkdir -p "$DATA/home"
# the tests keep the (Mono file) registry, ~/.mono/registry, in the data folder
cd "$OUT" && HOME="$DATA/home" mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
	Welravik.Tests.dll -noshadow -parallel none -xml "$DATA/results.xml" "$@"
rc=$?
passed=$(grep -o 'passed="[0-9]*"' "$DATA/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$DATA/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
errors=$(grep -o 'errors="[0-9]*"' "$DATA/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, $(( ${failed:-0} + ${errors:-0} )) failed"
[ $rc -eq 0 ] && [ -n "$passed" ] && [ "${failed:-0}" = 0 ]
