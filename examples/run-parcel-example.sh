#!/usr/bin/env bash
# Builds part 002's example and the UPS stand-in, starts the stand-in on a free port, runs the example
# through it (http_proxy) and stops the stand-in. Arguments go to the example: [TRACKING_NUMBER [USERNAME]].
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build examples/ParcelExample/ParcelExample.csproj -v q -nologo >/dev/null
dotnet build stubs/UpsStandIn/UpsStandIn.csproj -v q -nologo >/dev/null
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
log=$(mktemp)
mono stubs/UpsStandIn/bin/Debug/net48/UpsStandIn.exe "$port" >"$log" 2>&1 &
standin=$!
trap 'kill $standin 2>/dev/null; rm -f "$log"' EXIT
for _ in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.1; done
http_proxy=http://127.0.0.1:$port mono examples/ParcelExample/bin/Debug/net48/ParcelExample.exe "$@"
