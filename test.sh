#!/bin/bash
# Builds the solution and runs the xunit tests under Mono in a virtual display.
set -e
cd "$(dirname "$0")"
dotnet build Relayer.slnx -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
cd tests/bin/Debug/net48
MONO_IOMAP=all xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" Relayer.Tests.dll "$@"
