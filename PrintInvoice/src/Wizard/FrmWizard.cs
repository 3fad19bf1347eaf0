/*
 * Collects the Sagawa login and the printer and tray for Sagawa invoices and for the picking list,
 * across three panels shown one at a time, with `step` indexing the panels and `step_titles` in
 * parallel. Load copies the public properties into the controls. Finish copies the controls back
 * into the properties and closes with OK, while Cancel leaves the properties as the caller set
 * them. The login test opens an off-screen FrmSagawa3Wb and polls it with timerLoginTest, first
 * until its WebView2 is ready and then while waiting for the login_test callback or a 90-second
 * timeout. end_login_test reports the result and closes that form, and closing the wizard also
 * stops the timer and closes any test form still open.
 */
using PrintInvoice;
using Sagawa3Wb;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Wizard
{
    /// <summary>
    /// 初期設定ウィザード。佐川急便のログイン情報、佐川急便のプリンター、ピッキングリストのプリンターの
    /// 3 つの手順で設定する。完了で閉じたときだけ DialogResult.OK になり、呼び出し元が値を保存する。
    /// </summary>
    public partial class FrmWizard : Form
    {
        /// <summary>
        /// These are inputs set by the caller and outputs read after an OK result; only
        /// btnFinish_Click overwrites them, so after Cancel they still hold the values passed in.
        /// </summary>
        public string sagawa3_user_id { get; set; }
        public string sagawa3_user_pass { get; set; }
        public string printer_name_sagawa { get; set; }
        public string printer_tray_name_sagawa { get; set; }
        public string printer_name_picking_list { get; set; }
        public string printer_tray_name_picking_list { get; set; }

        // 最後のログイン確認の結果（確認中・未実施は null）
        internal bool? login_test_result;

        /// <summary>
        /// Indexed by step together with step_titles, so both must have the same length and order,
        /// since show_step reads step_titles[step] for each panel index.
        /// </summary>
        private Panel[] step_panels;
        private string[] step_titles = new string[]
        {
            "佐川急便のログインIDとパスワードを入力してください。",
            "佐川急便の送り状を印刷するプリンターとトレイを選んでください。",
            "ピッキングリストを印刷するプリンターとトレイを選んでください。",
        };
        /// <summary>
        /// Zero-based index of the visible panel; the Back and Next handlers keep it within 0 to
        /// step_panels.Length - 1.
        /// </summary>
        private int step;

        // ログイン確認に使う佐川急便の画面（画面外に表示する）
        private FrmSagawa3Wb frm_login_test;
        /// <summary>
        /// Becomes true once the test form's dummyWebView2 has a CoreWebView2, and
        /// login_test_started then makes sure login_test is called only once per test.
        /// </summary>
        private bool login_test_ready;
        private bool login_test_started;
        /// <summary>
        /// Compared with DateTime.Now on each tick, so the 90-second limit counts from the button
        /// click and includes the WebView2 start-up.
        /// </summary>
        private DateTime login_test_start_time;

        // ログイン確認を打ち切るまでの時間
        private static readonly TimeSpan login_test_timeout = TimeSpan.FromSeconds(90);

        public FrmWizard()
        {
            InitializeComponent();

            // Must follow InitializeComponent, otherwise the panel fields would still be null
            // here.
            step_panels = new Panel[] { pnlStep1, pnlStep2, pnlStep3 };
        }

        private void FrmWizard_Load(object sender, EventArgs e)
        {
            // This runs in Load rather than the constructor, so properties the caller set after
            // construction are already in place.
            txtSagawaUserId.Text = sagawa3_user_id;
            txtSagawaUserPass.Text = sagawa3_user_pass;

            FrmSetting.set_printer_list(cmbPrinterSagawa, printer_name_sagawa);
            // Builds the trays from the printer the combo actually ended up selecting rather than
            // from printer_name_sagawa, so the tray list matches the printer shown.
            FrmSetting.set_tray_list(cmbTraySagawa, FrmSetting.selected_text(cmbPrinterSagawa), printer_tray_name_sagawa);
            FrmSetting.set_printer_list(cmbPrinterPickingList, printer_name_picking_list);
            FrmSetting.set_tray_list(cmbTrayPickingList, FrmSetting.selected_text(cmbPrinterPickingList), printer_tray_name_picking_list);

            show_step(0);
        }

        private void show_step(int new_step)
        {
            step = new_step;

            for (int i = 0; i < step_panels.Length; i++)
            {
                // Exactly one panel is visible at a time, and all three share the same location
                // and size.
                step_panels[i].Visible = (i == step);
            }

            // Example: with step 1 this gives "手順 2 / 3" followed by a full-width space and the
            // second title.
            lblStep.Text = "手順 " + (step + 1) + " / " + step_panels.Length + "　" + step_titles[step];

            bool is_last = (step == step_panels.Length - 1);
            btnBack.Enabled = (step > 0);
            btnNext.Enabled = !is_last;
            btnFinish.Enabled = is_last;
            // Enter presses Next on the first two steps and Finish on the last, replacing the
            // AcceptButton set in the designer.
            this.AcceptButton = is_last ? btnFinish : btnNext;
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            // Keeps step within range independently of the button's Enabled state.
            if (step > 0)
            {
                show_step(step - 1);
            }
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            if (step < step_panels.Length - 1)
            {
                show_step(step + 1);
            }
        }

        private void btnFinish_Click(object sender, EventArgs e)
        {
            sagawa3_user_id = txtSagawaUserId.Text;
            sagawa3_user_pass = txtSagawaUserPass.Text;
            printer_name_sagawa = FrmSetting.selected_text(cmbPrinterSagawa);
            printer_tray_name_sagawa = FrmSetting.selected_text(cmbTraySagawa);
            printer_name_picking_list = FrmSetting.selected_text(cmbPrinterPickingList);
            printer_tray_name_picking_list = FrmSetting.selected_text(cmbTrayPickingList);

            // Close then raises FormClosed, which also stops a login test that is still running.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void cmbPrinterSagawa_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rebuilds the tray list for the newly chosen printer, passing the tray selected so
            // far as the one to keep.
            FrmSetting.set_tray_list(cmbTraySagawa, FrmSetting.selected_text(cmbPrinterSagawa), FrmSetting.selected_text(cmbTraySagawa));
        }

        private void cmbPrinterPickingList_SelectedIndexChanged(object sender, EventArgs e)
        {
            FrmSetting.set_tray_list(cmbTrayPickingList, FrmSetting.selected_text(cmbPrinterPickingList), FrmSetting.selected_text(cmbTrayPickingList));
        }

        /// <summary>
        /// 入力中の ID とパスワードで FrmSagawa3Wb を画面外に開き、login_test でログインできるか確かめる。
        /// </summary>
        private void btnLoginTest_Click(object sender, EventArgs e)
        {
            // FrmSagawa3Wb は ID かパスワードが空だとメッセージを出して閉じるので、ここで止める
            if (string.IsNullOrEmpty(txtSagawaUserId.Text) || string.IsNullOrEmpty(txtSagawaUserPass.Text))
            {
                lblLoginTestResult.Text = "ログインIDとパスワードを入力してください";

                return;
            }

            // Reset to null while the test runs, so a pending test can be told apart from a failed
            // one.
            login_test_result = null;
            lblLoginTestResult.Text = "ログインを確認しています…";
            // Stays disabled until end_login_test, so a second click cannot replace frm_login_test
            // during a test.
            btnLoginTest.Enabled = false;

            frm_login_test = new FrmSagawa3Wb();
            frm_login_test.user_name = txtSagawaUserId.Text;
            frm_login_test.user_pass = txtSagawaUserPass.Text;
            frm_login_test.StartPosition = FormStartPosition.Manual;
            // The value -32000 places the window beyond any screen; Manual StartPosition is needed
            // or this Location would be ignored.
            frm_login_test.Location = new Point(-32000, -32000);
            frm_login_test.ShowInTaskbar = false;

            // Load と timer を動かすために表示する
            frm_login_test.Show();

            login_test_ready = false;
            login_test_started = false;
            login_test_start_time = DateTime.Now;
            timerLoginTest.Start();
        }

        /// <summary>
        /// FrmSagawa3Wb の Load は WebView2 の準備が終わってから status を Idle にするので、それより前に
        /// login_test を呼ぶと上書きされる。準備ができたのを見てから次の tick で login_test を呼ぶ。
        /// </summary>
        private void timerLoginTest_Tick(object sender, EventArgs e)
        {
            // If the test form closed on its own before reporting, the test ends as a failure.
            if (frm_login_test == null || frm_login_test.IsDisposed)
            {
                end_login_test(false, "ログインに失敗しました");

                return;
            }

            // Example: after a click at 10:00:00, the first tick after 10:01:30 ends the test,
            // whether or not login_test was already called.
            if (DateTime.Now - login_test_start_time > login_test_timeout)
            {
                end_login_test(false, "ログイン確認がタイムアウトしました");

                return;
            }

            // Once login_test has been called, ticks only watch for disposal and the timeout, and
            // the callback ends the test.
            if (login_test_started)
            {
                return;
            }

            if (!login_test_ready)
            {
                // Readiness is judged from outside by searching the whole form for a control named
                // dummyWebView2; a missing control or a null CoreWebView2 keeps the wizard
                // waiting.
                var dummy = frm_login_test.Controls.Find("dummyWebView2", true).FirstOrDefault() as Microsoft.Web.WebView2.WinForms.WebView2;

                login_test_ready = (dummy != null && dummy.CoreWebView2 != null);

                // Returns even when ready, so login_test is called on the next tick, 500 ms later.
                return;
            }

            login_test_started = true;

            frm_login_test.login_test((is_complete) =>
            {
                end_login_test(is_complete, is_complete ? "ログインに成功しました" : "ログインに失敗しました");
            });
        }

        private void end_login_test(bool is_complete, string message)
        {
            // Stopped first so that no further tick touches the test form while it is being
            // closed.
            timerLoginTest.Stop();

            login_test_result = is_complete;
            lblLoginTestResult.Text = message;
            btnLoginTest.Enabled = true;

            close_login_test_form();
        }

        private void close_login_test_form()
        {
            FrmSagawa3Wb frm = frm_login_test;
            // The field is cleared before closing, so a later call sees null and does not close
            // the same form twice.
            frm_login_test = null;

            if (frm == null || frm.IsDisposed)
            {
                return;
            }

            // 結果は FrmSagawa3Wb の timer の処理中に届くので、その処理が終わってから閉じる
            frm.BeginInvoke(new Action(() =>
            {
                // Checked again inside the queued action because the form may have been disposed
                // between BeginInvoke and the time this action runs.
                if (!frm.IsDisposed)
                {
                    frm.Close();
                }
            }));
        }

        private void FrmWizard_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops the timer so that no tick runs against the test form after the wizard is gone.
            timerLoginTest.Stop();

            close_login_test_form();
        }
    }
}
