#!/bin/bash
# Builds everything and runs the tests under Mono, with a virtual display for the window.
set -e
cd "$(dirname "$0")"
dotnet build tests/EvreRa.Tests/EvreRa.Tests.csproj -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all LANG=C.UTF-8 LC_ALL=C.UTF-8
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/EvreRa.Tests/bin/Debug/net48/EvreRa.Tests.dll -noshadow -noappdomain -parallel none | tee /tmp/evrera-tests.log
status=${PIPESTATUS[0]}
grep -oE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+" /tmp/evrera-tests.log | tail -1 | awk -F'[:,] *' '{print "tests: " $2-$4-$6 " passed, " $4+$6 " failed"}'
exit $status
