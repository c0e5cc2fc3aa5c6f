#!/usr/bin/env bash
# Starts the program on this machine against the stand-ins in stubs/: the stand-in devices
# (127.0.0.1 and 127.0.0.2, one host name) and the central server (https://localhost), with the
# settings of stubs/WDNetAnalyzer.local.config. Arguments go to the program (an IP selects the
# device to test). Build first with `dotnet build`.
set -euo pipefail
cd "$(dirname "$0")/.."
bin=005_WDNetAnalyzer/bin/Debug/net48
cp stubs/WDNetAnalyzer.local.config "$bin/"
mkdir -p /tmp/WDNetAnalyzer/logs
mono stubs/StandIn/bin/Debug/net48/StandIn.exe > /tmp/WDNetAnalyzer/standin.pid &
standin=$!
trap 'kill $standin' EXIT
sleep 2
cd "$bin"
SSDP_ADDRESS=127.0.0.1:1900 mono WDNetAnalyzer.exe "$@"
