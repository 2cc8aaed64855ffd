#!/usr/bin/env bash
# Starts the stand-in servers (LorvevexStubs.exe) on 127.0.0.1:$PORT and the program, pointed at
# them through the exe.config appSetting LorvevexApiBaseUrl. Needs mono and an X display.
set -euo pipefail
cd "$(dirname "$0")/.."
PORT="${PORT:-5123}"
dotnet build stubs/Stubs.csproj -v q -nologo
dotnet build src/Lorvevex.csproj -v q -nologo
mono stubs/bin/Debug/net48/LorvevexStubs.exe "$PORT" &
STUB=$!
trap 'kill $STUB 2>/dev/null || true' EXIT
sleep 1
sed -i "s#key=\"LorvevexApiBaseUrl\" value=\"[^\"]*\"#key=\"LorvevexApiBaseUrl\" value=\"http://127.0.0.1:$PORT/lorvevex/api/\"#" src/bin/Debug/net48/Lorvevex.exe.config
mono src/bin/Debug/net48/Lorvevex.exe
