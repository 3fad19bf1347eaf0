/*
 * Shows the stored user settings in a dialog, lets the user edit them, and writes them back only
 * on OK. The constructor builds the controls, then load_settings fills the text boxes and, through
 * set_printer_list and set_tray_list, the printer and tray lists. Changing the Sagawa or
 * picking-list printer rebuilds that printer's tray list and tries to keep the tray already
 * chosen. On OK every field is copied into Settings.Default and saved. The auto-start shortcut is
 * touched only when the checkbox differs from its state at load.
 */
using PrintInvoice.Properties;
using System;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace PrintInvoice
{
    /// <summary>
    /// 設定画面。ジョブが読むユーザー設定を表示・編集し、OK で保存する。キャンセルでは何も変えない。
    /// </summary>
    public partial class FrmSetting : Form
    {
        // スタートアップに置くショートカットの名前
        private const string app_name = "送り状自動印刷2";

        // 画面を開いた時点の自動起動の状態（変わったときだけ反映する）
        private bool auto_start_enabled;

        public FrmSetting()
        {
            InitializeComponent();

            // load_settings writes into the controls that InitializeComponent creates, so it must
            // run after it.
            load_settings();
        }

        private void load_settings()
        {
            txtSagawaUserId.Text = Settings.Default.sagawa3_user_id;
            txtSagawaUserPass.Text = Settings.Default.sagawa3_user_pass;
            txtYamatoUserId.Text = Settings.Default.yamato_user_id;
            txtYamatoUserPass.Text = Settings.Default.yamato_user_pass;

            set_printer_list(cmbPrinterSagawa, Settings.Default.printer_name_sagawa);
            // The tray list is built from the printer selected just above, so each printer list
            // must be filled before its tray list; the two Yamato printers have no tray list.
            set_tray_list(cmbTraySagawa, selected_text(cmbPrinterSagawa), Settings.Default.printer_tray_name_sagawa);
            set_printer_list(cmbPrinterPickingList, Settings.Default.printer_name_picking_list);
            set_tray_list(cmbTrayPickingList, selected_text(cmbPrinterPickingList), Settings.Default.printer_tray_name_picking_list);
            set_printer_list(cmbPrinterYamato, Settings.Default.printer_name_yamato);
            set_printer_list(cmbPrinterYamatoNekopos, Settings.Default.printer_name_yamato_nekopos);

            auto_start_enabled = AutoStartShortcutHelper.IsEnabled(app_name);
            chkAutoStart.Checked = auto_start_enabled;
        }

        /// <summary>
        /// インストール済みのプリンターを一覧にして printer_name を選ぶ。一覧に無い設定値も消えないよう残し、
        /// 未設定なら既定のプリンターを選ぶ。
        /// </summary>
        internal static void set_printer_list(ComboBox cmb, string printer_name)
        {
            cmb.Items.Clear();

            foreach (string name in PrinterSettings.InstalledPrinters)
            {
                if (!cmb.Items.Contains(name))
                {
                    cmb.Items.Add(name);
                }
            }

            if (string.IsNullOrEmpty(printer_name))
            {
                // An empty setting falls back to the name held by a fresh PrinterSettings; the
                // next check tests it again because this name can also be empty.
                printer_name = new PrinterSettings().PrinterName;
            }

            if (!string.IsNullOrEmpty(printer_name) && !cmb.Items.Contains(printer_name))
            {
                // A saved name that is no longer installed, such as a removed printer, is appended
                // so it stays selected and is saved back unchanged on OK.
                cmb.Items.Add(printer_name);
            }

            // Selecting an item fires SelectedIndexChanged, which for the Sagawa and picking-list
            // combos rebuilds the tray list with an empty tray; load_settings then rebuilds it
            // again with the saved tray.
            cmb.SelectedItem = printer_name;
        }

        /// <summary>
        /// printer_name の給紙トレイ（PaperSource.SourceName）を一覧にして tray_name を選ぶ。
        /// 一覧に無い設定値は残し、未設定なら先頭のトレイを選ぶ。
        /// </summary>
        internal static void set_tray_list(ComboBox cmb, string printer_name, string tray_name)
        {
            cmb.Items.Clear();

            if (!string.IsNullOrEmpty(printer_name))
            {
                PrinterSettings ps = new PrinterSettings();
                ps.PrinterName = printer_name;

                // A name that is not a valid printer yields no trays, so the list holds at most
                // the saved tray name.
                if (ps.IsValid)
                {
                    foreach (PaperSource source in ps.PaperSources)
                    {
                        if (!cmb.Items.Contains(source.SourceName))
                        {
                            cmb.Items.Add(source.SourceName);
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(tray_name) && !cmb.Items.Contains(tray_name))
            {
                cmb.Items.Add(tray_name);
            }

            // With trays "Auto" and "Tray 1", an empty tray_name selects "Auto" at index 0, while
            // tray_name "Tray 2" is first appended and then selected.
            if (!string.IsNullOrEmpty(tray_name))
            {
                cmb.SelectedItem = tray_name;
            }
            else if (cmb.Items.Count > 0)
            {
                cmb.SelectedIndex = 0;
            }
        }

        // 印刷処理はトレイ名に Contains を使うので、未選択は null ではなく "" にする
        internal static string selected_text(ComboBox cmb)
        {
            return (cmb.SelectedItem as string) ?? "";
        }

        private void cmbPrinterSagawa_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The tray selected now is passed as tray_name, so its name survives a printer change,
            // even when the new printer lacks that tray; with no tray selected, the new printer's
            // first tray is chosen.
            set_tray_list(cmbTraySagawa, selected_text(cmbPrinterSagawa), selected_text(cmbTraySagawa));
        }

        private void cmbPrinterPickingList_SelectedIndexChanged(object sender, EventArgs e)
        {
            set_tray_list(cmbTrayPickingList, selected_text(cmbPrinterPickingList), selected_text(cmbTrayPickingList));
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            Settings.Default.sagawa3_user_id = txtSagawaUserId.Text;
            Settings.Default.sagawa3_user_pass = txtSagawaUserPass.Text;
            Settings.Default.printer_name_sagawa = selected_text(cmbPrinterSagawa);
            Settings.Default.printer_tray_name_sagawa = selected_text(cmbTraySagawa);
            Settings.Default.printer_name_picking_list = selected_text(cmbPrinterPickingList);
            Settings.Default.printer_tray_name_picking_list = selected_text(cmbTrayPickingList);
            Settings.Default.yamato_user_id = txtYamatoUserId.Text;
            Settings.Default.yamato_user_pass = txtYamatoUserPass.Text;
            Settings.Default.printer_name_yamato = selected_text(cmbPrinterYamato);
            Settings.Default.printer_name_yamato_nekopos = selected_text(cmbPrinterYamatoNekopos);
            // Settings are saved before the shortcut step, so a shortcut failure does not lose
            // them.
            Settings.Default.Save();

            if (chkAutoStart.Checked != auto_start_enabled)
            {
                try
                {
                    AutoStartShortcutHelper.SetEnable(chkAutoStart.Checked, app_name, Application.ExecutablePath, "");
                }
                catch (Exception ex)
                {
                    // A failure is only shown as a warning; the dialog still closes with OK.
                    MessageBox.Show("自動起動の設定に失敗しました。\r\n" + ex.Message, "設定", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
