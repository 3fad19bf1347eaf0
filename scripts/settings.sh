#!/usr/bin/env bash
# Points PrintInvoice's user settings at this machine, as the 設定 dialog would: the CUPS queue "PDF" for every
# printer and the portal stand-in's accounts. Mono keeps them in
# ~/.local/share/PrintInvoice/PrintInvoice.exe_Url_<sha1 of file://<exe path>>/user.config.
set -eu
exe=$(cd "$(dirname "$0")/.." && pwd)/PrintInvoice/bin/Debug/net48/PrintInvoice.exe
dir=~/.local/share/PrintInvoice/PrintInvoice.exe_Url_$(printf 'file://%s' "$exe" | sha1sum | cut -c1-40)
mkdir -p "$dir"
printer=${PRINTER:-PDF}
{
  echo '<?xml version="1.0" encoding="utf-8"?>'
  echo '<configuration><userSettings><PrintInvoice.Properties.Settings>'
  for kv in "sagawa3_user_id=${PORTAL_SAGAWA_USER:-test-user}" "sagawa3_user_pass=${PORTAL_SAGAWA_PASS:-test-pass}" \
            "yamato_user_id=${PORTAL_YAMATO_USER:-test-user}" "yamato_user_pass=${PORTAL_YAMATO_PASS:-test-pass}" \
            "printer_name_sagawa=$printer" "printer_name_picking_list=$printer" "printer_name_yamato=$printer" \
            "printer_name_yamato_nekopos=$printer" "printer_tray_name_sagawa=" "printer_tray_name_picking_list=" \
            "IsWizardExecuted=True" "IsUpgraded=True"; do
    printf '  <setting name="%s" serializeAs="String"><value>%s</value></setting>\n' "${kv%%=*}" "${kv#*=}"
  done
  echo '</PrintInvoice.Properties.Settings></userSettings></configuration>'
} > "$dir/user.config"
echo "$dir/user.config"
