#!/usr/bin/env bash
# Starts Selvofen Paint under Mono with its stand-ins: the board (playing the touch script given
# as $1, if any) and the host's Pot.dll, which reads commands from a FIFO and logs its calls.
set -e
script=${1:+$(realpath "$1")}
cd "$(dirname "$0")"
dotnet build src -nologo -v q
make -s -C stubs
out=src/bin/Debug/net48
run=$(mktemp -d)
mkfifo "$run/commands"
export SELVOFEN_POT_COMMANDS="$run/commands" SELVOFEN_POT_LOG="${SELVOFEN_POT_LOG:-$run/pot.log}"
"$out/board" -i "${SELVOFEN_IDENTITY:-SN=SV0001;FW=2;SIZE=65;X=240;Y=135;LED=5788;SCALE=16;SHRINK=1;AJ=1}" ${script:+"$script"} > "$run/board" &
board=$!
trap 'kill $board' EXIT
until [ -s "$run/board" ]; do sleep 0.1; done
export SELVOFEN_BOARD="$(head -n 1 "$run/board")"
echo "board on $SELVOFEN_BOARD; commands: echo hide > $SELVOFEN_POT_COMMANDS; host log: $SELVOFEN_POT_LOG"
if [ -n "$DISPLAY" ]; then mono "$out/Selvofen.Paint.exe"; else xvfb-run -a mono "$out/Selvofen.Paint.exe"; fi
