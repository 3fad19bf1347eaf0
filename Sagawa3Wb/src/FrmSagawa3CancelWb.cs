/*
 * Works through a queue of invoices and cancels each one on the carrier's web portal by driving an
 * embedded WebView2 control with injected JavaScript. A UI timer acts as the loop: on each tick it
 * runs the step named by status, and that step only moves status forward when its script reports
 * success, so a page that is not ready yet is retried on the next tick. The path runs from Idle
 * through login, the menu, a search narrowed to one invoice number, row selection and the delete
 * dialogs, then back to Idle. The caller is told of the outcome through PrintComplete or, when the
 * user skips, PrintError.
 */
using Common;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

namespace Sagawa3Wb
{
    public partial class FrmSagawa3CancelWb : Form
    {
        /// <summary>
        /// Always set to this form by the constructor; the step methods reach the browser through
        /// it.
        /// </summary>
        public FrmSagawa3CancelWb _frm;

        /// <summary>
        /// Written into the login page by ProcessLogin after JavaScriptStringEncode, so quotes or
        /// backslashes in them cannot end the script's string literal.
        /// </summary>
        public string user_name { get; set; }
        public string user_pass { get; set; }
        public string printer_name { get; set; }
        public bool is_trial { get; set; }
        /// <summary>
        /// The step the timer runs next. Init, Terminate and Wait have no case in timer1_Tick, so a
        /// tick in those states only restarts the timer.
        /// </summary>
        enum EnmStatus
        {
            Init, // 初期状態
            Idle, // 非同期処理していない
            StartProcess,

            Login, // ID・パスワードを入力しログイン
            LoginCheck, // ログインしたかどうか確認

            MoveToListForm,// 送り状印刷フォームに移動する

            CancelSearch,// 検索ボタンを押す
            CancelSearch2,// 検索ボタンを押す(絞り込みあり)
            CancelSelect,// 対象伝票の選択
            CancelSubmit,// 削除ボタンを押す
            CancelSubmitConfirm,// 削除確認ダイアログの OK ボタンを押す
            CancelSubmitCheck,// 削除完了ダイアログの OK ボタンを押す
            Terminate,
            Wait = 99,

        }
        /// <summary>
        /// Starts as Init, the enum's zero value, until Load sets Idle; until then ticks dispatch
        /// nothing.
        /// </summary>
        EnmStatus status;

        /// <summary>
        /// Filled by callers or btnTest; ProcessIdle takes one invoice at a time, and only after
        /// the previous one has returned status to Idle.
        /// </summary>
        public Queue<InvoiceData> invoice_data_ary = new Queue<InvoiceData>();
        /// <summary>
        /// The invoice being cancelled; it stays set after completion, so Retry and Skip act on the
        /// last one taken.
        /// </summary>
        InvoiceData cur_invoice_data;

        /// <summary>
        /// Both are optional; each is null-checked before being called with cur_invoice_data.
        /// </summary>
        public PrintCompleteDelegate PrintComplete;
        public PrintErrorDelegate PrintError;

        public FrmSagawa3CancelWb()
        {
            InitializeComponent();

            user_name = "YOUR_USER_ID";
            user_pass = "YOUR_PASSWORD";
            printer_name = "Microsoft Print to PDF";
            _frm = this;
        }

        /// <summary>
        /// Not awaited by Load, so the form can be shown and ticks can fire before CoreWebView2
        /// exists; timer1_Tick guards against that. The hidden control is readied as well because
        /// popups are redirected into it.
        /// </summary>
        private async void InitializeAsync()
        {
            await webView21.EnsureCoreWebView2Async(null);
            await dummyWebView2.EnsureCoreWebView2Async(null);
            webView21.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            webView21.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
        }

        /// <summary>
        /// Only writes the event args to the console when the request URI ends with one particular
        /// download endpoint; nothing about the request is changed.
        /// </summary>
        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            if (e.Request.Uri.EndsWith("e-hiden3.sagawa-exp.co.jp/a/nsx/rest/rdev/service/NSIIIM01B34/directdownload"))
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Popups opened by the portal are shown in the small dummy control instead of a new
        /// window, and a filter for every URI and resource context is added on that control.
        /// </summary>
        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            e.NewWindow = dummyWebView2.CoreWebView2;
            dummyWebView2.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
        }

        private void FrmSagawa3CancelWb_Load(object sender, EventArgs e)
        {
            InitializeAsync();

            // An empty login ID or password closes the form right away; status is still set to
            // Idle afterwards.
            if (user_name == "" || user_pass == "")
            {
                System.Windows.Forms.MessageBox.Show("ログインIDを入力してください。");
                this.Close();
            }
            status = EnmStatus.Idle;
        }

        /// <summary>
        /// Queues one sample invoice; the timer picks it up on the next Idle tick.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            InvoiceData data = new InvoiceData()
            {
                id = "1",
                yubin = "1000001",
                ken_name = "東京都",
                shikugun = "千代田区",
                tyomei = "千代田１ー１ー１",
                bilname = "サンプルビル１０１号",
                name1 = "山田太郎",
                name2 = "ヤマダタロウ",
                tel_no = "0300000000",
            };
            // The delivery date is three days after today, written as yyyy-MM-dd.
            DateTime tmpDate = DateTime.Now;
            tmpDate = tmpDate.AddDays(3);
            data.delivery_date = tmpDate.ToString("yyyy-MM-dd");
            data.delivery_time = "1820";
            data.payment_method_name = "代金引換";
            data.total = "1000";
            data.total_intax = "1100";
            data.ret_invoice_no = "450073150715";

            invoice_data_ary.Enqueue(data);
        }


        /// <summary>
        /// Adds a script tag that loads jQuery 2.1.1 from a CDN and returns at once, without
        /// waiting for the library to load; the later steps call $ and rely on the next tick coming
        /// after it has loaded.
        /// </summary>
        private async Task inject_jquery()
        {
            string script = @"(function(){
var j = document.createElement('script');
j.src = '//ajax.googleapis.com/ajax/libs/jquery/2.1.1/jquery.min.js';
document.getElementsByTagName('head')[0].appendChild(j);
                })();";

            await _frm.webView21.CoreWebView2.ExecuteScriptAsync(script);
        }

        /// <summary>
        /// The WinForms timer ticks on the UI thread, so the step methods and the button handlers
        /// never run at the same time.
        /// </summary>
        private async void timer1_Tick(object sender, EventArgs e)
        {
            // Returning here leaves the timer running, so it keeps polling until InitializeAsync
            // has created the browser core.
            if (null == webView21.CoreWebView2)
            {
                return;
            }
            // Stopping the timer before awaiting keeps ticks from stacking up while a step waits
            // on a script or a delay; without it one step could run again while still in progress.
            timer1.Stop();
            switch (status)
            {
                case EnmStatus.Idle:
                    await ProcessIdle();
                    break;
                case EnmStatus.StartProcess:
                    await ProcessStartProcess();
                    break;

                case EnmStatus.Login:
                    await ProcessLogin();
                    break;

                case EnmStatus.LoginCheck:
                    await ProcessLoginCheck();
                    break;

                case EnmStatus.MoveToListForm:
                    await ProcessMoveToListForm1();
                    break;

                case EnmStatus.CancelSearch:
                    await ProcessCancelSearch();
                    break;
                case EnmStatus.CancelSearch2:
                    await ProcessCancelSearch2();
                    break;
                case EnmStatus.CancelSelect:
                    await ProcessCancelSelect();
                    break;
                case EnmStatus.CancelSubmit:
                    await ProcessCancelSubmit();
                    break;
                case EnmStatus.CancelSubmitConfirm:
                    await ProcessCancelSubmitConfirm();
                    break;
                case EnmStatus.CancelSubmitCheck:
                    await ProcessCancelSubmitCheck();
                    break;
            }
            // Restarts after every step, successful or not, which is what turns a failed step into
            // a retry.
            timer1.Start();
        }

        /// <summary>
        /// Counts only queued items; the invoice being worked on has already been dequeued, so this
        /// can be true while that invoice is still in progress.
        /// </summary>
        public bool IsEnd() { return invoice_data_ary.Count() == 0; }


        /// <summary>
        /// With nothing queued the status stays Idle and the check repeats each tick.
        /// </summary>
        private async Task ProcessIdle()
        {
            if (invoice_data_ary.Count > 0)
            {
                cur_invoice_data = invoice_data_ary.Dequeue();
                status = EnmStatus.StartProcess;
            }
        }
        private async Task ProcessStartProcess()
        {
            // A title naming the invoice-creation screen means the session is already signed in,
            // so login is skipped and the flow goes straight to the menu.
            if (_frm.webView21.CoreWebView2.DocumentTitle.Contains("送り状作成"))
            {
                _frm.webView21.CoreWebView2.Navigate("https://e-hiden3.sagawa-exp.co.jp/a/nsx/web/menu");
                // 処理の完了を待つのはあれなので、三秒待つ
                await Task.Delay(3000);
                // jQuery is added again because navigating to a new page drops the earlier
                // injection.
                await inject_jquery();
                status = EnmStatus.MoveToListForm;
            }
            else
            {
                // Otherwise the flow starts from the portal login page.
                _frm.webView21.CoreWebView2.Navigate("https://www.e-service.sagawa-exp.co.jp/portal/do/login/show?fr=bs");
                status = EnmStatus.Login;
            }
        }
        /// <summary>
        /// Polled each tick: if the menu link that only shows after login is already there, it
        /// moves on; otherwise it fills and submits the form once the fields and button exist.
        /// </summary>
        private async Task ProcessLogin()
        {
            await Task.Delay(1000);

            string login_check_script = @"(function(){
var correct = false;
var link = $('a:contains(""送り状を発行する"")');

if( document.readyState == 'complete' && link.length > 0 ) {
  correct = true;
}

return correct;
                })();";

            // ExecuteScriptAsync returns the script's value as JSON, so a JavaScript true comes
            // back as the string "true".
            if (await _frm.webView21.CoreWebView2.ExecuteScriptAsync(login_check_script) == "true")
            {
                status = EnmStatus.LoginCheck;
                return;
            }



            string script = @"(function(){
var correct = false;
var login = window.document.getElementById('user2');
var password = window.document.getElementById('pass2');
var elm = document.querySelector('.c-button--login');

if( document.readyState == 'complete' && login != null && password != null && elm != null ) {
  correct = true;

  login.value = '" + HttpUtility.JavaScriptStringEncode(_frm.user_name) + @"';
  password.value = '" + HttpUtility.JavaScriptStringEncode(_frm.user_pass) + @"';

  userLogin2();
console.log('ProcessLogin');
}

return correct;
                })();";

            // Fields or button not on the page yet; the status stays Login and the next tick tries
            // again.
            if (await _frm.webView21.CoreWebView2.ExecuteScriptAsync(script) != "true")
            {
                return;
            }
            await inject_jquery();
            status = EnmStatus.LoginCheck;
        }
        /// <summary>
        /// Waits until the page after login shows the link that proves the sign-in worked, then
        /// opens the menu page, waits three seconds and re-injects jQuery.
        /// </summary>
        private async Task ProcessLoginCheck()
        {
            await Task.Delay(1000);

            string login_check_script = @"(function(){
var correct = false;
var link = $('a:contains(""送り状を発行する"")');

if( document.readyState == 'complete' && link.length > 0 ) {
  correct = true;
}

return correct;
                })();";

            if (await _frm.webView21.CoreWebView2.ExecuteScriptAsync(login_check_script) != "true")
            {
                return;
            }

            _frm.webView21.CoreWebView2.Navigate("https://e-hiden3.sagawa-exp.co.jp/a/nsx/web/menu");
            await Task.Delay(3000);
            await inject_jquery();
            status = EnmStatus.MoveToListForm;
        }
        /// <summary>
        /// Clicks the visible print-list button on the menu; if the page has not rendered it yet,
        /// the status stays put.
        /// </summary>
        private async Task ProcessMoveToListForm1()
        {
            string script = @"(function(){
var correct = false;
var button = $('button:contains(""送り状印刷一覧""):visible');

if( document.readyState == 'complete' && button.length > 0 ) {
  correct = true;

  button.trigger('click');
}

return correct;
                })();";

            if (await _frm.webView21.CoreWebView2.ExecuteScriptAsync(script) != "true")
            {
                return;
            }
            status = EnmStatus.CancelSearch;
        }

        /// <summary>
        /// Picks the issued filter and opens the extra search conditions. The next step looks for
        /// the toggle's close label, which shows that this panel is open.
        /// </summary>
        private async Task ProcessCancelSearch()
        {
            string script = @"(function(){
let vue = document.querySelector('.NSIIIP01D01').__vue__;
var correct = false;
var table = $('table.vxe-table--body[data-tid=\'1\']');

if( document.readyState != 'complete' || table.length < 1 ) {
  return false;
}

let toggle_button = $('button:contains(\'さらに条件を追加\')');
let kbn = $('span.el-radio__label:contains(\'発行済\')');
let search_button = $('button:contains(\'検索\')');

if( kbn.length < 1 || toggle_button.length < 1 || search_button.length < 1 ) {
  return false;
}

kbn.trigger('click');
toggle_button.trigger('click');


return true;
                })();";

            var result = await _frm.webView21.CoreWebView2.ExecuteScriptAsync(script);
            if (result != "true")
            {
                return;
            }
            status = EnmStatus.CancelSearch2;
        }

        /// <summary>
        /// Narrows the search to the current invoice by writing the number into both ends of the
        /// range in the page's Vue data, then clicks search.
        /// </summary>
        private async Task ProcessCancelSearch2()
        {
            // A null number becomes empty and hyphens are removed, e.g. 4500-7315-0715 becomes
            // 450073150715, before it is encoded for the script.
            string invoice_no = this.cur_invoice_data.src_invoice_no ?? "";
            invoice_no = invoice_no.Replace("-", "");
            string invoice_no_js = HttpUtility.JavaScriptStringEncode(invoice_no);

            string script = @"(function(){
let vue = document.querySelector('.NSIIIP01D01').__vue__;
var correct = false;
var table = $('table.vxe-table--body[data-tid=\'1\']');

if( document.readyState != 'complete' || table.length < 1 ) {
  return false;
}

let toggle_button = $('button:contains(\'閉じる\')');

//let kbn = $('span.el-radio__label:contains(\'発行済\')');
let search_button = $('button:contains(\'検索\')');

if( toggle_button.length < 1 || search_button.length < 1 ) {
  return false;
}

vue._data.bind.searchCondition.toiOkjNoFrom = '" + invoice_no_js + @"';
vue._data.bind.searchCondition.toiOkjNoTo = '" + invoice_no_js + @"';

//kbn.trigger('click');
search_button.trigger('click');

return true;
                })();";

            var result = await _frm.webView21.CoreWebView2.ExecuteScriptAsync(script);
            if (result != "true")
            {
                return;
            }
            status = EnmStatus.CancelSelect;
        }

        /// <summary>
        /// Waits for the result rows and ticks the matching ones; on success the delete button is
        /// next.
        /// </summary>
        private async Task ProcessCancelSelect()
        {
            string invoice_no = this.cur_invoice_data.src_invoice_no ?? "";
            invoice_no = invoice_no.Replace("-", "");

            // Ticks the checkbox cell (col_2) of every row whose col_8 text contains the number.
            // This is a substring match, so more than one row can be selected. An empty number
            // matches no row, and with no row ticked the step fails and is retried.
            string script = @"(function(){
let vue = document.querySelector('.NSIIIP01D01').__vue__;
var correct = false;
var table = $('table.vxe-table--body[data-tid=\'1\']');

if( document.readyState != 'complete' || table.length < 1 ) {
  return false;
}

let td_list = table.find('td[data-colid=\'col_8\']');

if( td_list.length < 1 ) {
  return false;
}


let invoice_no = '" + HttpUtility.JavaScriptStringEncode(invoice_no) + @"';
let selected = 0;
td_list.each(function(){
  if( invoice_no != '' && $(this).text().indexOf(invoice_no) >= 0 ){
    selected++;
    let tr = $(this).closest('tr');
    let chk = tr.find('td[data-colid=\'col_2\']');
    

    chk.trigger('click');
    //vue._self.$refs.searchResultTable.setCheckboxRow(vue._self.$refs.searchResultTable.getRowById(row_id), true)
  }
});

return selected > 0;
                })();";

            var result = await _frm.webView21.CoreWebView2.ExecuteScriptAsync(script);
            if (result != "true")
            {
                return;
            }
            status = EnmStatus.CancelSubmit;
        }

        /// <summary>
        /// Clicks the delete button once the result table is present; the confirm dialog is handled
        /// on a later tick.
        /// </summary>
        private async Task ProcessCancelSubmit()
        {
            string script = @"(function(){
let vue = document.querySelector('.NSIIIP01D01').__vue__;
var correct = false;
var table = $('table.vxe-table--body[data-tid=\'1\']');

if( document.readyState != 'complete' || table.length < 1 ) {
  return false;
}

let button = $('button:contains(\'削除\')');

if( button.length < 1 ) {
  return false;
}


button.trigger('click');

return true;
                })();";

            var result = await _frm.webView21.CoreWebView2.ExecuteScriptAsync(script);
            if (result != "true")
            {
                return;
            }

            status = EnmStatus.CancelSubmitConfirm;
        }

        /// <summary>
        /// Clicks OK only inside the message box that asks to confirm the delete, so other open
        /// dialogs are not touched.
        /// </summary>
        private async Task ProcessCancelSubmitConfirm()
        {
            string script = @"(function(){
let vue = document.querySelector('.NSIIIP01D01').__vue__;
var correct = false;
var table = $('table.vxe-table--body[data-tid=\'1\']');

if( document.readyState != 'complete' || table.length < 1 ) {
  return false;
}


let message_box = $('.el-message-box__message:contains(\'削除してもよろしいですか？\')').closest('.el-message-box');
let button = message_box.find('button:contains(\'OK\')');

if( button.length < 1 ) {
  return false;
}


button.trigger('click');

return true;
                })();";

            var result = await _frm.webView21.CoreWebView2.ExecuteScriptAsync(script);
            if (result != "true")
            {
                return;
            }

            status = EnmStatus.CancelSubmitCheck;
        }

        /// <summary>
        /// Finishes one invoice by clicking OK on the box saying the delete is done and printed
        /// labels should be thrown away; then it returns to Idle and reports success.
        /// </summary>
        private async Task ProcessCancelSubmitCheck()
        {
            string script = @"(function(){
let vue = document.querySelector('.NSIIIP01D01').__vue__;
var correct = false;
var table = $('table.vxe-table--body[data-tid=\'1\']');

if( document.readyState != 'complete' || table.length < 1 ) {
  return false;
}

let message_box = $('.el-message-box__message:contains(\'削除が完了しました。印刷済みの送り状は破棄してください。\')').closest('.el-message-box');
let button = message_box.find('button:contains(\'OK\')');

if( button.length < 1 ) {
  return false;
}


button.trigger('click');

return true;
                })();";

            var result = await _frm.webView21.CoreWebView2.ExecuteScriptAsync(script);
            if (result != "true")
            {
                return;
            }

            // The returned invoice number is cleared before the callback, so the handler sees the
            // invoice as having no invoice number any more.
            cur_invoice_data.ret_invoice_no = "";
            status = EnmStatus.Idle;
            if (PrintComplete != null)
            {
                PrintComplete(cur_invoice_data);
            }
        }


        /// <summary>
        /// Gives up on the current invoice: back to Idle, the form is hidden and PrintError gets
        /// the invoice. The timer keeps running, so any queued invoices carry on.
        /// </summary>
        private void btnSkip_Click(object sender, EventArgs e)
        {
            status = EnmStatus.Idle;
            this.Hide();
            if (PrintError != null)
            {
                PrintError(cur_invoice_data);
            }
        }

        /// <summary>
        /// Restarts the flow with the same cur_invoice_data. Nothing is dequeued again, and with
        /// no invoice taken yet there is nothing to restart.
        /// </summary>
        private void btnRetry_Click(object sender, EventArgs e)
        {
            if (cur_invoice_data == null)
            {
                return;
            }
            status = EnmStatus.StartProcess;
        }

        /// <summary>
        /// Both callbacks receive the InvoiceData that was being processed.
        /// </summary>
        public delegate void PrintCompleteDelegate(InvoiceData data);
        public delegate void PrintErrorDelegate(InvoiceData data);

    }
}
