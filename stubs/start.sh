#!/usr/bin/env bash
# Starts the launcher with the stand-ins of stubs/: builds the launcher and the stand-in game,
# registers the stand-in (HKLM: run as root), starts the stand-in update server with this script's
# arguments (see update_server.py --help) and stops it when the launcher ends. Needs a display.
set -e
cd "$(dirname "$0")/.."
dotnet build src/Autorun.csproj
dotnet build stubs/Game/Game.csproj
game=stubs/Game/bin/Debug/net48/Game.exe
mono $game register
python3 stubs/update_server.py --patch $game "$@" &
trap "kill $!" EXIT
MONO_IOMAP=all mono src/bin/Debug/net48/Autorun.exe -path src
