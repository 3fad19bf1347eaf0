#!/usr/bin/env bash
# Starts the portal stand-in (stubs/portal) in the background unless it already answers, and waits until it does.
# Prints the host routing that the WebView2 stand-in needs: eval "$(bash scripts/portal.sh)"
set -eu
cd "$(dirname "$0")/.."
if ! curl -s -o /dev/null http://127.0.0.1:${PORTAL_HTTP_PORT:-8080}/_stub/sagawa; then
  nohup node stubs/portal/server.js > "${TMPDIR:-/tmp}/portal-stand-in.log" 2>&1 &
  for i in $(seq 1 50); do curl -s -o /dev/null http://127.0.0.1:${PORTAL_HTTP_PORT:-8080}/_stub/sagawa && break; sleep 0.2; done
fi
p=${PORTAL_HTTPS_PORT:-8443}
echo "export WEBVIEW2_HOST_RULES='MAP *.sagawa-exp.co.jp 127.0.0.1:$p, MAP *.kuronekoyamato.co.jp 127.0.0.1:$p, MAP ajax.googleapis.com 127.0.0.1:$p'"
