#!/usr/bin/env bash
# Builds the downloader and runs it against the stand-in launcher server (stubs/ served on loopback).
cd "$(dirname "$0")/.." || exit 1
dotnet build -nologo -v q || exit 1
root=$PWD
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 -m http.server "$port" --bind 127.0.0.1 --directory stubs >/dev/null 2>&1 &
server=$!
tmp=$(mktemp -d)
trap 'kill $server; rm -rf "$tmp"' EXIT
for i in $(seq 50); do (: >/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
mkdir "$tmp/FC_Data" && touch "$tmp/FC_Data/stale" && cd "$tmp" || exit 1
run() { script -qec "'$root/bin/Debug/net10.0/MC_Data_Downloader' http://127.0.0.1:$port/launcher/$1" /dev/null </dev/null; }
run
code=$?
pass=0 fail=0
check() {
  local name=$1; shift
  if "$@"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $name"; fi
}
echo
check "exit code is 0" [ $code -eq 0 ]
check "three-field file arrived" cmp -s FC_Data/readme.txt "$root/stubs/launcher/readme.txt"
check "six-field file arrived under field 1" cmp -s FC_Data/config/pack.txt "$root/stubs/launcher/data/pack.txt"
check "nothing else is left" [ "$(find . -type f | sort)" = "$(printf './FC_Data/config/pack.txt\n./FC_Data/readme.txt')" ]
run data/ >/dev/null 2>&1
check "a failed download stops the program with an error" [ $? -ne 0 ]
echo "$pass passed, $fail failed"
[ $fail -eq 0 ]
