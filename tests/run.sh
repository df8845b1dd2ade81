#!/usr/bin/env bash
# The test command: builds every part, starts the database stand-in and runs the tests under Mono
# (the tests start the web API stand-in themselves). The runner's summary ends in its "Total:" line.
set -e
cd "$(dirname "$0")/.."
dotnet build WorkPlanWebSync.slnx -nologo -v q
bash stubs/db/start.sh
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
mono "$runner" tests/bin/Debug/net48/Fennotor.WorkPlan.WebSync.Tests.dll -parallel none -noshadow "$@"
