#!/usr/bin/env bash
# Installs what is missing (Mono, gcc, make, curl), builds the native stand-ins and the solution, and
# runs the tests.
set -euo pipefail
cd "$(dirname "$0")"

missing=()
dpkg -s mono-complete >/dev/null 2>&1 || missing+=(mono-complete)
command -v gcc >/dev/null || missing+=(gcc)
command -v make >/dev/null || missing+=(make)
command -v curl >/dev/null || missing+=(curl)
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}"
fi

make -C stubs/native
dotnet build BackEnd.slnx
log=$(mktemp)
dotnet test BackEnd.slnx --no-build | tee "$log"
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' "$log"
rm -f "$log"
