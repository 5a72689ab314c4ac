#!/usr/bin/env bash
# Builds the example and the Terminal Server stand-in, starts the stand-in on 127.0.0.1:21000 with
# the scripts here and terminal T01, and runs the example under Xvfb for terminal T01, lane LANE1,
# with the arguments given (default: Function=Purchase Amount=1000) and the configuration file
# $CONFIG (default example.config). Receipts go to receipts.txt here.
set -e
cd "$(dirname "$0")"
dotnet build ../stubs/TerminalServer/TerminalServer.csproj -c Release -nologo -v q
dotnet build Example.csproj -c Release -nologo -v q
export MONO_IOMAP=all LANG=C
mono ../stubs/TerminalServer/bin/Release/net48/TerminalServer.exe 21000 scripts T01 &
server=$!
trap 'kill $server' EXIT
sleep 1
[ $# -gt 0 ] || set -- Function=Purchase Amount=1000
xvfb-run -a mono bin/Release/net48/Example.exe "${CONFIG:-example.config}" T01 LANE1 "$@"
