#!/bin/bash
# Builds the program and its tests, sets up the stand-ins (stubs/host/prepare.sh) and runs every test under Xvfb.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/BRABEZO.Tests -nologo -v q
. stubs/host/prepare.sh
bash stubs/card/propagate.sh qscd2048 >/dev/null
xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/BRABEZO.Tests/bin/Debug/net48/BRABEZO.Tests.dll -noshadow "$@"
