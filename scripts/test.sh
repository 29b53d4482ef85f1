#!/usr/bin/env bash
# Builds and starts the site, runs the tests against it and stops it; fails when a test fails.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
trap 'bash "$top/scripts/stop.sh"' EXIT
bash "$top/scripts/start.sh"
dotnet test "$top/tests/ProductRetailTests.csproj" -nologo
