#!/usr/bin/env bash
# Builds everything (which lays CallistoX into Plugins/CallistoX/ beside callisto.exe) and starts
# the server program, on this desktop's display or, without one, on a virtual one, with the
# stand-ins for outside web hosts.
set -e
cd "$(dirname "$0")"
dotnet build Callisto.slnx -v quiet -nologo
cd 001_callisto/bin/Debug/net48
export MONO_IOMAP=all
# The stand-ins for outside web hosts (stubs/server.py), reached as the program's HTTP proxy.
python3 ../../../../stubs/server.py 8631 & stubs=$!
trap 'kill $stubs' EXIT
export http_proxy=http://127.0.0.1:8631
if [ -n "$DISPLAY" ]; then mono callisto.exe; else xvfb-run -a mono callisto.exe; fi
