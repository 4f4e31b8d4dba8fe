#!/usr/bin/env bash
# Builds everything and runs all the tests under mono (under Xvfb where there is no display).
set -e
cd "$(dirname "$0")"
./build.sh
runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
export MONO_IOMAP=all LD_LIBRARY_PATH="$PWD/stubs/build${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
xvfb=(); [ -n "$DISPLAY" ] || xvfb=(xvfb-run -a)
"${xvfb[@]}" mono "$runner" tests/bin/Debug/net48/Mu.Tests.dll -noshadow -parallel none
