#!/usr/bin/env bash
# Build and test: builds the solution, then runs the xunit tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build CallCentre.sln
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# Each test hosts the web root in an application domain of its own; file watching is not needed.
MONO_IOMAP=all MONO_MANAGED_WATCHER=disabled mono "$runner" tests/bin/Debug/net48/CallCentre.Tests.dll -parallel none
