#!/usr/bin/env bash
# Starts the program on this machine: Debian packages and CUPS (scripts/setup.sh), the npm restore and the build when
# not yet done, the portal stand-in, then PrintInvoice, or PrintPickingList with the argument "pickinglist".
# It runs on $DISPLAY when one is set, else under xvfb-run.
set -eu
cd "$(dirname "$0")/.."
bash scripts/setup.sh
[ -d node_modules/pdf-lib ] || npm ci --no-audit --no-fund
[ -f PrintInvoice/bin/Debug/net48/PrintInvoice.exe ] || dotnet build PrintInvoice.sln
eval "$(bash scripts/portal.sh)"
exe=PrintInvoice/bin/Debug/net48/PrintInvoice.exe
[ "${1:-}" = pickinglist ] && exe=PrintPickingList/bin/Debug/net48/PrintPickingList.exe
if [ -n "${DISPLAY:-}" ]; then exec mono "$exe"; fi
exec xvfb-run -a mono "$exe"
