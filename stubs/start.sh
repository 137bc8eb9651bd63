#!/usr/bin/env bash
# Starts AC200Diagnostics with the AC210 controller stand-in (stubs/ac210.py) on a serial link
# (a pseudo-terminal) and a network link (TCP on 127.0.0.1). Needs the .NET SDK, mono, gcc, python3.
# Settings: AC210_TTY (default /tmp/ttyAC210), AC210_TCP_PORT (default 5210), extra options for
# the stand-in as arguments (e.g. --version 10138 --takeoff 5400 runs.csv).
set -e
cd "$(dirname "$0")/.."
tty_path=${AC210_TTY:-/tmp/ttyAC210}
tcp_port=${AC210_TCP_PORT:-5210}
dotnet build src/AC200Diagnostics.csproj -nologo -v q
gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
python3 stubs/ac210.py --tty "$tty_path" --tcp "$tcp_port" "$@" &
stand_in=$!
trap 'kill $stand_in 2>/dev/null' EXIT
sleep 1
echo "Type into the port box: $tty_path (serial link) or 127.0.0.1:$tcp_port (network link)"
LD_PRELOAD="$PWD/stubs/ptyshim.so" mono src/bin/Debug/net48/AC200Diagnostics.exe
