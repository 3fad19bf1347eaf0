#!/usr/bin/env bash
# Builds everything and runs all tests under Xvfb, with the portal stand-in and the CUPS PDF printer running.
set -eu
cd "$(dirname "$0")/.."
[ -d node_modules/pdf-lib ] || npm ci --no-audit --no-fund
dotnet build PrintInvoice.sln
eval "$(bash scripts/portal.sh)"
xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test PrintInvoice.sln --no-build "$@"
