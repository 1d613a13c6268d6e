#!/usr/bin/env bash
# A stand-in for the CU950 control panel, a device these machines lack; it is not the panel.
# It connects to the library at host and port (arguments, default 127.0.0.1 7001), sends each
# line read from standard input as one STX...ETX frame, sends the link code frame @CU650 every
# 5 seconds while it runs, and prints each frame the library writes to the panel on its own line.
host=${1:-127.0.0.1}
port=${2:-7001}
exec 3<>"/dev/tcp/$host/$port" || exit 1

# Frames from the library: read up to each ETX and print what follows its STX.
( while IFS= read -r -d $'\003' frame <&3; do printf '%s\n' "${frame##*$'\002'}"; done
  echo "connection closed" >&2; kill $$ ) &
reader=$!
( while :; do printf '\002@CU650\003' >&3; sleep 5 3>&-; done ) &
link=$!
trap 'kill $reader $link 2>/dev/null' EXIT
trap 'exit 0' TERM INT

while IFS= read -r line; do
    printf '\002%s\003' "$line" >&3
done
