#!/bin/bash
# Builds the solution and runs the xunit tests under Mono in a virtual display. The console runner
# is copied next to the tests so that the application's data folder is found beside the entry program.
# Each test is listed as it runs, and a crash ends the run at once, without a debugger's dump.
set -e
cd "$(dirname "$0")"
dotnet build Relayer.slnx -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
cd tests/bin/Debug/net48
cp "$packages"/xunit.runner.console/2.9.3/tools/net48/* .
MONO_IOMAP=all MONO_DEBUG=no-gdb-backtrace timeout 1800 xvfb-run -a mono xunit.console.exe Relayer.Tests.dll -noshadow -verbose "$@"
