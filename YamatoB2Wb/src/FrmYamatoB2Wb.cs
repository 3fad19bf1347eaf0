/*
 * Drives a WebView2 browser through a shipping-label web site to register orders and print their
 * labels, one small step per timer tick. Two state-machine flows share the private status field:
 * single orders are taken from invoice_data_ary one at a time, and saved orders in
 * saved_issue_data_ary are printed together. Each tick stops the timer, runs the step for the
 * current status and restarts the timer. A step advances status only when its injected script
 * reports the page ready, so an unready step simply reruns. Both flows log in through a fresh
 * YamatoLoginLogic, fetch the site's PDF as a data URL, read 4-4-4 digit numbers into
 * ret_invoice_no, print at 300 dpi, and report through the PrintComplete, PrintSaveIssueComplete
 * and PrintError delegates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using PdfiumViewer;

using System.IO;

using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;
using Common;
using System.Drawing;
using System.Drawing.Printing;
using System.Text.RegularExpressions;

namespace YamatoB2Wb
{
    public partial class FrmYamatoB2Wb : Form
    {
        /// <summary>
        /// Login credentials for the site. FrmYamatoB2Wb_Load closes the form when either one is an
        /// empty string.
        /// </summary>
        public string user_name { get; set; }
        public string user_pass { get; set; }
        /// <summary>
        /// Printer for every order whose delivery_method_name lacks メール便. An empty string leaves
        /// the PrintDocument's default printer in place.
        /// </summary>
        public string printer_name { get; set; }
        /// <summary>
        /// Printer for orders whose delivery_method_name contains メール便. An empty string keeps the
        /// default printer.
        /// </summary>
        public string printer_name_nekopos { get; set; }
        /// <summary>
        /// Read by both CreatePdf steps for メール便 labels: checkboxes neko_check1 through
        /// neko_check(n-1) are cleared. With a value of 3, boxes 1 and 2 are cleared; with 1 or 0,
        /// none are.
        /// </summary>
        public int nekopos_print_pos { get; set; }
        /// <summary>
        /// When true, both print handlers stamp a diagonal grey text watermark on every rendered
        /// page before drawing it.
        /// </summary>
        public bool is_trial { get; set; }

        public string root_url = "https://bmypage.kuronekoyamato.co.jp/";
        /// <summary>
        /// Orders for the single-issue flow. ProcessIdle dequeues one per job, and IsEnd looks only
        /// at this queue.
        /// </summary>
        public Queue<InvoiceData> invoice_data_ary = new Queue<InvoiceData>();
        /// <summary>
        /// Orders printed together by the batch flow. The first entry's delivery method chooses
        /// both the printer and the sheet options for the whole batch. The list is cleared once the
        /// batch prints or is skipped.
        /// </summary>
        public List<InvoiceData> saved_issue_data_ary = new List<InvoiceData>();

        // 内部変数
        private EnmStatus status = EnmStatus.Idle;
        /// <summary>
        /// Order being worked on by the single-issue flow. ProcessIdle sets it, and
        /// ProcessPrintWait clears it only when PrintComplete is attached.
        /// </summary>
        InvoiceData cur_invoice_data = null;

        /// <summary>
        /// Receives the order after its label has printed. When save_b2_issue is "1", it receives
        /// the order once it is only registered, with no label printed.
        /// </summary>
        public delegate void PrintCompleteDelegate(InvoiceData data);
        public PrintCompleteDelegate PrintComplete = null;

        /// <summary>
        /// Called once per finished batch, with a separate list holding the orders that were in
        /// saved_issue_data_ary.
        /// </summary>
        public delegate void PrintSaveIssueCompleteDelegate(List<InvoiceData> printed_ary);
        public PrintSaveIssueCompleteDelegate PrintSaveIssueComplete = null;

        /// <summary>
        /// The Skip button calls this once for each order it drops.
        /// </summary>
        public delegate void PrintErrorDelegate(InvoiceData data);
        public PrintErrorDelegate PrintError = null;

        /// <summary>
        /// Holds the latest Cookie header seen on any browser request.
        /// </summary>
        private string _cookie = null;
        /// <summary>
        /// Temp file holding the downloaded PDF. It is written by a DownloadPdf2 step and deleted
        /// by the matching PrintWait step.
        /// </summary>
        private string _pdf_file_path = null;
        /// <summary>
        /// Loaded by the AnalysePdf steps, read by the print handlers, and disposed in the
        /// PrintWait steps.
        /// </summary>
        private PdfDocument _pdfDoc = null;
        /// <summary>
        /// Set to false just before Print and to true by EndPrint. The PrintWait steps poll it.
        /// </summary>
        private bool _print_complete = false;
        /// <summary>
        /// Order ids the batch search selected, in the order the page script returned them.
        /// ProcessSaveIssue_AnalysePdf pairs them by index with the numbers read from the PDF.
        /// </summary>
        private List<string> save_issue_order_no_ary = new List<string>();

        // ログイン処理
        private YamatoLoginLogic _login_logic = null;

        // 個別発行
        private DateTime _single_issue_check = DateTime.Now;

        // 保存分検索
        private DateTime _save_issue_search_check = DateTime.Now;

        /// <summary>
        /// The numeric values matter. The single-issue flow uses 3 to 20 and the batch flow uses 30
        /// to 41. btnSkip_Click and btnRetry_Click tell the flows apart by comparing status with
        /// StartPrintSavedIssue (30), so Terminate and Wait compare as batch states and Init and
        /// Idle as single-flow states.
        /// </summary>
        private enum EnmStatus
        {
            Init = 0,
            Idle = 1,

            StartSaveIssue = 3,

            SingleIssue = 5,
            SingleIssueWait = 6,
            InputForm_Takuhai = 7,
            InputForm_Nekopos = 8,
            InputForm_Check = 9,
            CreatePdf = 10,
            DownloadPdf = 11,
            DownloadPdf2 = 12,
            AnalysePdf = 13,
            PrintPdf = 14,
            PrintWait = 15,
            SaveIssueCheck = 20,

            StartPrintSavedIssue = 30,
            SaveIssueSearch = 31,
            SaveIssueSearchWait = 32,
            SaveIssueSearch2 = 33,
            SaveIssueSearch3 = 34,
            SaveIssue_InputForm_Check = 35,
            SaveIssue_CreatePdf = 36,
            SaveIssue_DownloadPdf = 37,
            SaveIssue_DownloadPdf2 = 38,
            SaveIssue_AnalysePdf = 39,
            SaveIssue_PrintPdf = 40,
            SaveIssue_PrintWait = 41,

            Terminate = 50,
            Wait = 99,
        }

        public FrmYamatoB2Wb()
        {
            // Callers can overwrite the credentials and printer names below through the public
            // properties before the first tick reads them.
            InitializeComponent();

            user_name = "YOUR_USER_ID";
            user_pass = "YOUR_PASSWORD";

            printer_name = "Microsoft Print to PDF";
            printer_name_nekopos = "Microsoft Print to PDF";
        }

        /// <summary>
        /// Escapes a value for use inside the single-quoted JavaScript literals that the form
        /// scripts build by concatenation. Backslashes are doubled first, so the backslashes added
        /// for quotes and line breaks are not doubled again. For example, it's becomes it\'s, and a
        /// CR LF pair becomes the four characters \r\n. Both null and "" return "".
        /// </summary>
        internal static string EscapeJs(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Starts creating the browser without awaiting it from Load. CoreWebView2 stays null until
        /// creation finishes, and timer1_Tick checks for that before every step.
        /// </summary>
        private async void InitializeAsync()
        {
            await this.webView21.EnsureCoreWebView2Async(null);
        }

        private void FrmYamatoB2Wb_Load(object sender, EventArgs e)
        {
            // Creation starts before the credential check below, so the browser may already be
            // starting when an empty ID or password closes the form.
            InitializeAsync();


            // Only empty strings trigger this check; a null user_name or user_pass gets past it.
            if (this.user_name == "" ||
                this.user_pass == "")
            {
                MessageBox.Show("ログインIDを入力してください。");
                this.Close();
            }

            status = EnmStatus.Idle;
        }

        private void WebBrowser1_NewWindow(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Runs once the browser core exists. The "*" filter with
        /// CoreWebView2WebResourceContext.All makes every request raise WebResourceRequested, and
        /// the download handler is attached in the same place.
        /// </summary>
        private void webView21_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            webView21.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);

            webView21.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;

            webView21.CoreWebView2.DownloadStarting += CoreWebView2_DownloadStarting;
        }

        /// <summary>
        /// Each request carrying a Cookie header overwrites the previous value, so only the most
        /// recent one is kept.
        /// </summary>
        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            if (e.Request.Headers.Contains("Cookie"))
            {
                _cookie = e.Request.Headers.GetHeader("Cookie"); 
            }
        }
        
        /// <summary>
        /// Every browser-initiated download is cancelled. The PDF is instead fetched by injected
        /// script in the DownloadPdf steps and returned to C# as text.
        /// </summary>
        private void CoreWebView2_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs e)
        {
            e.Cancel = true; // ダウンロードをキャンセル
        }

        /// <summary>
        /// Returns true when the queue is empty, even if a dequeued order or the saved batch is
        /// still being processed.
        /// </summary>
        public bool IsEnd()
        {
            return invoice_data_ary.Count() == 0;
        }

        /// <summary>
        /// Stops the timer, so no further step runs until something starts timer1 again.
        /// </summary>
        public void Abort()
        {
            timer1.Stop();
        }

        /// <summary>
        /// Resets the machine to Idle, abandoning any step in progress. The next tick picks up
        /// queued or saved orders.
        /// </summary>
        public void Start()
        {
            status = EnmStatus.Idle;
        }

        // タイマー
        private async void timer1_Tick(object sender, EventArgs e)
        {
            // Ticks that arrive before WebView2 has finished initialising return here without
            // stopping the timer, so polling continues until the browser is ready.
            if (webView21.CoreWebView2 == null)
            {
                return;
            }

            // Stopping the timer while an awaited step runs keeps the next Tick from starting
            // another step on top of it. The timer is restarted at the bottom of this method.
            timer1.Stop();

            // Each case runs exactly one step. A step that finds the page not ready returns
            // without changing status, so the same step runs again on the next tick.
            switch (status)
            {
                case EnmStatus.Idle:
                    ProcessIdle();
                    break;

                //------------------------------------------------------------
                // テーブルのデータをもとに、未発行一覧から、個別に発行
                //------------------------------------------------------------
                case EnmStatus.StartSaveIssue:
                    await ProcessStartSaveIssue();
                    break;
                case EnmStatus.SingleIssue:
                    await ProcessSingleIssue();
                    break;
                case EnmStatus.SingleIssueWait:
                    await ProcessSingleIssueWait();
                    break;
                case EnmStatus.InputForm_Takuhai:
                    await ProcessInputForm_Takuhai();
                    break;
                case EnmStatus.InputForm_Nekopos:
                    await ProcessInputForm_Nekopos();
                    break;
                case EnmStatus.InputForm_Check:
                    await ProcessInputForm_Check();
                    break;
                case EnmStatus.CreatePdf:
                    await ProcessCreatePdf();
                    break;
                case EnmStatus.DownloadPdf:
                    await ProcessDownloadPdf();
                    break;
                case EnmStatus.DownloadPdf2:
                    await ProcessDownloadPdf2();
                    break;
                case EnmStatus.AnalysePdf:
                    ProcessAnalysePdf();
                    break;
                case EnmStatus.PrintPdf:
                    ProcessPrintPdf();
                    break;
                case EnmStatus.PrintWait:
                    ProcessPrintWait();
                    break;
                case EnmStatus.SaveIssueCheck:
                    await ProcessSaveIssueCheck();
                    break;

                //------------------------------------------------------------
                // 保存分から検索して発行
                //------------------------------------------------------------
                case EnmStatus.StartPrintSavedIssue:
                    await ProcessStartPrintSavedIssue();
                    break;

                case EnmStatus.SaveIssueSearch:
                    await ProcessSaveIssueSearch();
                    break;

                case EnmStatus.SaveIssueSearchWait:
                    await ProcessSaveIssueSearchWait();
                    break;

                case EnmStatus.SaveIssueSearch2:
                    await ProcessSaveIssueSearch2();
                    break;

                case EnmStatus.SaveIssueSearch3:
                    await ProcessSaveIssueSearch3();
                    break;

                case EnmStatus.SaveIssue_InputForm_Check:
                    await ProcessSaveIssue_InputForm_Check();
                    break;
                case EnmStatus.SaveIssue_CreatePdf:
                    await ProcessSaveIssue_CreatePdf();
                    break;
                case EnmStatus.SaveIssue_DownloadPdf:
                    await ProcessSaveIssue_DownloadPdf();
                    break;
                case EnmStatus.SaveIssue_DownloadPdf2:
                    await ProcessSaveIssue_DownloadPdf2();
                    break;
                case EnmStatus.SaveIssue_AnalysePdf:
                    ProcessSaveIssue_AnalysePdf();
                    break;
                case EnmStatus.SaveIssue_PrintPdf:
                    ProcessSaveIssue_PrintPdf();
                    break;
                case EnmStatus.SaveIssue_PrintWait:
                    ProcessSaveIssue_PrintWait();
                    break;

                // Terminate has no step attached, so the timer keeps ticking without doing
                // anything.
                case EnmStatus.Terminate:
                    break;
            }

            timer1.Start();
        }

        /// <summary>
        /// Single orders in the queue take priority over the saved batch. Each new job gets a fresh
        /// YamatoLoginLogic, whose tick drives the login through the browser.
        /// </summary>
        private void ProcessIdle()
        {
            if (invoice_data_ary.Count() > 0)
            {
                // The order leaves the queue here, so a job that gets stuck is handled only by
                // Retry or Skip; it does not come back through the queue.
                cur_invoice_data = invoice_data_ary.Dequeue();

                this.status = EnmStatus.StartSaveIssue;
                _login_logic = new YamatoLoginLogic(this);
            }
            else if(saved_issue_data_ary.Count() > 0)
            {
                this.status = EnmStatus.StartPrintSavedIssue;
                _login_logic = new YamatoLoginLogic(this);
            }
        }

        /// <summary>
        /// Advances the login logic one tick at a time until it reports completion, then moves on
        /// to clicking the single-issue entry.
        /// </summary>
        private async Task ProcessStartSaveIssue()
        {
            await _login_logic.tick();

            if( _login_logic.IsEnd())
            {
                this.status = EnmStatus.SingleIssue;
            }
        }

        private async Task ProcessSingleIssue()
        {
            // Clicks #single_issue_reg only while the page's global guardFlg is falsy.
            // ExecuteScriptAsync returns the JSON text of the result, so readiness is the exact
            // string "true".
            string script = @"(function(){
var correct = false;
var elm = document.querySelector(""#single_issue_reg"");

if ( elm != null && !guardFlg ) {
  correct = true;
  elm.click();

console.log('ProcessSingleIssue');

}

return correct;
                })();";
            string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

            if ( val != "true")
            {
                return;
            }
            status = EnmStatus.SingleIssueWait;

            // Starts the 3-second window that ProcessSingleIssueWait allows for the page to
            // change.
            _single_issue_check = DateTime.Now;
        }

        /// <summary>
        /// Confirms the click took effect by waiting until #single_issue_reg disappears from the
        /// page. Once more than 3 seconds have passed since the click, it goes back to SingleIssue
        /// to click again.
        /// </summary>
        private async Task ProcessSingleIssueWait()
        {
            TimeSpan max_ts = new TimeSpan(0, 0, 3);
            if ( DateTime.Now - _single_issue_check > max_ts )
            {
                this.status = EnmStatus.SingleIssue;
                return;
            }

            string script = @"(function(){
var correct = false;
var elm = document.querySelector(""#single_issue_reg"");

if ( elm == null ) {
  correct = true;

console.log('ProcessSingleIssueWait');

}

return correct;
                })();";

            string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

            if (val != "true")
            {
                return;
            }

            // Any delivery method containing メール便 goes to the Nekopos form; every other method
            // goes to the Takuhai form.
            if (cur_invoice_data.delivery_method_name.IndexOf("メール便") >= 0)
            {
                this.status = EnmStatus.InputForm_Nekopos;
            }
            else
            {
                this.status = EnmStatus.InputForm_Takuhai;
            }
        }

        /// <summary>
        /// Fills the form in blocks, and any block may return early when its script reports the
        /// page is not ready. The next tick then runs the whole method again from the top,
        /// repeating every earlier block, so each block must stay harmless to run twice.
        /// </summary>
        private async Task ProcessInputForm_Takuhai()
        {
            {
                string step_script = @"(function(){
var correct = false;

if ( !guardFlg ) {
  correct = true;
console.log('ProcessInputForm_Takuhai_1');
}

return correct;
                })();";

                string  val = await webView21.CoreWebView2.ExecuteScriptAsync(step_script);

                if (val != "true")
                {
                    return;
                }
            }

            {
                // Selects the serviceType radio to click. The value is 0 by default and 2 when
                // payment_method_name contains 代金引換.
                int service_type = 0;

                if ( cur_invoice_data.payment_method_name.IndexOf( "代金引換") >= 0 )
                {
                    service_type = 2; 
                }

                string step_script = @"(function(){
var correct = false;

var rdo_service = $(""input[name = 'serviceType'][value = '"+ service_type.ToString() + @"']"");

if ( rdo_service.length > 0 &&
     !guardFlg ) {
  
  rdo_service.trigger('click');

  correct = true;
console.log('ProcessInputForm_Takuhai_2');
}


return correct;
                })();";

                string val = await webView21.CoreWebView2.ExecuteScriptAsync(step_script);

                if (val != "true")
                {
                    return;
                }
            }

            // These two values are treated as "no date" and "no time". They are written back into
            // cur_invoice_data, so on reruns the blocks below stay skipped.
            if (cur_invoice_data.delivery_date == "0000-00-00")
            {
                cur_invoice_data.delivery_date = "";
            }
            if (cur_invoice_data.delivery_time == "0")
            {
                cur_invoice_data.delivery_time = "";
            }

            if ( cur_invoice_data.delivery_date != "" )
            {
                // DateTime.Parse uses the current culture and throws on text it cannot read. The
                // "/" in the output format is the culture's date separator, so "2020-12-24"
                // becomes 2020/12/24 only where that separator is "/".
                DateTime tmp = DateTime.Parse(cur_invoice_data.delivery_date );

                // Sets the date select to '1' and fires its change event before writing the date
                // text.
                string step_script = @"(function(){
var correct = false;

var select_delivery_date = document.querySelector('#select_delivery_date');
var text_delivery_date = document.querySelector('#text_delivery_date');

if ( select_delivery_date != null &&
     text_delivery_date != null &&
     !guardFlg ) {
  
  $('#select_delivery_date').val('1');
  $('#select_delivery_date').trigger('change');
  $('#text_delivery_date').val('" + tmp.ToString("yyyy/MM/dd") + @"');

  correct = true;
console.log('ProcessInputForm_Takuhai_3');
}


return correct;
                })();";

                string val = await webView21.CoreWebView2.ExecuteScriptAsync(step_script);

                if (val != "true")
                {
                    return;
                }
            }

            if (cur_invoice_data.delivery_time != "")
            {
                // Turns delivery_time codes into values for the time select. For example, "1820"
                // stays "1820", and a code not listed here keeps "0000".
                string time_val = "0000";

                if( cur_invoice_data.delivery_time == "812" )
                {
                    time_val = "0812";
                }
                else if (cur_invoice_data.delivery_time == "1214")
                {
                    time_val = "1416";
                }
                else if (cur_invoice_data.delivery_time == "1416")
                {
                    time_val = "1416";
                }
                else if (cur_invoice_data.delivery_time == "1618")
                {
                    time_val = "1618";
                }
                else if (cur_invoice_data.delivery_time == "1820")
                {
                    time_val = "1820";
                }
                else if (cur_invoice_data.delivery_time == "1921")
                {
                    time_val = "1921";
                }
                else if (cur_invoice_data.delivery_time == "2021")
                {
                    time_val = "1921";
                }

                // Only the select's value is set here; no change event is triggered.
                string step_script = @"(function(){
var correct = false;

var select_delivery_time = document.querySelector('#select_delivery_time');

if ( select_delivery_time != null &&
     !guardFlg ) {
  
  $('#select_delivery_time').val('" + time_val + @"');

  correct = true;
console.log('ProcessInputForm_Takuhai_4');
}

return correct;
                })();";


                string val = await webView21.CoreWebView2.ExecuteScriptAsync(step_script);

                if (val != "true")
                {
                    return;
                }
            }

            // Applies only when payment_method_name contains 代金引換. The amount is total_intax and
            // the tax is the difference: total_intax "1100" and total "1000" give an amount of
            // 1100 and a tax of 100. int.Parse throws on empty or non-numeric text.
            if (cur_invoice_data.payment_method_name.IndexOf("代金引換") >= 0)
            {
                int total_intax = int.Parse(cur_invoice_data.total_intax);
                int total = int.Parse(cur_invoice_data.total);
                int tax = total_intax - total;

                string step_script = @"(function(){
var correct = false;

var input_amount = $(""#amount1"");
var input_tax_amount = $(""#tax_amount"");

if ( input_amount != null && input_tax_amount != null &&
     !guardFlg ) {
  
  input_amount.val('" + total_intax.ToString() + @"');
  input_tax_amount.val('" + tax.ToString() + @"');

  correct = true;
console.log('ProcessInputForm_Takuhai_5');
}


return correct;
                })();";

                string val = await webView21.CoreWebView2.ExecuteScriptAsync(step_script);

                if (val != "true")
                {
                    return;
                }
            }

            // The handling text is ワレ物注意 only when is_fragile is "1"; otherwise it is empty.
            string mark = "";
            if (cur_invoice_data.is_fragile == "1")
            {
                mark = "ワレ物注意";
            }

            // Collects the note flags in a fixed order for the note field, with 後払い handled only
            // in this Takuhai form. For example, is_need_contact "1" together with is_takuhai_box
            // "2" gives "配達前要連絡,不在時宅配BOX".
            List<string> tmps = new List<string>();

            if (cur_invoice_data.payment_method_name.IndexOf("後払い") >= 0)
            {
                tmps.Add("【転送禁止、営業所受け渡し禁止】");
            }
            if (cur_invoice_data.is_need_contact == "1")
            {
                tmps.Add("配達前要連絡");
            }
            if (cur_invoice_data.is_takuhai_box == "1")
            {
                tmps.Add("宅配BOXお届希望");
            }
            else if (cur_invoice_data.is_takuhai_box == "2")
            {
                tmps.Add("不在時宅配BOX");
            }
            if (cur_invoice_data.is_eigyousyodome == "1")
            {
                tmps.Add("商品営業所止め");
            }

            string note = string.Join(",", tmps);
            string consignee_department1 = "";
            // A non-empty original_order_name is wrapped: "A" becomes "【A様ご依頼分】". Otherwise the
            // field is set to "".
            if (!string.IsNullOrEmpty(cur_invoice_data.original_order_name))
            {
                consignee_department1 = "【" + cur_invoice_data.original_order_name + "様ご依頼分】";
            }

            // One script fills every consignee, shipper, item and note field, but only when all
            // the listed elements exist and guardFlg is falsy. Values go in through setAttribute,
            // which changes the value attribute; under HTML rules the visible value follows it
            // only while the field is unedited. Each order value passes through EscapeJs because
            // it lands inside a single-quoted literal.
            string script = @"(function(){
var correct = false;

var consignee_telephone = document.querySelector('#consignee_telephone');
var consignee_zip_code = document.querySelector('#consignee_zip_code');
var shipment_titleconsignee_address1 = document.querySelector('#shipment_titleconsignee_address1');
var consignee_address02 = document.querySelector('#consignee_address02');
var consignee_address03 = document.querySelector('#consignee_address03');
var consignee_address04 = document.querySelector('#consignee_address04');
var consignee_name = document.querySelector('input[data-key=""shipment.consignee_name""]');
var consignee_name_kana  = document.querySelector('input[data-key=""shipment.consignee_name_kana""]');
var consignee_department1 = document.querySelector('input[data-key=""shipment.consignee_department1""]');

var shipper_telephone = document.querySelector('#shipper_telephone');
var shipper_zip_code = document.querySelector('#shipper_zip_code');
var shipment_titleshipper_address1 = document.querySelector('#shipment_titleshipper_address1');
var shipper_address2 = document.querySelector('#shipper_address2');
var shipper_address3 = document.querySelector('#shipper_address3');
var shipper_address4 = document.querySelector('input[data-key=""shipment.shipper_address4""]');
var shipper_name = document.querySelector('input[data-key=""shipment.shipper_name""]');
var shipper_name_kana = document.querySelector('input[data-key=""shipment.shipper_name_kana""]');

var item_name1 = document.querySelector('#item_name1');
var handling_info = document.querySelector('#shipment_titlehandling_information1');
var shipper_note = document.querySelector('input[data-key=""shipment.note""]');

var option_link = document.querySelector('#close-option a');
var option_detail = document.querySelector('#option-detail');
var search_key_title1 = document.querySelector('[name=""search_key_title1""]');
var search_key1 = document.querySelector('[name=""search_key1""]');

if ( select_delivery_date != null &&
     text_delivery_date != null &&
     select_delivery_time != null &&
     consignee_telephone != null &&
     consignee_zip_code != null &&
     shipment_titleconsignee_address1 != null &&
     consignee_address02 != null &&
     consignee_address03 != null &&
     consignee_address04 != null &&
     consignee_name != null &&
     consignee_name_kana != null &&
     consignee_department1 != null &&

     shipper_telephone != null &&
     shipper_zip_code != null &&
     shipment_titleshipper_address1 != null &&
     shipper_address2 != null &&
     shipper_address3 != null &&
     shipper_address4 != null &&
     shipper_name != null &&
     shipper_name_kana != null &&
    
     item_name1 != null &&
     handling_info != null &&
     shipper_note != null &&
     option_link != null &&
     option_detail != null &&
     search_key_title1 != null &&
     search_key1 != null &&

     !guardFlg ) {
  
  consignee_telephone.setAttribute('value', '" + EscapeJs(cur_invoice_data.tel_no) + @"');
  consignee_zip_code.setAttribute('value', '" + EscapeJs(cur_invoice_data.yubin) + @"');
  shipment_titleconsignee_address1.setAttribute('value', '" + EscapeJs(cur_invoice_data.ken_name) + @"');
  consignee_address02.setAttribute('value', '" + EscapeJs(cur_invoice_data.shikugun) + @"');
  consignee_address03.setAttribute('value', '" + EscapeJs(cur_invoice_data.tyomei) + @"');
  consignee_address04.setAttribute('value', '" + EscapeJs(cur_invoice_data.bilname) + @"');
  consignee_name.setAttribute('value', '" + EscapeJs(cur_invoice_data.name1) + @"');
  consignee_name_kana.setAttribute('value', '" + EscapeJs(cur_invoice_data.name2) + @"');
  consignee_department1.setAttribute('value', '" + EscapeJs(consignee_department1) + @"');

  shipper_telephone.setAttribute('value', '03-0000-0000');
  shipper_zip_code.setAttribute('value', '000-0000');
  shipment_titleshipper_address1.setAttribute('value', 'サンプル県');
  shipper_address2.setAttribute('value', 'サンプル市');
  shipper_address3.setAttribute('value', '見本町1-2-3');
  shipper_address4.setAttribute('value', 'サンプルビル1F');
  shipper_name.setAttribute('value', '株式会社サンプル');
  shipper_name_kana.setAttribute('value', 'ｶﾌﾞｼｷｶﾞｲｼｬｻﾝﾌﾟﾙ');
  
  item_name1.setAttribute('value', '衣類');
  handling_info.setAttribute('value', '" + EscapeJs(mark) + @"');
  shipper_note.setAttribute('value', '" + EscapeJs(note) + @"');

";

            // Opens the option panel if it is hidden, then stores the order id in search_key1
            // under the title order_no. ProcessSaveIssueSearch3 later matches saved shipments by
            // comparing this key with the batch order ids.
            script += @"
  if( option_detail.style.display == 'none' ){
    option_link.click();
  }
  
  search_key_title1.value = 'order_no';
  search_key1.value = '" + EscapeJs(cur_invoice_data.id) + @"';
  
  correct = true;
console.log('ProcessInputForm_Takuhai_6');
}

return correct;
                })();";

            {
                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val != "true")
                {
                    return;
                }
            }

            // When save_b2_issue is "1", the shipment is only saved. The wrapped confirm answers
            // true for a message equal to the page's SI0074 value and passes any other message to
            // the previous confirm. SaveIssueCheck then waits for the completion screen. Otherwise
            // the order goes on to the error check and PDF steps.
            if (cur_invoice_data.save_b2_issue == "1")
            {
                script = @"(function(){
var correct = false;

var comp_shipment_btn = document.querySelector('#comp_shipment_btn');

var _org_confirm = confirm;
confirm = function(message){
  if( message == SI0074){
    return true;
  }
  else{
    return _org_confirm(message);
  }
}

if ( comp_shipment_btn != null &&
     !guardFlg ) {
  correct = true;
  comp_shipment_btn.click();
console.log('ProcessInputForm_Takuhai_7');
}

return correct;
                })();";
                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val != "true")
                {
                    return;
                }

                status = EnmStatus.SaveIssueCheck;
            }
            else
            {
                script = @"(function(){
var correct = false;

var confirm_issue_btn = document.querySelector('#confirm_issue_btn');

if ( confirm_issue_btn != null &&
     !guardFlg ) {
  correct = true;
  confirm_issue_btn.click();
console.log('ProcessInputForm_Takuhai_8');
}

return correct;
                })();";
                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val != "true")
                {
                    return;
                }
                status = EnmStatus.InputForm_Check;

            }
        }

        /// <summary>
        /// Follows the Takuhai flow, but fixes the serviceType radio to value 7 and has no date,
        /// time, amount or 後払い steps. After any early return, the whole method reruns from the top
        /// on the next tick.
        /// </summary>
        private async Task ProcessInputForm_Nekopos()
        {
            {
                string step_script = @"(function(){
var correct = false;

if ( !guardFlg ) {
  correct = true;
}

return correct;
                })();";
                string val = await webView21.CoreWebView2.ExecuteScriptAsync(step_script);

                if (val != "true")
                {
                    return;
                }
            }

            {
                string step_script = @"(function(){
var correct = false;

var rdo_nekopos = $(""input[name = 'serviceType'][value = '7']"");

if ( rdo_nekopos != null &&
     !guardFlg ) {
  
  rdo_nekopos.trigger('click');

  correct = true;
console.log('ProcessInputForm_Nekopos_1');
}


return correct;
                })();";

                string val = await webView21.CoreWebView2.ExecuteScriptAsync(step_script);

                if (val != "true")
                {
                    return;
                }
            }

            // Builds the same handling text and notes as the Takuhai form, except there is no 後払い
            // entry.
            string mark = "";
            if (cur_invoice_data.is_fragile == "1")
            {
                mark = "ワレ物注意";
            }
            List<string> tmps = new List<string>();

            if (cur_invoice_data.is_need_contact == "1")
            {
                tmps.Add("配達前要連絡");
            }
            if (cur_invoice_data.is_takuhai_box == "1")
            {
                tmps.Add("宅配BOXお届希望");
            }
            else if (cur_invoice_data.is_takuhai_box == "2")
            {
                tmps.Add("不在時宅配BOX");
            }
            if (cur_invoice_data.is_eigyousyodome == "1")
            {
                tmps.Add("商品営業所止め");
            }
            // Flags are joined with commas. When no flag is set, the note field is written as "".
            string note = string.Join(",", tmps);
            string consignee_department1 = "";
            if (!string.IsNullOrEmpty(cur_invoice_data.original_order_name))
            {
                consignee_department1 = "【" + cur_invoice_data.original_order_name + "様ご依頼分】";
            }

            // Same field-filling script as the Takuhai form, with the same all-elements-present
            // and guardFlg conditions and the same EscapeJs treatment of order values.
            string script = @"(function(){
var correct = false;

var consignee_telephone = document.querySelector('#consignee_telephone');
var consignee_zip_code = document.querySelector('#consignee_zip_code');
var shipment_titleconsignee_address1 = document.querySelector('#shipment_titleconsignee_address1');
var consignee_address02 = document.querySelector('#consignee_address02');
var consignee_address03 = document.querySelector('#consignee_address03');
var consignee_address04 = document.querySelector('#consignee_address04');
var consignee_name = document.querySelector('input[data-key=""shipment.consignee_name""]');
var consignee_name_kana  = document.querySelector('input[data-key=""shipment.consignee_name_kana""]');
var consignee_department1 = document.querySelector('input[data-key=""shipment.consignee_department1""]');

var shipper_telephone = document.querySelector('#shipper_telephone');
var shipper_zip_code = document.querySelector('#shipper_zip_code');
var shipment_titleshipper_address1 = document.querySelector('#shipment_titleshipper_address1');
var shipper_address2 = document.querySelector('#shipper_address2');
var shipper_address3 = document.querySelector('#shipper_address3');
var shipper_address4 = document.querySelector('input[data-key=""shipment.shipper_address4""]');
var shipper_name = document.querySelector('input[data-key=""shipment.shipper_name""]');
var shipper_name_kana = document.querySelector('input[data-key=""shipment.shipper_name_kana""]');

var item_name1 = document.querySelector('#item_name1');
var handling_info = document.querySelector('#shipment_titlehandling_information1');
var shipper_note = document.querySelector('input[data-key=""shipment.note""]');

var option_link = document.querySelector('#close-option a');
var option_detail = document.querySelector('#option-detail');
var search_key_title1 = document.querySelector('[name=""search_key_title1""]');
var search_key1 = document.querySelector('[name=""search_key1""]');

if ( select_delivery_date != null &&
     text_delivery_date != null &&
     select_delivery_time != null &&
     consignee_telephone != null &&
     consignee_zip_code != null &&
     shipment_titleconsignee_address1 != null &&
     consignee_address02 != null &&
     consignee_address03 != null &&
     consignee_address04 != null &&
     consignee_name != null &&
     consignee_name_kana != null &&
     consignee_department1 != null &&

     shipper_telephone != null &&
     shipper_zip_code != null &&
     shipment_titleshipper_address1 != null &&
     shipper_address2 != null &&
     shipper_address3 != null &&
     shipper_address4 != null &&
     shipper_name != null &&
     shipper_name_kana != null &&
    
     item_name1 != null &&
     handling_info != null &&
     shipper_note != null &&
     option_link != null &&
     option_detail != null &&
     search_key_title1 != null &&
     search_key1 != null &&

     !guardFlg ) {
  
  consignee_telephone.setAttribute('value', '" + EscapeJs(cur_invoice_data.tel_no) + @"');
  consignee_zip_code.setAttribute('value', '" + EscapeJs(cur_invoice_data.yubin) + @"');
  shipment_titleconsignee_address1.setAttribute('value', '" + EscapeJs(cur_invoice_data.ken_name) + @"');
  consignee_address02.setAttribute('value', '" + EscapeJs(cur_invoice_data.shikugun) + @"');
  consignee_address03.setAttribute('value', '" + EscapeJs(cur_invoice_data.tyomei) + @"');
  consignee_address04.setAttribute('value', '" + EscapeJs(cur_invoice_data.bilname) + @"');
  consignee_name.setAttribute('value', '" + EscapeJs(cur_invoice_data.name1) + @"');
  consignee_name_kana.setAttribute('value', '" + EscapeJs(cur_invoice_data.name2) + @"');
  consignee_department1.setAttribute('value', '" + EscapeJs(consignee_department1) + @"');

  shipper_telephone.setAttribute('value', '03-0000-0000');
  shipper_zip_code.setAttribute('value', '000-0000');
  shipment_titleshipper_address1.setAttribute('value', 'サンプル県');
  shipper_address2.setAttribute('value', 'サンプル市');
  shipper_address3.setAttribute('value', '見本町1-2-3');
  shipper_address4.setAttribute('value', 'サンプルビル1F');
  shipper_name.setAttribute('value', '株式会社サンプル');
  shipper_name_kana.setAttribute('value', 'ｶﾌﾞｼｷｶﾞｲｼｬｻﾝﾌﾟﾙ');
  
  item_name1.setAttribute('value', '衣類');
  handling_info.setAttribute('value', '" + EscapeJs(mark) + @"');
  shipper_note.setAttribute('value', '" + EscapeJs(note) + @"');

";

            // Stores the order id in search_key1, so orders saved through this path can also be
            // found by the batch search.
            script += @"
  if( option_detail.style.display == 'none' ){
    option_link.click();
  }
  
  search_key_title1.value = 'order_no';
  search_key1.value = '" + EscapeJs(cur_invoice_data.id) + @"';

  correct = true;
console.log('ProcessInputForm_Nekopos_2');
}

return correct;
                })();";

            {
                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val != "true")
                {
                    return;
                }
            }

            // Same save-only or issue choice as the Takuhai form, based on save_b2_issue.
            if (cur_invoice_data.save_b2_issue == "1")
            {
                script = @"(function(){
var correct = false;

var comp_shipment_btn = document.querySelector('#comp_shipment_btn');

var _org_confirm = confirm;
confirm = function(message){
  if( message == SI0074){
    return true;
  }
  else{
    return _org_confirm(message);
  }
}

if ( comp_shipment_btn != null &&
     !guardFlg ) {
  correct = true;
  comp_shipment_btn.click();
console.log('ProcessInputForm_Nekopos_3');
}

return correct;
                })();";
                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val != "true")
                {
                    return;
                }

                status = EnmStatus.SaveIssueCheck;
            }
            else
            {
                script = @"(function(){
var correct = false;

var confirm_issue_btn = document.querySelector('#confirm_issue_btn');

if ( confirm_issue_btn != null &&
     !guardFlg ) {
  correct = true;
  confirm_issue_btn.click();
console.log('ProcessInputForm_Nekopos_4');
}

return correct;
                })();";
                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val != "true")
                {
                    return;
                }
                status = EnmStatus.InputForm_Check;

            }

        }

        /// <summary>
        /// Moves on only when guardFlg is falsy and #input_error_msg is not visible. While that
        /// message shows, the machine stays in this step until Skip or Retry changes status.
        /// </summary>
        private async Task ProcessInputForm_Check()
        {
            {
                string script = @"(function(){
var correct = false;

if ( !guardFlg ) {
  correct = true;
console.log('ProcessInputForm_Check_1');
}

return correct;
                })();";
                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val != "true")
                {
                    return;
                }
            }

            {
                string script = @"(function(){
var correct = false;

if ( !$(""#input_error_msg"").is("":visible"") ) {
  correct = true;
console.log('ProcessInputForm_Check_2');
}

return correct;
                })();";

                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val != "true")
                {
                    return;
                }

                status = EnmStatus.CreatePdf;
            }
        }

        private async Task ProcessCreatePdf()
        {
            {
                // Waits a fixed second before touching the print page. Every rerun of this step
                // waits again.
                await Task.Delay(1000);
            }

            {
                // No function wrapper is used, so _pdf_url and fancyBoxPrint become page globals.
                // This also resets _pdf_url to null, so a URL from an earlier job cannot satisfy
                // ProcessDownloadPdf. ProcessDownloadPdf moves on only after something calls this
                // fancyBoxPrint.
                string script = @"
var _pdf_url = null;
function fancyBoxPrint(url){
    _pdf_url = url;
}";

                await webView21.CoreWebView2.ExecuteScriptAsync(script);
            }

            // For メール便 orders, clears the label checkboxes before nekopos_print_pos; with a value
            // of 3, neko_check1 and neko_check2 are cleared. The map only holds keys 1 to 6.
            // Orders whose method contains ヤマト運輸 instead get the multi_paper_flg value-1 box
            // checked.
            if ( cur_invoice_data.delivery_method_name.IndexOf("メール便") >= 0)
            {
                string script = @"(function(){
var check_ary = {};

check_ary[1] = document.querySelector('#neko_check1');
check_ary[2] = document.querySelector('#neko_check2');
check_ary[3] = document.querySelector('#neko_check3');
check_ary[4] = document.querySelector('#neko_check4');
check_ary[5] = document.querySelector('#neko_check5');
check_ary[6] = document.querySelector('#neko_check6');

for(var ii = 1; ii < " + nekopos_print_pos.ToString() + @"; ii++){
  
  check_ary[ii].checked = false;

}
console.log('ProcessCreatePdf_1');

                })();";
                await webView21.CoreWebView2.ExecuteScriptAsync(script);
            }
            else if (cur_invoice_data.delivery_method_name.IndexOf("ヤマト運輸") >= 0)
            {
                string script = @"(function(){

var chk = document.querySelector(""input[name='multi_paper_flg'][value='1']"");
if( chk != null ){
    chk.checked = true;
}
console.log('ProcessCreatePdf_2');

})();";
                await webView21.CoreWebView2.ExecuteScriptAsync(script);
            }

            {
                // Clicking #start_print must come after the redefinition above. If the button is
                // not ready, the next tick repeats the delay and the reset.
                string script = @"(function(){
var correct = false;

var start_print = document.querySelector('#start_print');

if ( start_print != null &&
     !guardFlg ) {
  correct = true;
  start_print.click();
console.log('ProcessCreatePdf_3');
}

return correct;
                })();";

                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val != "true")
                {
                    return;
                }

                status = EnmStatus.DownloadPdf;
            }
        }

        private async Task ProcessDownloadPdf()
        {
            {
                // Starts an asynchronous fetch of _pdf_url and returns immediately. A FileReader
                // later stores a data URL in the global _pdf_content. Until a URL has been
                // captured, the result is the JSON null and this step repeats.
                string script = @"(function(){
console.log('ProcessDownloadPdf');

_pdf_content = null;

if( _pdf_url != null ){
  fetch(_pdf_url)
      .then(response => response.blob())
      .then(blob => {
          const reader = new FileReader();
          reader.onloadend = function() {
              _pdf_content = reader.result;
          }
          reader.readAsDataURL(blob);
      });
}
return _pdf_url;
                })();";

                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val == "null")
                {
                    return;
                }

                // ProcessDownloadPdf2 now polls _pdf_content; this step cleared it to null before
                // starting the fetch.
                status = EnmStatus.DownloadPdf2;
            }
        }

        private async Task ProcessDownloadPdf2()
        {
            string script = @"(function(){
return _pdf_content;
                })();";

            // Returns the JSON text "null" until the FileReader has finished, so this step keeps
            // polling until then.
            string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);
            if (val == "null")
            {
                return;
            }

            // GetTempFileName creates an empty file and returns its path. The file is overwritten
            // below and deleted in ProcessPrintWait.
            _pdf_file_path = Path.GetTempFileName();

            // The script result is a JSON string, so its quotes are removed. The base64 payload is
            // whatever follows the first comma of the data URL: "data:…;base64,QUJD" yields
            // "QUJD".
            val = val.Replace("\"", "");

            byte[] bytes = Convert.FromBase64String(val.Split(',')[1]);
            File.WriteAllBytes(_pdf_file_path, bytes);

            status = EnmStatus.AnalysePdf;
        }

        /// <summary>
        /// Reads only the first page's text, split on CRLF. The first 4-4-4 digit match, such as
        /// 1234-5678-9012, is stored in ret_invoice_no. If nothing matches, the field keeps its
        /// previous value.
        /// </summary>
        private void ProcessAnalysePdf()
        {
            _pdfDoc = PdfDocument.Load(_pdf_file_path);
            string text = _pdfDoc.GetPdfText(0);


            string[] lines = text.Split(new[] { "\r\n" }, StringSplitOptions.None);
            foreach ( string line in lines)
            {
                var match = Regex.Match(line, @"(\d){4}-(\d){4}-(\d){4}");
                if ( match.Success)
                {
                    cur_invoice_data.ret_invoice_no = match.Value;
                    break;
                }
            }
            status = EnmStatus.PrintPdf;
        }

        /// <summary>
        /// Picks the printer by delivery method, then prints every PDF page as a 300 dpi bitmap.
        /// status moves to PrintWait straight after Print is called.
        /// </summary>
        private void ProcessPrintPdf()
        {
            // The handlers capture this local and advance it on each PrintPage call.
            int page = 0;

            PrintDocument pd = new PrintDocument();

            if ( cur_invoice_data.delivery_method_name.IndexOf("メール便") >= 0)
            {
                if (this.printer_name_nekopos != "")
                {
                    pd.PrinterSettings.PrinterName = this.printer_name_nekopos;
                }
            }
            else
            {
                if (this.printer_name != "")
                {
                    pd.PrinterSettings.PrinterName = this.printer_name;
                }
            }

            pd.QueryPageSettings += delegate (object sender, QueryPageSettingsEventArgs pd_e)
            {
                int resolution = 300; // 解像度を指定

                // 元のページの大きさの 300dpi になる大きさを求める
                SizeF old_size = _pdfDoc.PageSizes[page];
                int new_witdh = (int)old_size.Width * resolution / 72;
                int new_height = (int)old_size.Height * resolution / 72;
            };

            pd.PrintPage += delegate (object sender, PrintPageEventArgs pd_e)
            {
                int resolution = 300; // 解像度を指定

                // 元のページの大きさの 300dpi になる大きさを求める
                SizeF old_size = _pdfDoc.PageSizes[page];
                // PDF page sizes are in points (1/72 inch). The width is truncated to an int
                // before the integer math, so 595.3 points becomes 595 × 300 / 72 = 2479 pixels.
                int new_witdh = (int)old_size.Width * resolution / 72;
                int new_height = (int)old_size.Height * resolution / 72;

                // PdfDocument.Render() で 300dpi の画像を作る
                using (Image pdf_image = _pdfDoc.Render(page, new_witdh, new_height, resolution, resolution, true))
                {
                    // In trial mode the watermark is drawn onto the rendered bitmap, so it is
                    // printed together with the label.
                    if (this.is_trial)
                    {
                        using (Graphics g = Graphics.FromImage(pdf_image))
                        {
                            using (Font font = new Font("MS UI Gothic", 20))
                            {
                                using (Brush brush = new SolidBrush(System.Drawing.Color.FromArgb(100, System.Drawing.Color.Gray)))
                                {
                                    string str = "送り状自動印刷2\nトライアル中";

                                    StringFormat sf = new StringFormat
                                    {
                                        Alignment = StringAlignment.Center,     // 横方向の位置
                                        LineAlignment = StringAlignment.Center  // 縦方向の位置
                                    };

                                    // 斜め文字の幅と高さ
                                    SizeF strSize = g.MeasureString(str, font);

                                    // 用紙の90%を超えないようにスケールを決定
                                    float scaleX = new_witdh / strSize.Width * 0.9f;
                                    // Chooses the largest scale that keeps the unrotated text
                                    // within 90% of both sides. For example, a 2479-pixel-wide
                                    // page and text 200 units wide give a scaleX of 11.16, and the
                                    // smaller of the two axis scales is used.
                                    float scaleY = new_height / strSize.Height * 0.9f;
                                    float scale = Math.Min(scaleX, scaleY);

                                    // 中心を基準に回転・拡大
                                    g.TranslateTransform(new_witdh / 2f, new_height / 2f);
                                    // The transforms move the origin to the page centre, rotate 45
                                    // degrees and then scale, so text centred on the origin ends
                                    // up centred on the page.
                                    g.RotateTransform(45);
                                    g.ScaleTransform(scale, scale);

                                    // The rectangle is centred on the transformed origin, and the
                                    // StringFormat centres both lines inside it.
                                    g.DrawString(str, font, brush, new RectangleF(-new_witdh / 2f, -new_height / 2f, new_witdh, new_height), sf);

                                }
                            }
                        }
                    }

                    // page is advanced before HasMorePages is worked out. A 2-page PDF renders
                    // page 0, then page 1, after which page is 2 and printing stops.
                    page++;
                    // A printer Graphics measures in hundredths of an inch by default, so 2479
                    // pixels at 300 dpi are drawn 826.33 units wide, which is the page's own
                    // width.
                    pd_e.Graphics.DrawImage(pdf_image, 0, 0, new_witdh * 100f / resolution, new_height * 100f / resolution);
                }
                pd_e.HasMorePages = (page < _pdfDoc.PageCount);
            };

            pd.EndPrint += delegate (object sender, PrintEventArgs pd_e)
            {
                _print_complete = true;
            };
            // Cleared before Print, so a flag left over from the previous job cannot end PrintWait
            // early.
            _print_complete = false;
            pd.Print();

            status = EnmStatus.PrintWait;
        }

        /// <summary>
        /// Waits until EndPrint has fired, then releases the PDF and its temp file, passes the
        /// order to PrintComplete and returns to Idle for the next job.
        /// </summary>
        private void ProcessPrintWait()
        {
            if( !_print_complete)
            {
                return;
            }

            _pdfDoc.Dispose();
            File.Delete(_pdf_file_path);

            if (this.PrintComplete != null &&
                this.cur_invoice_data != null)
            {
                // The field is cleared before the callback runs, so the handler gets the order
                // while the form no longer holds it. Without a handler, cur_invoice_data stays
                // set.
                InvoiceData data = cur_invoice_data;
                cur_invoice_data = null;
                this.PrintComplete(data);
            }

            status = EnmStatus.Idle;
        }

        /// <summary>
        /// Save-only path: moves on once an h1 inside the .fancybox-iframe document contains
        /// 送り状情報登録完了. The order is then reported to PrintComplete with no PDF made, and
        /// cur_invoice_data is not cleared here.
        /// </summary>
        private async Task ProcessSaveIssueCheck()
        {
            string script = @"(function(){
var correct = false;

var iframe = document.querySelector('.fancybox-iframe');

if ( !guardFlg && iframe != null ) {
  var h1_list = iframe.contentDocument.querySelectorAll('h1');
  
  for(var ii = 0; ii < h1_list.length; ii++){
  
    if( (h1_list[ii].textContent + '').indexOf('送り状情報登録完了') >= 0 ){
      correct = true;
console.log('ProcessSaveIssueCheck');
    }
  }
}

return correct;
                })();";

            string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);
            if (val != "true")
            {
                return;
            }

            if (this.PrintComplete != null)
            {
                this.PrintComplete(cur_invoice_data);
            }

            status = EnmStatus.Idle;
        }

        /// <summary>
        /// Batch login. Once it finishes, the machine goes to SaveIssueSearchWait, whose 3-second
        /// check against _save_issue_search_check decides whether the search button is clicked
        /// first.
        /// </summary>
        private async Task ProcessStartPrintSavedIssue()
        {
            await _login_logic.tick();

            if (_login_logic.IsEnd())
            {
                this.status = EnmStatus.SaveIssueSearchWait;
            }
        }

        private async Task ProcessSaveIssueSearch()
        {
            // After clicking, the script sets guardFlg to 1 itself, so the guarded steps that
            // follow wait until the page clears it again.
            string script = @"(function(){
var correct = false;
var elm = document.querySelector(""#save_issue_search"");

if ( elm != null && !guardFlg ) {
  correct = true;
  elm.click();
  guardFlg = 1;
console.log('ProcessSaveIssueSearch');
}

return correct;
                })();";
            string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

            if (val != "true")
            {
                return;
            }
            // Goes straight to SaveIssueSearch2 and restarts the 3-second window used by
            // SaveIssueSearchWait.
            status = EnmStatus.SaveIssueSearch2;

            _save_issue_search_check = DateTime.Now;
        }

        /// <summary>
        /// If more than 3 seconds have passed since the last search click (or since the form was
        /// created, on first entry), it returns to SaveIssueSearch to click. Otherwise it moves on
        /// once #save_issue_search is gone.
        /// </summary>
        private async Task ProcessSaveIssueSearchWait()
        {
            TimeSpan max_ts = new TimeSpan(0, 0, 3);
            if (DateTime.Now - _save_issue_search_check > max_ts)
            {
                this.status = EnmStatus.SaveIssueSearch;
                return;
            }

            string script = @"(function(){
var correct = false;
var elm = document.querySelector(""#save_issue_search"");

if ( elm == null ) {
  correct = true;
}

return correct;
                })();";

            string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

            if (val != "true")
            {
                return;
            }

            this.status = EnmStatus.SaveIssueSearch2;
        }

        private async Task ProcessSaveIssueSearch2()
        {
            // The "/" in the format is the current culture's date separator.
            string today = DateTime.Now.ToString("yyyy/MM/dd");
            
            // Waits until #dataList has content, sets shipment_from to today, and clicks #Search.
            string script = @"(function(){
var correct = false;
var elm = document.querySelector('#Search');
var data_list = document.querySelector('#dataList');
var shipment_from = document.querySelector('#shipment_from');

if ( elm != null && data_list != null && shipment_from != null && data_list.innerHTML != '' && !guardFlg ) {
  shipment_from.value = '" + today + @"'
  correct = true;
  elm.click();
console.log('ProcessSaveIssueSearch2');
}

return correct;
                })();";

            string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);
            if (val != "true")
            {
                return;
            }
            status = EnmStatus.SaveIssueSearch3;
        }

        /// <summary>
        /// Selects the saved shipments on the page whose search_key1 matches an order id in the
        /// batch, checks that every id was found, and then clicks the issue button.
        /// </summary>
        private async Task ProcessSaveIssueSearch3()
        {
            List<string> order_no_ary = new List<string>();
            for (int ii = 0; ii < saved_issue_data_ary.Count(); ii++)
            {
                order_no_ary.Add(saved_issue_data_ary[ii].id);
            }

            string target_order_no_ary = "";
            if (order_no_ary.Count > 0)
            {
                // Each id is escaped and quoted: the ids 328110 and 328058 give '328110','328058'
                // inside the array literal.
                target_order_no_ary = "'" + string.Join("','", order_no_ary.Select(EscapeJs)) + "'";
            }

            {
                // Runs only when the page's searchArray has entries and the number of .data_check
                // rows equals that count. Entries are walked from the last to the first, and only
                // the first hit for each key is kept, so each order selects one grid row.
                string script = @"(function(){
var correct = false;
var check_list = document.querySelectorAll('.data_check');

if ( !guardFlg && searchArray.feed.entry.length > 0 && searchArray.feed.entry.length == check_list.length ) {

  var target_order_no_ary = [" + target_order_no_ary + @"];
  var print_target_order_no_ary = [];
  var entry = searchArray.feed.entry;
  var row_idx_ary = [];
  for(var dat_idx = entry.length - 1; dat_idx >= 0; dat_idx--){
    
    var search_key = entry[dat_idx].shipment.search_key1;
    
    if( target_order_no_ary.indexOf(search_key) >= 0 &&
        print_target_order_no_ary.indexOf(search_key) == -1){
      row_idx_ary.push(dat_idx);
      print_target_order_no_ary.push(search_key);
    }
  }
  
  grid.setSelectedRows(row_idx_ary);

  correct = print_target_order_no_ary;
console.log('ProcessSaveIssueSearch3_1');
}

return correct;
                })();";

                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);
                if (val == "false")
                {
                    return;
                }

                // A JSON array such as ["328058","328110"] becomes 328058,328110, which is then
                // split into the list.
                val = val.Replace("[", "").Replace("]", "").Replace("\"", "");
                this.save_issue_order_no_ary = val.Split(',').ToList();
                // The step repeats until every requested id has been selected. If the same id
                // appears twice in the batch, the deduplicated result is shorter and the counts
                // never match.
                if (this.save_issue_order_no_ary.Count != order_no_ary.Count)
                {
                    return;
                }

                for (int ii = 0; ii < this.save_issue_order_no_ary.Count; ii++)
                {
                    if (order_no_ary.IndexOf(this.save_issue_order_no_ary[ii]) == -1)
                    {
                        return;
                    }
                }
            }

            {
                string script = @"(function(){
var correct = false;

var confirm_issue_btn = document.querySelector('#confirm_issue_btn');

if ( confirm_issue_btn != null &&
     !guardFlg ) {
  correct = true;
  confirm_issue_btn.click();
console.log('ProcessSaveIssueSearch3_2');
}

return correct;
                })();";
                // The issue button is clicked only after the selection has been verified above.
                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val != "true")
                {
                    return;
                }

                status = EnmStatus.SaveIssue_InputForm_Check;
            }
            
        }

        /// <summary>
        /// Same two checks as ProcessInputForm_Check, applied to the batch: guardFlg must be falsy
        /// and #input_error_msg must not be visible.
        /// </summary>
        private async Task ProcessSaveIssue_InputForm_Check()
        {
            {
                string script = @"(function(){
var correct = false;

if ( !guardFlg ) {
  correct = true;
console.log('ProcessSaveIssue_InputForm_Check_1');
}

return correct;
                })();";
                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val != "true")
                {
                    return;
                }
            }

            {
                string script = @"(function(){
var correct = false;

if ( !$(""#input_error_msg"").is("":visible"") ) {
  correct = true;
console.log('ProcessSaveIssue_InputForm_Check_2');
}

return correct;
                })();";

                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val != "true")
                {
                    return;
                }

                status = EnmStatus.SaveIssue_CreatePdf;
            }

        }

        /// <summary>
        /// Same as ProcessCreatePdf, except that the first saved order's delivery method sets the
        /// sheet options for the whole batch.
        /// </summary>
        private async Task ProcessSaveIssue_CreatePdf()
        {
            {
                await Task.Delay(1000);
            }

            {
                string script = @"
var _pdf_url = null;
function fancyBoxPrint(url){
    _pdf_url = url;
console.log('ProcessSaveIssue_CreatePdf_1');
}";

                await webView21.CoreWebView2.ExecuteScriptAsync(script);
            }

            // For メール便 batches, clears neko_check1 through neko_check(nekopos_print_pos − 1) on
            // the page's checkbox map.
            if (saved_issue_data_ary[0].delivery_method_name.IndexOf("メール便") >= 0)
            {
                string script = @"(function(){
var check_ary = {};

check_ary[1] = document.querySelector('#neko_check1');
check_ary[2] = document.querySelector('#neko_check2');
check_ary[3] = document.querySelector('#neko_check3');
check_ary[4] = document.querySelector('#neko_check4');
check_ary[5] = document.querySelector('#neko_check5');
check_ary[6] = document.querySelector('#neko_check6');

for(var ii = 1; ii < " + nekopos_print_pos.ToString() + @"; ii++){
  
  check_ary[ii].checked = false;

}
console.log('ProcessSaveIssue_CreatePdf_2');

                })();";
                await webView21.CoreWebView2.ExecuteScriptAsync(script);
            }
            else if (saved_issue_data_ary[0].delivery_method_name.IndexOf("ヤマト運輸") >= 0)
            {
                string script = @"(function(){

var chk = document.querySelector(""input[name='multi_paper_flg'][value='1']"");
if( chk != null ){
    chk.checked = true;
console.log('ProcessSaveIssue_CreatePdf_3');
}

})();";
                await webView21.CoreWebView2.ExecuteScriptAsync(script);
            }

            {
                string script = @"(function(){
var correct = false;

var start_print = document.querySelector('#start_print');

if ( start_print != null &&
     !guardFlg ) {
  correct = true;
  start_print.click();
console.log('ProcessSaveIssue_CreatePdf_4');
}

return correct;
                })();";

                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);
                if (val != "true")
                {
                    return;
                }

                status = EnmStatus.SaveIssue_DownloadPdf;
            }
        }

        private async Task ProcessSaveIssue_DownloadPdf()
        {
            {
                // Same fetch as ProcessDownloadPdf: _pdf_content is cleared and then filled
                // asynchronously by the FileReader.
                string script = @"(function(){
console.log('ProcessSaveIssue_DownloadPdf');

_pdf_content = null;

if( _pdf_url != null ){
  fetch(_pdf_url)
      .then(response => response.blob())
      .then(blob => {
          const reader = new FileReader();
          reader.onloadend = function() {
              _pdf_content = reader.result;
          }
          reader.readAsDataURL(blob);
      });
}

return _pdf_url;
                })();";

                string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);

                if (val == "null")
                {
                    return;
                }

                status = EnmStatus.SaveIssue_DownloadPdf2;
            }
        }

        private async Task ProcessSaveIssue_DownloadPdf2()
        {
            string script = @"(function(){
return _pdf_content;
                })();";

            // Keeps polling while the fetch or the FileReader has not finished.
            string val = await webView21.CoreWebView2.ExecuteScriptAsync(script);
            if (val == "null")
            {
                return;
            }

            _pdf_file_path = Path.GetTempFileName();

            // Strips the JSON quotes and decodes the part after the first comma of the data URL.
            val = val.Replace("\"", "");

            byte[] bytes = Convert.FromBase64String(val.Split(',')[1]);
            File.WriteAllBytes(_pdf_file_path, bytes);

            status = EnmStatus.SaveIssue_AnalysePdf;
        }

        /// <summary>
        /// Collects the distinct 4-4-4 digit numbers from the last page to the first and, within
        /// each page, from the last line to the first, so the first occurrence seen from the end of
        /// the document wins.
        /// </summary>
        private void ProcessSaveIssue_AnalysePdf()
        {
            _pdfDoc = PdfDocument.Load(_pdf_file_path);

              List<string> num_ary = new List<string>();
              for (int ii = _pdfDoc.PageCount - 1; ii >= 0; ii--)
              {
              string text = _pdfDoc.GetPdfText(ii);
                      string[] lines = text.Split(new[] { "\r\n" }, StringSplitOptions.None);
              for (int jj = lines.Length - 1;jj >= 0; jj--)
              {
               string line = lines[jj];

                var match = Regex.Match(line, @"(\d){4}-(\d){4}-(\d){4}");
              if ( match.Success && !num_ary.Exists(s => match.Value == s))
               {
               num_ary.Add(match.Value);
               }
               }
                  }

                  // The pairing is positional: the i-th id in save_issue_order_no_ary gets the
                  // i-th number in num_ary. If the PDF yields fewer distinct numbers than selected
                  // ids, num_ary[ii] throws ArgumentOutOfRangeException.
                  for (int ii = 0; ii < save_issue_order_no_ary.Count(); ii++)
              {
              string id = save_issue_order_no_ary[ii];
               string num = num_ary[ii];

               for (int jj = 0; jj < saved_issue_data_ary.Count(); jj++)
               {
                  // Only the first saved order with a matching id receives the number.
                  if (saved_issue_data_ary[jj].id == id )
                {
                  saved_issue_data_ary[jj].ret_invoice_no = num;
                  break;
                }
              }
              }

              status = EnmStatus.SaveIssue_PrintPdf;
        }

        /// <summary>
        /// Prints the whole batch PDF on the printer chosen by the first saved order's delivery
        /// method, using the same 300 dpi rendering and watermark as ProcessPrintPdf.
        /// </summary>
        private void ProcessSaveIssue_PrintPdf()
        {
            int page = 0;

            PrintDocument pd = new PrintDocument();

            if (this.saved_issue_data_ary[0].delivery_method_name.IndexOf("メール便") >= 0)
            {
                if (this.printer_name_nekopos != "")
                {
                    pd.PrinterSettings.PrinterName = this.printer_name_nekopos;
                }
            }
            else
            {
                if (this.printer_name != "")
                {
                    pd.PrinterSettings.PrinterName = this.printer_name;
                }
            }

            // The batch is always printed one-sided.
            pd.PrinterSettings.Duplex = Duplex.Simplex;

            pd.QueryPageSettings += delegate (object sender, QueryPageSettingsEventArgs pd_e)
            {
                int resolution = 300; // 解像度を指定

                // 元のページの大きさの 300dpi になる大きさを求める
                SizeF old_size = _pdfDoc.PageSizes[page];
                int new_witdh = (int)old_size.Width * resolution / 72;
                int new_height = (int)old_size.Height * resolution / 72;
            };

            pd.PrintPage += delegate (object sender, PrintPageEventArgs pd_e)
            {
                int resolution = 300; // 解像度を指定

                // 元のページの大きさの 300dpi になる大きさを求める
                SizeF old_size = _pdfDoc.PageSizes[page];
                // The width is truncated before the math: 283.4 points becomes 283 × 300 / 72 =
                // 1179 pixels.
                int new_witdh = (int)old_size.Width * resolution / 72;
                int new_height = (int)old_size.Height * resolution / 72;

                // PdfDocument.Render() で 300dpi の画像を作る
                using (Image pdf_image = _pdfDoc.Render(page, new_witdh, new_height, resolution, resolution, true))
                {
                    if (this.is_trial)
                    {
                        using (Graphics g = Graphics.FromImage(pdf_image))
                        {
                            using (Font font = new Font("MS UI Gothic", 20))
                            {
                                using (Brush brush = new SolidBrush(System.Drawing.Color.FromArgb(100, System.Drawing.Color.Gray)))
                                {
                                    string str = "送り状自動印刷2\nトライアル中";

                                    StringFormat sf = new StringFormat
                                    {
                                        Alignment = StringAlignment.Center,     // 横方向の位置
                                        LineAlignment = StringAlignment.Center  // 縦方向の位置
                                    };

                                    // 斜め文字の幅と高さ
                                    SizeF strSize = g.MeasureString(str, font);

                                    // 用紙の90%を超えないようにスケールを決定
                                    float scaleX = new_witdh / strSize.Width * 0.9f;
                                    float scaleY = new_height / strSize.Height * 0.9f;
                                    float scale = Math.Min(scaleX, scaleY);

                                    // 中心を基準に回転・拡大
                                    g.TranslateTransform(new_witdh / 2f, new_height / 2f);
                                    g.RotateTransform(45);
                                    g.ScaleTransform(scale, scale);

                                    g.DrawString(str, font, brush, new RectangleF(-new_witdh / 2f, -new_height / 2f, new_witdh, new_height), sf);

                                }
                            }
                        }
                    }


                    // page is advanced before HasMorePages, so the last call leaves page equal to
                    // PageCount.
                    page++;
                    // Drawn in hundredths of an inch: 1179 pixels at 300 dpi is 393 units wide.
                    pd_e.Graphics.DrawImage(pdf_image, 0, 0, new_witdh * 100f / resolution, new_height * 100f / resolution);
                }
                pd_e.HasMorePages = (page < _pdfDoc.PageCount);
            };

            pd.EndPrint += delegate (object sender, PrintEventArgs pd_e)
            {
                _print_complete = true;
            };
            _print_complete = false;
            pd.Print();

            status = EnmStatus.SaveIssue_PrintWait;
        }

        /// <summary>
        /// Waits for EndPrint, then releases the PDF and its temp file, and hands the batch over.
        /// </summary>
        private void ProcessSaveIssue_PrintWait()
        {
            if (!_print_complete)
            {
                return;
            }

            _pdfDoc.Dispose();
            File.Delete(_pdf_file_path);

            List<InvoiceData> tmp = new List<InvoiceData>();
            // The copy is passed on, so clearing the shared list does not empty the list that
            // PrintSaveIssueComplete receives. The now-empty list also stops ProcessIdle from
            // starting the batch again.
            tmp.AddRange(this.saved_issue_data_ary);
            this.saved_issue_data_ary.Clear();

            if (this.PrintSaveIssueComplete != null)
            {
                this.PrintSaveIssueComplete(tmp);
            }

            status = EnmStatus.Idle;
        }

        /// <summary>
        /// Drops the current job; a saved batch is dropped with its list, so Idle does not start it
        /// again. Idle lets the next tick take the next queued order while the form
        /// is hidden and the timer keeps running. PrintError receives cur_invoice_data, or in the
        /// batch flow each order of the batch.
        /// </summary>
        private void btnSkip_Click(object sender, EventArgs e)
        {
            List<InvoiceData> skipped = new List<InvoiceData> { cur_invoice_data };
            // This is a numeric enum comparison, so every status from 30 upward, including
            // Terminate and Wait, counts as the batch flow.
            if (status >= EnmStatus.StartPrintSavedIssue)
            {
                skipped = new List<InvoiceData>(this.saved_issue_data_ary);
                this.saved_issue_data_ary.Clear();
            }
            status = EnmStatus.Idle;
            this.Hide();

            if (this.PrintError != null)
            {
                skipped.ForEach(data => this.PrintError(data));
            }
        }

        /// <summary>
        /// Restarts the current flow from login with a fresh login logic. Order data is left as it
        /// is, so the single flow reruns cur_invoice_data and the batch flow reruns the saved list.
        /// Idle and Init count as the single flow here.
        /// </summary>
        private void btnRetry_Click(object sender, EventArgs e)
        {
            // StartPrintSavedIssue (30) divides the two flows, just as in btnSkip_Click.
            if( status < EnmStatus.StartPrintSavedIssue )
            {
                this.status = EnmStatus.StartSaveIssue;
                _login_logic = new YamatoLoginLogic(this);
            }
            else
            {
                this.status = EnmStatus.StartPrintSavedIssue;
                _login_logic = new YamatoLoginLogic(this);
            }
        }

        /// <summary>
        /// Test button: enqueues one sample メール便 order and resets to Idle, so the next tick starts
        /// the single-issue flow for it.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            this.invoice_data_ary.Enqueue(new InvoiceData()
            {
                id = "328110",
                yubin = "1000001",
                ken_name = "サンプル県",
                shikugun = "サンプル市",
                tyomei = "見本町１ー２ー３",
                bilname = "サンプルマンション１０１号",
                name1 = "山田太郎",
                name2 = "",
                tel_no = "00000000000",
                delivery_date = "2020-12-24",
                delivery_time = "1820",
                delivery_method_name = "ヤマトメール便",
                payment_method_name = "クレジットカード",
                total = "1000",
                total_intax = "1100",
            });

            this.Start();
        }

        /// <summary>
        /// Replaces the saved batch with two sample orders with different ids. Queued single orders
        /// still run first, so this batch starts only once invoice_data_ary is empty.
        /// </summary>
        private void btnPrintSaveIssueTest_Click(object sender, EventArgs e)
        {
            this.saved_issue_data_ary.Clear();
            this.saved_issue_data_ary.Add(new InvoiceData()
            {
                id = "328110",
                yubin = "1000001",
                ken_name = "サンプル県",
                shikugun = "サンプル市",
                tyomei = "見本町１ー２ー３",
                bilname = "サンプルマンション１０１号",
                name1 = "山田太郎",
                name2 = "",
                tel_no = "00000000000",
                delivery_date = "2020-12-24",
                delivery_time = "1820",
                delivery_method_name = "ヤマトメール便",
                payment_method_name = "クレジットカード",
                total = "1000",
                total_intax = "1100",
            });
            this.saved_issue_data_ary.Add(new InvoiceData()
            {
                id = "328058",
                yubin = "1000001",
                ken_name = "サンプル県",
                shikugun = "サンプル市",
                tyomei = "見本町１ー２ー３",
                bilname = "サンプルマンション１０１号",
                name1 = "山田太郎",
                name2 = "",
                tel_no = "00000000000",
                delivery_date = "2020-12-24",
                delivery_time = "1820",
                delivery_method_name = "ヤマトメール便",
                payment_method_name = "クレジットカード",
                total = "1000",
                total_intax = "1100",
            });

            this.Start();
        }
    }
}
