#!/usr/bin/env bash
# Builds, links COM5 to the vehicle's radio stand-in through socat, and runs the example host.
# Usage: ./start.sh stubs/XbeeDevice/measures.txt
# The radio stand-in prints the commands it gets to this console; the scripts' Debug lines go to unity.log.
set -e
here=$(cd "$(dirname "$0")" && pwd)
measures=${1:?usage: ./start.sh MEASURES_FILE}
dotnet build "$here/example/Example.csproj" -v q -nologo >/dev/null
dotnet build "$here/stubs/XbeeDevice/XbeeDevice.csproj" -v q -nologo >/dev/null
socat pty,raw,echo=0,link=COM5 pty,raw,echo=0,link=xbee &
socat_pid=$!
trap 'kill $device_pid $socat_pid 2>/dev/null' EXIT
while [ ! -e COM5 ] || [ ! -e xbee ]; do sleep 0.1; done
dotnet "$here/stubs/XbeeDevice/bin/Debug/net10.0/XbeeDevice.dll" "$measures" xbee &
device_pid=$!
dotnet "$here/example/bin/Debug/net10.0/Example.dll" 2>>unity.log
