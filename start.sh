#!/usr/bin/env bash
# Starts Selvofen Paint under Mono with its stand-ins: the board (playing the touch script given,
# if any; with -s a serial board on COM1, a link in the run folder to its pty) and the host's
# Pot.dll, which reads commands from a FIFO and logs its calls.
set -e
if [ "$1" = -s ]; then serial=-s; shift; fi
script=${1:+$(realpath "$1")}
cd "$(dirname "$0")"
dotnet build src -nologo -v q
make -s -C stubs
out=$PWD/src/bin/Debug/net48
run=$(mktemp -d)
mkfifo "$run/commands"
export SELVOFEN_POT_COMMANDS="$run/commands" SELVOFEN_POT_LOG="${SELVOFEN_POT_LOG:-$run/pot.log}"
"$out/board" $serial -i "${SELVOFEN_IDENTITY:-SN=SV0001;FW=2;SIZE=65;X=240;Y=135;LED=5788;SCALE=16;SHRINK=1;AJ=1}" ${script:+"$script"} > "$run/board" &
board=$!
trap 'kill $board' EXIT
until [ -s "$run/board" ]; do sleep 0.1; done
pty=$(head -n 1 "$run/board")
if [ -n "$serial" ]; then
  # Mono's SerialPort opens COM1 as a path and sets its modem lines, which a pty has not.
  ln -s "$pty" "$run/COM1"
  export SELVOFEN_SERIAL_PORT=COM1 LD_PRELOAD=$PWD/stubs/bin/libmodemlines.so
  cd "$run"
else
  export SELVOFEN_BOARD=$pty
fi
echo "board on $pty; commands: echo hide > $SELVOFEN_POT_COMMANDS; host log: $SELVOFEN_POT_LOG"
if [ -n "$DISPLAY" ]; then mono "$out/Selvofen.Paint.exe"; else xvfb-run -a mono "$out/Selvofen.Paint.exe"; fi
