#!/usr/bin/env bash
# Installs from Debian what building, running and testing need on Linux, and starts the CUPS PDF printer.
set -eu
export DEBIAN_FRONTEND=noninteractive
pkgs="mono-complete libgdiplus xvfb xauth chromium fonts-ipaexfont-gothic cups printer-driver-cups-pdf poppler-utils curl openssl"
command -v node >/dev/null 2>&1 || pkgs="$pkgs nodejs npm"
missing=""
for p in $pkgs; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -qq
  apt-get install -y -qq --no-install-recommends $missing >/dev/null
fi
# The printer stand-in: CUPS with the cups-pdf queue "PDF"; each job ends as a PDF file in ~/PDF of the user who printed (/root/PDF for root).
if ! lpstat -r 2>/dev/null | grep -q "is running"; then
  mkdir -p /var/run/cups
  /usr/sbin/cupsd
  for i in $(seq 1 20); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.5; done
fi
lpadmin -p PDF -v cups-pdf:/ -E -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
cupsenable PDF; cupsaccept PDF
