#!/bin/bash
# Builds the solution and runs its tests inside a private network namespace that has loopback only,
# so that no test traffic leaves the machine and broadcast discovery stays on it.
set -e
cd "$(dirname "$0")"
dotnet build TIPS.sln -c Debug -nologo -v q
export MONO_IOMAP=all
exec unshare -rn bash -c '
set -e
ip link set lo up
ip route add default dev lo
ip route add broadcast 255.255.255.255 dev lo table local || true
xvfb-run -a dotnet test TIPS.sln -c Debug --no-build -nologo "$@"
' bash "$@"
