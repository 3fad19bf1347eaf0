/*
 * Opens FrmWizard and FrmSetting on the fixture's UI thread. The wizard's login check runs against
 * the local portal with a right and a wrong password. The setting dialog must list the CUPS queue
 * and save a change only when OK is pressed.
 */
using PrintInvoice.Properties;
using Wizard;
using Xunit;

namespace PrintInvoice.Tests
{
    /// <summary>設定画面と初期設定ウィザード（ログイン確認は窓口の代役に対して行う）</summary>
    [Collection("app")]
    public class SettingWizardTests
    {
        private readonly AppFixture app;

        public SettingWizardTests(AppFixture app)
        {
            this.app = app;
        }

        [Theory]
        [InlineData("test-pass", true, "ログインに成功しました")]
        [InlineData("wrong-pass", false, "ログインに失敗しました")]
        public void WizardLoginCheckReportsThePortalAnswer(string pass, bool expected, string message)
        {
            // The wizard is created, shown and clicked in one Ui call, so it belongs to the form's
            // UI thread. Its answer comes later.
            FrmWizard wizard = app.Ui(() =>
            {
                var w = new FrmWizard();
                w.Show();
                w.txtSagawaUserId.Text = "test-user";
                w.txtSagawaUserPass.Text = pass;
                w.btnLoginTest.PerformClick();
                return w;
            });
            try
            {
                // login_test_result stays empty until the answer arrives, so the test polls it for
                // up to 120 seconds.
                Assert.True(AppFixture.Wait(() => app.Ui(() => wizard.login_test_result.HasValue), 120), "no answer from ログイン確認");
                Assert.Equal(expected, app.Ui(() => wizard.login_test_result.Value));
                Assert.Equal(message, app.Ui(() => wizard.lblLoginTestResult.Text));
            }
            finally
            {
                // The wizard is closed even when an assertion fails, so no window is left open for
                // the next test.
                app.Ui(() => wizard.Close());
            }
        }

        [Fact]
        public void SettingDialogListsPrintersAndStoresOnOkOnly()
        {
            // Settings.Default is shared by every test in the collection, so the saved user id is
            // put back in the finally block.
            string old_id = app.Ui(() => Settings.Default.yamato_user_id);
            try
            {
                bool listed = app.Ui(() =>
                {
                    var frm = new FrmSetting();
                    frm.Show();
                    bool has_printer = frm.cmbPrinterSagawa.Items.Contains(AppFixture.Printer);
                    frm.txtYamatoUserId.Text = "changed-user";
                    frm.btnOk.PerformClick();
                    return has_printer;
                });
                Assert.True(listed, "the CUPS queue is not listed");
                // Reload drops unsaved values in memory and reads the saved settings again, so
                // this sees only what OK stored.
                Assert.Equal("changed-user", app.Ui(() => { Settings.Default.Reload(); return Settings.Default.yamato_user_id; }));

                app.Ui(() =>
                {
                    var frm = new FrmSetting();
                    frm.Show();
                    frm.txtYamatoUserId.Text = "cancelled-user";
                    frm.btnCancel.PerformClick();
                });
                // Cancel left the saved value from the first dialog unchanged.
                Assert.Equal("changed-user", app.Ui(() => { Settings.Default.Reload(); return Settings.Default.yamato_user_id; }));
            }
            finally
            {
                app.Ui(() => { Settings.Default.yamato_user_id = old_id; Settings.Default.Save(); });
            }
        }
    }
}
