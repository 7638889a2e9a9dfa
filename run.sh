#!/usr/bin/env bash
# Starts the game as a user would: the stand-in servers (the game's REST server and the Photon
# relay) on this machine unless they already run, then the start (example/) reading its input
# lines from this terminal. Another terminal running this script with its own GAME_DATA_DIR joins
# the same servers as a second player.
#   GAME_DATA_DIR     this player's settings folder (default: data/ here)
#   GAME_SERVER_PORT  the REST server stand-in's port (default 5080)
#   GAME_PHOTON_PORT  the Photon relay stand-in's port (default 5055)
# Other GAME_* settings (see README) are passed on as they are.
set -e
cd "$(dirname "$0")"
export GAME_SERVER_PORT=${GAME_SERVER_PORT:-5080}
export GAME_PHOTON_PORT=${GAME_PHOTON_PORT:-5055}
export GAME_DATA_DIR=${GAME_DATA_DIR:-$PWD/data}
export GAME_SERVER_URL=http://127.0.0.1:$GAME_SERVER_PORT
export GAME_PHOTON_RELAY=127.0.0.1:$GAME_PHOTON_PORT
mkdir -p "$GAME_DATA_DIR"

dotnet build example/Example.csproj -nologo -v q >/dev/null
dotnet build stubs/GameServer/GameServer.csproj -nologo -v q >/dev/null
dotnet build stubs/PhotonRelay/PhotonRelay.csproj -nologo -v q >/dev/null

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
servers=()
trap 'kill "${servers[@]}" 2>/dev/null || true' EXIT
if ! listening "$GAME_SERVER_PORT"; then
	dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll "$GAME_SERVER_PORT" >"$GAME_DATA_DIR/server.log" 2>&1 &
	servers+=($!)
fi
if ! listening "$GAME_PHOTON_PORT"; then
	dotnet stubs/PhotonRelay/bin/Debug/net10.0/PhotonRelay.dll "$GAME_PHOTON_PORT" >"$GAME_DATA_DIR/relay.log" 2>&1 &
	servers+=($!)
fi
for i in $(seq 50); do listening "$GAME_SERVER_PORT" && listening "$GAME_PHOTON_PORT" && break; sleep 0.2; done

dotnet example/bin/Debug/net10.0/Example.dll
