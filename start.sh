#!/usr/bin/env bash
# Builds everything (which lays CallistoX into Plugins/CallistoX/ beside callisto.exe) and starts
# the server program, on this desktop's display or, without one, on a virtual one.
set -e
cd "$(dirname "$0")"
dotnet build Callisto.slnx -v quiet -nologo
cd 001_callisto/bin/Debug/net48
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then exec mono callisto.exe; else exec xvfb-run -a mono callisto.exe; fi
