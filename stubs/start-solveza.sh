#!/usr/bin/env bash
# Starts SolveZa on this machine with the stand-ins it needs: the support-site stand-in on
# 127.0.0.1:${SUPPORT_SITE_PORT:-8090}, and the machine's registry values from
# stubs/machine-registry (model DEMO-BOOK14, Windows build 22631, system control service 3.2.0.0
# with CDN and live update on). SolveZa's log lines go to standard output. Build first (test.sh).
# SOLVEZA_TOKEN_KEY must hold the key that the token service (stubs/token-service) signs with.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
: "${SOLVEZA_TOKEN_KEY:?set SOLVEZA_TOKEN_KEY to the key that stubs/token-service/sign.py signs with}"

# Mono counts a socket in TIME-WAIT (state 06) as a listener, so Program would skip its port.
time_wait() { grep -qE '^ *[0-9]+: [0-9A-F]+:(60FE|60FF|6100) [0-9A-F]+:[0-9A-F]+ 06 ' /proc/net/tcp; }
if time_wait; then
  echo "waiting until no socket in TIME-WAIT holds a port of 24830-24832 (Mono would count it as taken)"
  while time_wait; do sleep 1; done
fi

registry=$(mktemp -d)
cp -r "$root/stubs/machine-registry/." "$registry"
python3 "$root/stubs/support-site/server.py" --port "${SUPPORT_SITE_PORT:-8090}" > "$registry/support-site.url" &
site=$!
trap 'kill $site 2>/dev/null; rm -rf "$registry"' EXIT
until [ -s "$registry/support-site.url" ]; do sleep 0.1; done

export MONO_REGISTRY_PATH="$registry"
export SOLVEZA_SUPPORT_SITE=$(cat "$registry/support-site.url")
# The working folder is the temporary one, where the service stand-in's queue marker file lands.
cd "$registry"
mono "$root/SolveZa/bin/Debug/net48/SolveZa.exe"
