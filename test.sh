#!/bin/bash
# Builds the whole solution and runs every test under Mono.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build DriverUpdate.slnx -nologo -v q
dotnet test tests/Tests.csproj --no-build -nologo --filter "Category!=Service"
# The Service tests run the download service stand-in on 127.0.0.1:443, which one process at a time
# can hold: test runs on this machine take turns through its lock.
stubs/service/setup.sh
flock -w 900 /tmp/driverupdate-service.lock dotnet test tests/Tests.csproj --no-build -nologo --filter "Category=Service"
