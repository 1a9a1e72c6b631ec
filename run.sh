#!/usr/bin/env bash
# Starts the game server stand-in and the example (the game, as Unity's player would run it) together.
# Typed commands go to the example on standard input; the server stops when the example ends.
# usage: ./run.sh [--debug] [--bot] [--unlock-all] [--prefs DIR]
set -e
cd "$(dirname "$0")"
dotnet build -v q -nologo stubs/GameServer/GameServer.csproj >/dev/null
dotnet build -v q -nologo example/Example.csproj >/dev/null
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
sleep 1
dotnet example/bin/Debug/net10.0/Example.dll "$@"
