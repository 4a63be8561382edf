#!/bin/bash
# Builds the whole solution and runs every test under Mono.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build DriverUpdate.slnx -nologo -v q
dotnet test tests/Tests.csproj --no-build -nologo
