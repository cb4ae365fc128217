#!/usr/bin/env bash
# Builds everything (which lays CallistoX into Plugins/CallistoX/ beside callisto.exe) and starts
# the server program, on this desktop's display or, without one, on a virtual one. The stand-ins
# for the outside web hosts (stubs/) run beside it and are reached through http_proxy.
set -e
cd "$(dirname "$0")"
dotnet build Callisto.slnx -v quiet -nologo
cd 001_callisto/bin/Debug/net48
exec 3< <(exec python3 ../../../../stubs/stubs.py 0)
stubs=$!
trap 'kill $stubs' EXIT
read -r port <&3
export http_proxy=http://127.0.0.1:$port
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then mono callisto.exe; else xvfb-run -a mono callisto.exe; fi
