#!/bin/bash
# Builds and runs the tests under Mono, with the SQL Server stand-in they need.
set -e
cd "$(dirname "$0")/.."
bash scripts/install.sh
bash stubs/SqlServer/start.sh
dotnet test tests/BraneVex.Tests/BraneVex.Tests.csproj
