/*
 * Drives a browser session through a carrier's web form to create and print a shipping label for
 * each queued invoice record, then reports each result through callbacks. A WinForms timer calls
 * timer1_Tick, which dispatches on the single status field to one Process method. Each method runs
 * a script in the main WebView2 and advances status only when the script returns true, so a page
 * that is not ready yet is simply retried on a later tick. The label PDF is captured by opening
 * the popup in a second hidden view, replaying its request by script, and receiving the bytes as a
 * web message. cur_invoice_data, _pdf_file_path and _pdfDoc are shared across the steps, while
 * PrintComplete, PrintError and LoginTestComplete return outcomes to the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using System.IO;
using System.Security.Policy;
using System.Collections.Specialized;
using System.Web;
using PdfiumViewer;
using System.Text.RegularExpressions;
using System.Drawing.Printing;

namespace Sagawa3Wb
{
    public partial class FrmSagawa3Wb : Form
    {
		/// <summary>
		/// Set to this in the constructor, so _frm.webView21 in the step methods is the same
		/// control as this.webView21.
		/// </summary>
		public FrmSagawa3Wb _frm;

		/// <summary>
		/// Typed into the login form by the login steps; the load handler closes the form when
		/// either one is an empty string.
		/// </summary>
		public string user_name { get; set; }
        public string user_pass { get; set; }
		/// <summary>
		/// Printer used by print_pdf; the constructor gives it a default. printer_tray_name selects
		/// the paper source by substring match.
		/// </summary>
		public string printer_name { get; set; }
		public string printer_tray_name { get; set; }
		/// <summary>
		/// When true, print_pdf draws a rotated, translucent watermark over each rendered page.
		/// </summary>
		public bool is_trial { get; set; }

		/// <summary>
		/// Steps of the state machine run by timer1_Tick. Init, PrintPdf_WaitDownload, Error,
		/// Terminate and Wait have no case there, so a tick in any of those states does nothing.
		/// </summary>
		enum EnmStatus
		{
			Init
			, Idle
			, StartProcess
			, Login
			, LoginCheck
			, MoveToInputForm1
			, MoveToInputForm2
            , InputForm
            , InputForm2
            , InputDaibiki
            , InputDeliverySeal
            , InputFragileSeal
            , PrintPdf
            , PrintPdf2
            , PrintPdf_WaitDownload
            , PrintPdf_AnalysePdf
            , PrintPdf_Print
            , PrintPdf_PrintWait
			, LoginTestStart
			, LoginTestLogin
			, LoginTestLoginCheck
			, Error
			, Terminate
			, Wait = 99
		}
		/// <summary>
		/// Starts at Init, the enum's zero value, so the timer does nothing until the load handler
		/// sets Idle.
		/// </summary>
		private EnmStatus status;
		/// <summary>
		/// Invoice being worked on. ProcessIdle takes it from the queue, and every later step reads
		/// it until PrintComplete or PrintError receives it.
		/// </summary>
		private Common.InvoiceData cur_invoice_data;

		/// <summary>
		/// Callers enqueue invoices here. ProcessIdle dequeues one only while the machine is Idle,
		/// so invoices are handled one at a time, in order.
		/// </summary>
		public Queue<Common.InvoiceData> invoice_data_ary = new Queue<Common.InvoiceData>();

		/// <summary>
		/// Called from ProcessPrintPdf_PrintWait with the finished invoice; its ret_invoice_no has
		/// been filled from the PDF when a match was found.
		/// </summary>
		public delegate void PrintCompleteDelegate( Common.InvoiceData data );
        public PrintCompleteDelegate PrintComplete;

        /// <summary>
        /// Called by the skip button with the invoice that was abandoned.
        /// </summary>
        public delegate void PrintErrorDelegate( Common.InvoiceData data );
        public PrintErrorDelegate PrintError;

		/// <summary>
		/// Callback shape used by print_pdf: it gets false just before printing starts and true
		/// from EndPrint.
		/// </summary>
		public delegate void PrintPdfCompleteDelegate( bool is_complete );
		public PrintPdfCompleteDelegate PrintPdfComplete;

		/// <summary>
		/// Set by login_test and called with the outcome of the test login.
		/// </summary>
		public delegate void LoginTestCompleteDelegate( bool is_complete );
		public LoginTestCompleteDelegate LoginTestComplete;

		/// <summary>
		/// Temp file that holds the downloaded PDF; the web message handler writes it, and it is
		/// deleted after printing or on skip.
		/// </summary>
		private string _pdf_file_path;

		/// <summary>
		/// Loaded in ProcessPrintPdf_AnalysePdf and kept open through printing, then disposed in
		/// PrintWait or on skip.
		/// </summary>
		private PdfDocument _pdfDoc;

		/// <summary>
		/// Set by the print_pdf callback; ProcessPrintPdf_PrintWait checks it on each tick and
		/// finishes only once it is true.
		/// </summary>
		private bool _print_complete;

		/// <summary>
		/// Stops timer1_Tick from starting a second step while an awaited step is still running.
		/// </summary>
		private bool _timer_processing;
		/// <summary>
		/// Lets the body of InitializeAsync run only once.
		/// </summary>
		private bool _webViewInitialized = false;

		public FrmSagawa3Wb()
        {
            InitializeComponent();

			// Default printer until the caller sets printer_name.
			printer_name = "Microsoft Print to PDF";

			_frm = this;
        }

        private async Task InitializeAsync()
        {
			if( _webViewInitialized )
			{

				return;
			}

			// The flag is set before the first await, so a second call made while the views are
			// still starting returns at once instead of starting them again.
			_webViewInitialized = true;
            await this.webView21.EnsureCoreWebView2Async();
			// The hidden view needs its CoreWebView2 ready before any popup opens, because
			// CoreWebView2_NewWindowRequested hands that object to the page as the new window.
			await this.dummyWebView2.EnsureCoreWebView2Async();
			// Handlers are attached only after both views exist. timer1_Tick returns early until
			// webView21.CoreWebView2 is set, so no step runs before this point.
			this.webView21.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            this.webView21.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
            this.webView21.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
        }

		/// <summary>
		/// Only writes matching download requests to the console; the PDF is captured in
		/// NewWindow_WebResourceRequested.
		/// </summary>
		private void CoreWebView2_WebResourceRequested( object sender, CoreWebView2WebResourceRequestedEventArgs e )
		{
			if( e.Request.Uri.EndsWith( "e-hiden3.sagawa-exp.co.jp/a/nsx/rest/rdev/service/NSIIIM01B34/directdownload" ) )
			{

				Console.WriteLine( e );
			}
		}

		/// <summary>
		/// Opens every popup from the main page inside the hidden dummyWebView2, so that the
		/// popup's requests can be intercepted.
		/// </summary>
		private void CoreWebView2_NewWindowRequested( object sender, CoreWebView2NewWindowRequestedEventArgs e )
		{
			// 使用するCoreWebView2を指定する(必須)
			e.NewWindow = dummyWebView2.CoreWebView2;


            // The "*" filter makes every request from the popup raise WebResourceRequested.
            dummyWebView2.CoreWebView2.AddWebResourceRequestedFilter( "*", CoreWebView2WebResourceContext.All );
            // Removing the handler before adding it keeps a single subscription when several
            // popups are opened in turn.
            dummyWebView2.CoreWebView2.WebResourceRequested -= NewWindow_WebResourceRequested;
            dummyWebView2.CoreWebView2.WebResourceRequested += NewWindow_WebResourceRequested;
        }

        /// <summary>
        /// When the popup requests the PDF download, answers it with an empty 404 so the popup gets
        /// no file, and replays the same POST from the main view by script so the bytes can be
        /// captured.
        /// </summary>
        private void NewWindow_WebResourceRequested( object sender, CoreWebView2WebResourceRequestedEventArgs e )
        {
            if( e.Request.Uri.EndsWith( "e-hiden3.sagawa-exp.co.jp/a/nsx/rest/rdev/service/NSIIIM01B34/directdownload" ) )
            {

                e.Response = webView21.CoreWebView2.Environment.CreateWebResourceResponse( null, 404, "not found", null );


				// 受け取ったPOSTデータを全部文字列で読む
				string postData = "";
				// Reads the whole request body, which holds the form-encoded POST fields the
				// replay needs.
				using( StreamReader sr = new StreamReader( e.Request.Content ) )
				{
					postData = sr.ReadToEnd();
				}

				// POSTデータはフォームエンコードされた文字列なので、NameValueCollectionに展開する（値は ParseQueryString が一度だけデコードする）
				NameValueCollection postCol = HttpUtility.ParseQueryString( postData );

                // The script posts jsondata and wt back to the same URL with "?ext=1" appended,
                // reads the reply as an array buffer, builds base64 from it byte by byte, and
                // sends that string with postMessage, which raises
                // CoreWebView2_WebMessageReceived. On a non-200 status nothing is posted, and the
                // state stays at PrintPdf_WaitDownload. Field values pass through
                // JavaScriptStringEncode so that quotes or backslashes cannot end the JS string
                // literals.
                string js = @"
(function(){
        let xhr = new XMLHttpRequest();

        let arrayBufferToBase64 = function( buffer ) {
            var binary = '';
            var bytes = new Uint8Array( buffer );
            var len = bytes.byteLength;
            for (var i = 0; i < len; i++) {
                binary += String.fromCharCode( bytes[ i ] );
            }
            return window.btoa( binary );
        }

        xhr.responseType = 'arraybuffer';
        xhr.onload = function (e) {
            if (xhr.readyState === 4) {
                if (xhr.status === 200) {

                    console.log(xhr.response);

                    //PDF転送

                    let pdf_data = arrayBufferToBase64(xhr.response);

                    window.chrome.webview.postMessage(pdf_data);

                }
            }
        };

        xhr.open('POST', '" + HttpUtility.JavaScriptStringEncode( e.Request.Uri ) + @"?ext=1', true);

        let formData = new FormData();

        formData.append('jsondata', '" + HttpUtility.JavaScriptStringEncode( postCol["jsondata"] ) + @"');
        formData.append('wt', '" + HttpUtility.JavaScriptStringEncode( postCol["wt"] ) + @"');

        xhr.send(formData);
})();
            ";


				// Runs in the main view, not the popup, so the message reaches the handler
				// attached in InitializeAsync; the call is not awaited.
				this.webView21.CoreWebView2.ExecuteScriptAsync( js );
			}
        }

        /// <summary>
        /// Treats any string message from the main view as a base64 PDF, stores it in a new temp
        /// file, and moves the state machine on to analysis. Convert.FromBase64String throws if the
        /// message is not valid base64.
        /// </summary>
        private void CoreWebView2_WebMessageReceived( object sender, CoreWebView2WebMessageReceivedEventArgs args )
        {
			var pdf_bin = Convert.FromBase64String( args.TryGetWebMessageAsString() );

			// GetTempFileName creates an empty file with a unique name; FileMode.Create below
			// overwrites it.
			this._pdf_file_path = Path.GetTempFileName();


			using( MemoryStream ms = new MemoryStream( pdf_bin ) )
			{
				using( FileStream outStream = new FileStream( this._pdf_file_path, FileMode.Create ) )
				{
					// The whole array is copied into buf and written in one call, so the file
					// holds exactly the decoded bytes.
					byte[] buf = new byte[ ms.Length ];
					ms.Seek( 0, SeekOrigin.Begin );
					ms.Read( buf, 0, buf.Length );

					outStream.Write( buf, 0, buf.Length );
				}
			}

			// Leaves PrintPdf_WaitDownload; the next tick runs ProcessPrintPdf_AnalysePdf.
			status = EnmStatus.PrintPdf_AnalysePdf;
        }

        private async void FrmSagawa3Wb_Load( object sender, EventArgs e )
        {
            await InitializeAsync();
			
			// Only empty strings close the form here; a null name or password passes this check.
			if (user_name == "" || user_pass == "")
			{

				MessageBox.Show( "ログインIDを入力してください。" );

				this.Close();
			}

			status = EnmStatus.Idle;
        }

        /// <summary>
        /// Enqueues two fixed sample invoices to run the whole flow; both use the payment name the
        /// Daibiki step looks for, and the second is marked fragile. The designer makes this button
        /// hidden.
        /// </summary>
        private void btnTest_Click( object sender, EventArgs e )
        {
			invoice_data_ary.Enqueue( new Common.InvoiceData(){
				id = "1"
				,yubin = "1000005"
				,ken_name = "東京都"
				,shikugun = "千代田区"
				,tyomei = "丸の内１ー１ー１"
				,bilname = "サンプルハイツ１０１号"
				,name1 = "山田太郎"
				,name2 = "ヤマダタロウ"
				,tel_no = "09012345678"
				,delivery_date = DateTime.Now.AddDays(3).ToString("yyyy-MM-dd")
				,delivery_time = "1820"
				,payment_method_name = "代金引換"
				,total = "1000"
				,total_intax = "1100"
			});

			invoice_data_ary.Enqueue( new Common.InvoiceData(){
				id = "1"
				,yubin = "1000005"
				,ken_name = "東京都"
				,shikugun = "千代田区"
				,tyomei = "丸の内１ー１ー１"
				,bilname = "サンプルハイツ１０１号"
				,name1 = "山田太郎２"
				,name2 = "ヤマダタロウ２"
				,tel_no = "09012345678"
				,delivery_date = DateTime.Now.AddDays(3).ToString("yyyy-MM-dd")
				,delivery_time = "1214"
				,payment_method_name = "代金引換"
				,total = "2000"
				,total_intax = "2200"
				,is_fragile = "1"
			} );
		}

		/// <summary>
		/// Adds a script tag so that later steps can use $ selectors. A navigation drops the tag,
		/// so it is added again after each page change. The library loads asynchronously, which is
		/// why the steps check readiness and retry instead of assuming $ exists.
		/// </summary>
		private async Task inject_jquery()
        {
            String query = @"(function(){
var j = document.createElement('script');
j.src = '//ajax.googleapis.com/ajax/libs/jquery/2.1.1/jquery.min.js';
document.getElementsByTagName('head')[0].appendChild(j);
                })();";

            await _frm.webView21.CoreWebView2.ExecuteScriptAsync(query);
        }

        /// <summary>
        /// Runs at most one step per tick. The timer is stopped while the awaited step runs and
        /// restarted in finally, so steps never overlap; _timer_processing catches any tick that
        /// still gets in.
        /// </summary>
        private async void timer1_Tick( object sender, EventArgs e )
        {
			// Until InitializeAsync finishes there is no CoreWebView2 to run scripts in, so the
			// tick does nothing and the timer keeps running.
			if( webView21.CoreWebView2 == null )
			{

				return;
			}

			timer1.Stop();

			if( this._timer_processing )
			{

				timer1.Start();

				return;
			}

			this._timer_processing = true;

			try
			{

				// Each Process method chooses the next state itself. PrintPdf_WaitDownload falls
				// to default and waits for CoreWebView2_WebMessageReceived to change status.
				switch( status )
				{
					case EnmStatus.Idle:
					{
						await this.ProcessIdle();

						break;
					}
					case EnmStatus.StartProcess:
					{
						await this.ProcessStartProcess();

						break;
					}
					case EnmStatus.Login:
					{
						await this.ProcessLogin();

						break;
					}
					case EnmStatus.LoginCheck:
					{
						await this.ProcessLoginCheck();

						break;
					}
					case EnmStatus.MoveToInputForm1:
					{
						await this.ProcessMoveToInputForm1();

						break;
					}
					case EnmStatus.MoveToInputForm2:
					{
						await this.ProcessMoveToInputForm2();

						break;
					}
                    case EnmStatus.InputForm:
                    {
						await this.ProcessInputForm();

						break;
                    }
                    case EnmStatus.InputForm2:
                    {
						await this.ProcessInputForm2();

						break;
                    }
                    case EnmStatus.InputDaibiki:
                    {
						await this.ProcessInputDaibiki();

						break;
                    }
                    case EnmStatus.InputDeliverySeal:
                    {
						await this.ProcessInputDeliverySeal();

						break;
                    }
                    case EnmStatus.InputFragileSeal:
                    {
						await this.ProcessInputFragileSeal();

						break;
                    }
					case EnmStatus.PrintPdf:
					{
						await this.ProcessPrintPdf();

						break;
					}
					case EnmStatus.PrintPdf2:
					{
						await this.ProcessPrintPdf2();

						break;
					}
					case EnmStatus.PrintPdf_AnalysePdf:
					{
						this.ProcessPrintPdf_AnalysePdf();

						break;
					}
					case EnmStatus.PrintPdf_Print:
					{
						this.ProcessPrintPdf_Print();

						break;
					}
					case EnmStatus.PrintPdf_PrintWait:
					{
						this.ProcessPrintPdf_PrintWait();

						break;
					}
					case EnmStatus.LoginTestStart:
					{
						await this.ProcessLoginTestStart();

						break;
					}
					case EnmStatus.LoginTestLogin:
					{
						await this.ProcessLoginTestLogin();

						break;
					}
					case EnmStatus.LoginTestLoginCheck:
					{
						await this.ProcessLoginTestLoginCheck();

						break;
					}
					default:
					{
						break;
					}
				}

			}
			finally
			{

				this._timer_processing = false;
				timer1.Start();
			}
        }

        /// <summary>
        /// True once the queue is empty. ProcessIdle dequeues before processing, so this is already
        /// true while the last invoice is still being worked on.
        /// </summary>
        public bool IsEnd()
        {
            return invoice_data_ary.Count() == 0;
        }

        private async Task ProcessIdle()
        {
            // With an empty queue the machine stays Idle and checks again on the next tick.
            if( invoice_data_ary.Count > 0 )
            {
				cur_invoice_data = invoice_data_ary.Dequeue();


				status = EnmStatus.StartProcess;
            }
        }

		private async Task ProcessStartProcess()
		{
			// ログイン状態ならそのまま次へ
			if( _frm.webView21.CoreWebView2.DocumentTitle.Contains( "送り状作成" ) )
			{
				_frm.webView21.CoreWebView2.Navigate( "https://e-hiden3.sagawa-exp.co.jp/a/nsx/web/menu" );

				// The fixed 3 s wait gives the navigation time to finish, so jQuery goes into the
				// new page and not the one being left.
				await Task.Delay( 3000 );

				await inject_jquery();

				status = EnmStatus.MoveToInputForm1;

				return;
			}

			// Otherwise opens the login page; ProcessLogin fills it once its fields exist.
			string url = "https://www.e-service.sagawa-exp.co.jp/portal/do/login/show?fr=bs";

			_frm.webView21.CoreWebView2.Navigate( url );

			status = EnmStatus.Login;
		}

        private async Task ProcessLogin()
        {
            // Waits until both login fields and the button exist, fills them, and calls the page's
            // userLogin2 function. ExecuteScriptAsync returns the script result as JSON, so the
            // boolean comes back as the text "true".
            string js = @"(function(){
var correct = false;
var login = window.document.getElementById('user2');
var password = window.document.getElementById('pass2');
var elm = document.querySelector('.c-button--login');

if( document.readyState == 'complete' && login != null && password != null && elm != null ) {
  correct = true;

  login.value = '" + HttpUtility.JavaScriptStringEncode( _frm.user_name ) + @"';
  password.value = '" + HttpUtility.JavaScriptStringEncode( _frm.user_pass ) + @"';

  userLogin2();
console.log('ProcessLogin');
}

return correct;
                })();";

            string correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( js );

            if( correct != "true" )
            {

                return;
            }

            // Injected here so that ProcessLoginCheck can use jQuery's :contains selector.
            await inject_jquery();

			status = EnmStatus.LoginCheck;
        }

        private async Task ProcessLoginCheck()
        {
			// On each tick this waits 1 s and then looks for the link that marks the logged-in
			// page; until the link appears the step returns and runs again.
			await Task.Delay( 1000 );

            string query = @"(function(){
var correct = false;
var link = $('a:contains(""送り状を発行する"")');

if( document.readyState == 'complete' && link.length > 0 ) {
  correct = true;
}

return correct;
                })();";

            string correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query );

            if( correct != "true" )
            {

                return;
            }

			_frm.webView21.CoreWebView2.Navigate( "https://e-hiden3.sagawa-exp.co.jp/a/nsx/web/menu" );

			await Task.Delay( 3000 );

			await inject_jquery();

			status = EnmStatus.MoveToInputForm1;
        }

        private async Task ProcessMoveToInputForm1()
        {
            // Clicks the link to the label form; MoveToInputForm2 then waits for the popup button
            // this opens.
            string query = @"(function(){
var correct = false;
var button = $('a:contains(""送り状発行（e飛伝Ⅲ）"")');

if( document.readyState == 'complete' && button.length > 0 ) {
  correct = true;

  button.trigger('click');
}

return correct;
                })();";

            string correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query );

            if( correct != "true" )
            {

                return;
            }

			status = EnmStatus.MoveToInputForm2;
        }

        private async Task ProcessMoveToInputForm2()
        {
            // Picks the visible popup button for the delivery service, skips the variant whose
            // text names the portrait layout, and clicks it.
            string query = @"(function(){
var correct = false;
var button = $('button.svcPopupBtn:contains(""飛脚宅配便""):visible').filter(function() {
  return !$(this).text().includes(""縦画面"");
});

if( document.readyState == 'complete' && button.length > 0 ) {
  correct = true;

  button.trigger('click');
}

return correct;
                })();";

            string correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query );

            if( correct != "true" )
            {

                return;
            }

			status = EnmStatus.InputForm;
        }

        /// <summary>
        /// Three phases with retries: wait until the form's Vue component accepts input, set the
        /// prefecture-and-city value, then after 3 s fire input and blur on the visible field so
        /// the page reacts as if it were typed. If any phase fails, status is unchanged and the
        /// next tick starts again from the first phase.
        /// </summary>
        private async Task ProcessInputForm()
        {
			string query = @"(function(){
var correct = false;
var vue = $('.NSIIIM01D01')[0].__vue__;

if( document.readyState == 'complete' &&
    !vue._self.$store.state.isTempStopFunctionKeys ) {
  correct = true;
}

return correct;
                })();";

            string correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query );

            if( correct != "true" )
            {

                return;
            }

			// The value is written straight into the component's data, not into the text box.
			string query2 = @"(function(){
var correct = false;
var vue = $('.NSIIIM01D01')[0].__vue__;

var addr1 = $('#input-otdkSkJsy1:visible');//都道府県市区町村

var input_evt = new Event('input', {
    bubbles: true,
    cancelable: true,
});
var blur_evt = new Event('blur', {
    bubbles: true,
    cancelable: true,
});

if( document.readyState == 'complete' &&
    !vue._self.$store.state.isTempStopFunctionKeys &&
    !vue._self.$store.state.isProgress ) {

   correct = true;
  
   vue._self.otdkSkJsy1 = '" + HttpUtility.JavaScriptStringEncode( cur_invoice_data.ken_name + cur_invoice_data.shikugun ) + @"';
}

return correct;
                })();";

            correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query2 );

            if( correct != "true" )
            {

                return;
            }

			await Task.Delay( 3000 );

			string query3 = @"(function(){
var correct = false;
var vue = $('.NSIIIM01D01')[0].__vue__;

var addr1 = $('#input-otdkSkJsy1:visible');//都道府県市区町村

var input_evt = new Event('input', {
    bubbles: true,
    cancelable: true,
});
var blur_evt = new Event('blur', {
    bubbles: true,
    cancelable: true,
});

if( document.readyState == 'complete' &&
    !vue._self.$store.state.isTempStopFunctionKeys &&
    !vue._self.$store.state.isProgress ) {

   correct = true;
  
   addr1[0].dispatchEvent(input_evt);
   addr1[0].dispatchEvent(blur_evt);
}

return correct;
                })();";

            correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query3 );

            if( correct != "true" )
            {

                return;
            }

			status = EnmStatus.InputForm2;
        }

        private async Task ProcessInputForm2()
        {
			// Waits until ssanTencd is non-empty. No code in this class sets that value, so the
			// page fills it after handling the address from ProcessInputForm.
			string query = @"(function(){
var correct = false;
var vue = $('.NSIIIM01D01')[0].__vue__;

if( document.readyState == 'complete' &&
    !vue._self.$store.state.isTempStopFunctionKeys &&
     vue.ssanTencd != '') {
  correct = true;
}

return correct;
                })();";

            string correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query );

            if( correct != "true" )
            {

                return;
            }


			// Inserts a hyphen after the third digit: "1000005" becomes "100-0005". A postal code
			// shorter than 3 characters throws here.
			string yubin = cur_invoice_data.yubin.Substring( 0, 3 ) + "-" + cur_invoice_data.yubin.Substring( 3 );


			string name2_add = "";
			if( !string.IsNullOrEmpty( cur_invoice_data.original_order_name ) )
			{

				name2_add = "【" + cur_invoice_data.original_order_name + "様ご依頼分】";
			}

			// Builds delivery notes from the invoice flags. is_takuhai_box "1" and "2" exclude
			// each other, so at most four notes can be added, and only the first three are copied
			// into hinNm1 to hinNm3.
			List<string> memo_lines = new List<string>();

			// payment_method_name must not be null, or IndexOf throws; the Daibiki step relies on
			// the same field.
			if( cur_invoice_data.payment_method_name.IndexOf( "後払い" ) >= 0 )
			{
				memo_lines.Add( "【転送禁止、営業所受け渡し禁止】" );
			}
			if( cur_invoice_data.is_need_contact == "1" )
			{

				memo_lines.Add( "【配達前に要連絡】" );
			}
			if( cur_invoice_data.is_takuhai_box == "2" )
			{

				memo_lines.Add( "【不在時は宅配ＢＯＸ】" );
			}
			if( cur_invoice_data.is_eigyousyodome == "1" )
			{

				memo_lines.Add( "【ご注文商品の営業所止め】" );
			}
			if( cur_invoice_data.is_takuhai_box == "1" )
			{

				memo_lines.Add( "【宅配ＢＯＸへのお届け希望】" );
			}

			string hinNm1 = "";
			string hinNm2 = "";
			string hinNm3 = "";

			if( memo_lines.Count >= 1 )
			{

				hinNm1 = memo_lines[ 0 ];
			}
			if( memo_lines.Count >= 2 )
			{

				hinNm2 = memo_lines[ 1 ];
			}
			if( memo_lines.Count >= 3 )
			{

				hinNm3 = memo_lines[ 2 ];
			}

			// Turns null or "0000-00-00" dates and a "0" time into empty strings, so Replace below
			// never sees null and the form receives an empty value.
			if( cur_invoice_data.delivery_date == null )
			{

				cur_invoice_data.delivery_date = "";
			}
			if( cur_invoice_data.delivery_date == "0000-00-00" )
			{

				cur_invoice_data.delivery_date = "";
			}
			if( cur_invoice_data.delivery_time == "0" )
			{

				cur_invoice_data.delivery_time = "";
			}

			// A yyyy-MM-dd value becomes yyyy/MM/dd; an empty date stays empty.
			string delivery_date = cur_invoice_data.delivery_date.Replace( "-", "/" );

			// 0: 指定なし,  1: 8時～12時,  12: 12時～14時,  14: 14時～16時,  16: 16時～18時,  18: 18時～19時（旧タイプ）,  19: 19時～21時,  19: 20時～21時（旧タイプ）
			string timezoneKbn = "00";
			// Maps the stored time range to the form's code; any value not listed, including the
			// empty string, keeps "00". For example, "14:00-16:00" gives "14", and both
			// "19:00-21:00" and "20:00-21:00" give "19".
			if( cur_invoice_data.delivery_time == "08:00-12:00" )
			{

				timezoneKbn = "01";
			}
			else if( cur_invoice_data.delivery_time == "12:00-14:00" )
			{

				timezoneKbn = "12";
			}
			else if( cur_invoice_data.delivery_time == "14:00-16:00" )
			{

				timezoneKbn = "14";
			}
			else if( cur_invoice_data.delivery_time == "16:00-18:00" )
			{

				timezoneKbn = "16";
			}
			else if( cur_invoice_data.delivery_time == "18:00-20:00" )
			{

				timezoneKbn = "18";
			}
			else if( cur_invoice_data.delivery_time == "19:00-21:00" )
			{

				timezoneKbn = "19";
			}
			else if( cur_invoice_data.delivery_time == "20:00-21:00" )
			{

				timezoneKbn = "19";
			}
            
			// Writes all fields into the component's data; StrConv Wide turns half-width
			// characters in the address and names into full-width ones. Only the postal code is in
			// input_ary, so recurse_proc types only that field: focus, set the value from
			// data('tmp'), fire input and blur, then move on, waiting 1 s whenever
			// isTempStopFunctionKeys is set. The script returns true as soon as this sequence
			// starts, not when it ends.
			string query2 = @"(function(){
var correct = false;
var vue = $('.NSIIIM01D01')[0].__vue__;

var yubin = $('#input-otdkSkYbn:visible');//郵便番号
var addr2 = $('#input-otdkSkJsy2:visible');//町村名・番地
var addr3 = $('#input-otdkSkJsy3:visible');//建物名・部屋番号
var name1 = $('#input-otdkSkNm1:visible');//名称１
var name2 = $('#input-otdkSkNm2:visible');//名称２
var telno = $('#input-otdkSkTel:visible');//電話番号
var hinmei = $('#select-nisugata:visible');//品名
var memo1 = $('#input-hinNm-1:visible');//配送指示1
var memo2 = $('#input-hinNm-2:visible');//配送指示2
var memo3 = $('#input-hinNm-3:visible');//配送指示3
var delivery_date = $('#picker-siddHai:visible');//指定日
var delivery_time = $('#select-timezoneSiSelectBox:visible');//時間帯指定

var input_evt = new Event('input', {
    bubbles: true,
    cancelable: true,
});
var blur_evt = new Event('blur', {
    bubbles: true,
    cancelable: true,
});

var input_ary = [
  yubin
//,addr2
//,addr3
//,name1
//,name2
//,telno
//,hinmei
//,memo1
//,memo2
//,memo3
//,delivery_date
//,delivery_time
];

if( document.readyState == 'complete' &&
    !vue._self.$store.state.isTempStopFunctionKeys &&
    input_ary.every(input => input.length > 0)) {

  correct = true;
  
vue._self.otdkSkYbn = '" + HttpUtility.JavaScriptStringEncode( yubin ) + @"';
vue._self.otdkSkJsy1 = '" + HttpUtility.JavaScriptStringEncode( Microsoft.VisualBasic.Strings.StrConv( cur_invoice_data.ken_name + cur_invoice_data.shikugun, Microsoft.VisualBasic.VbStrConv.Wide ) ) + @"';
vue._self.otdkSkJsy2 = '" + HttpUtility.JavaScriptStringEncode( Microsoft.VisualBasic.Strings.StrConv( cur_invoice_data.tyomei, Microsoft.VisualBasic.VbStrConv.Wide ) ) + @"';
vue._self.otdkSkJsy3 = '" + HttpUtility.JavaScriptStringEncode( Microsoft.VisualBasic.Strings.StrConv( cur_invoice_data.bilname, Microsoft.VisualBasic.VbStrConv.Wide ) ) + @"';
vue._self.otdkSkNm1 = '" + HttpUtility.JavaScriptStringEncode( Microsoft.VisualBasic.Strings.StrConv( cur_invoice_data.name1, Microsoft.VisualBasic.VbStrConv.Wide ) ) + @"';
vue._self.otdkSkNm2 = '" + HttpUtility.JavaScriptStringEncode( Microsoft.VisualBasic.Strings.StrConv( cur_invoice_data.name2, Microsoft.VisualBasic.VbStrConv.Wide ) ) + @"';
vue._self.otdkSkTel = '" + HttpUtility.JavaScriptStringEncode( cur_invoice_data.tel_no ) + @"';
vue._self.haiSiYmd = '" + HttpUtility.JavaScriptStringEncode( delivery_date ) + @"';
vue._self.timezoneKbn = '" + HttpUtility.JavaScriptStringEncode( timezoneKbn ) + @"';
vue._self.nisugataHinNmData[0].nisugata = '衣類';
vue._self.nisugataHinNmData[0].hinNm1 = '" + HttpUtility.JavaScriptStringEncode( hinNm1 ) + @"';
vue._self.nisugataHinNmData[0].hinNm2 = '" + HttpUtility.JavaScriptStringEncode( hinNm2 ) + @"';
vue._self.nisugataHinNmData[0].hinNm3 = '" + HttpUtility.JavaScriptStringEncode( hinNm3 ) + @"';

yubin.data('tmp', '" + HttpUtility.JavaScriptStringEncode( yubin ) + @"');
 //addr2.data('tmp', '" + HttpUtility.JavaScriptStringEncode( cur_invoice_data.tyomei ) + @"');
 //addr3.data('tmp', '" + HttpUtility.JavaScriptStringEncode( cur_invoice_data.bilname ) + @"');
 //name1.data('tmp', '" + HttpUtility.JavaScriptStringEncode( cur_invoice_data.name1 ) + @"');
 //name2.data('tmp', '" + HttpUtility.JavaScriptStringEncode( name2_add ) + @"');
 //telno.data('tmp', '" + HttpUtility.JavaScriptStringEncode( cur_invoice_data.tel_no ) + @"');
 //hinmei.data('tmp', '衣類');
 //memo1.data('tmp', '" + HttpUtility.JavaScriptStringEncode( hinNm1 ) + @"');
 //memo2.data('tmp', '" + HttpUtility.JavaScriptStringEncode( hinNm2 ) + @"');
 //memo3.data('tmp', '" + HttpUtility.JavaScriptStringEncode( hinNm3 ) + @"');
 // delivery_date.data('tmp', '" + HttpUtility.JavaScriptStringEncode( delivery_date ) + @"');
 // delivery_time.data('tmp', '" + HttpUtility.JavaScriptStringEncode( timezoneKbn ) + @"');

  var recurse_proc = function(input_idx, step){
     if(input_ary.length <= input_idx){


        return;
     }

     var input = input_ary[input_idx];

     if( vue._self.$store.state.isTempStopFunctionKeys ){

       setTimeout(function(){
         recurse_proc(input_idx, step);
       }, 1000);
     }
     else if(step == 0){

       input[0].focus();
       input.val(input.data('tmp'));

       setTimeout(function(){
         recurse_proc(input_idx, 1);
       }, 0);
     }
     else if(step == 1){

       input[0].dispatchEvent(input_evt);
       input[0].dispatchEvent(blur_evt);

       setTimeout(function(){
         recurse_proc(input_idx, 2);
       }, 0);
     }
     else if(step == 2){

       setTimeout(function(){
         recurse_proc(input_idx + 1, 0);
       }, 0);
     }
  };
  recurse_proc(0, 0);

}

return correct;
                })();";

            correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query2 );

            if( correct != "true" )
            {

                return;
            }

			status = EnmStatus.InputDaibiki;
        }

        private async Task ProcessInputDaibiki()
        {
			// Without the cash-on-delivery payment name this goes straight to the seal step;
			// otherwise it fills the amount, the included tax and two fixed codes.
			if( cur_invoice_data.payment_method_name.IndexOf( "代金引換" ) < 0 )
			{

				status = EnmStatus.InputDeliverySeal;

				return;
			}

			int total_intax = int.Parse( cur_invoice_data.total_intax );
			int total = int.Parse(cur_invoice_data.total);

			// Example: total_intax "1100" and total "1000" give zei 100, and {0:#,0} formats them
			// as "1,100" and "100". int.Parse throws on an empty or non-numeric total.
			int zei = total_intax - total;

			string query2 = @"(function(){
var correct = false;
var vue = $('.NSIIIM01D01')[0].__vue__;

if( document.readyState == 'complete' &&
    !vue._self.$store.state.isTempStopFunctionKeys) {
  correct = true;
  vue.daibiKin = '" + string.Format( "{0:#,0}", total_intax ) + @"';
  vue.naiSyohizeiGaku = '" + string.Format( "{0:#,0}", zei ) + @"';
  vue.kesaiBetuKbn = '1';
  vue.siSeal1 = '006';
}
return correct;
                })();";

			string correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query2 );

            if( correct != "true" )
            {

                return;
            }

			status = EnmStatus.InputDeliverySeal;
        }

        private async Task ProcessInputDeliverySeal()
        {
			// Adds no seal when both the date and the time are empty, and "0000" also counts as no
			// time. Otherwise siSeal2 is "005" when a time is given and "004" for a date alone;
			// for example, a date with an empty time gives "004". InputForm2 has already emptied
			// "0000-00-00" dates and "0" times.
			if( cur_invoice_data.delivery_date == "0000-00-00" || cur_invoice_data.delivery_date == "" )
			{
				if( cur_invoice_data.delivery_time == "0000" || cur_invoice_data.delivery_time == "" )
				{

					status = EnmStatus.InputFragileSeal;

					return;
				}
			}

			string siSeal2 = "005";

			if( cur_invoice_data.delivery_time == "0000" || cur_invoice_data.delivery_time == "" )
			{

				siSeal2 = "004";
			}

			string query2 = @"(function(){
var correct = false;
var vue = $('.NSIIIM01D01')[0].__vue__;

if( document.readyState == 'complete' &&
    !vue._self.$store.state.isTempStopFunctionKeys) {
  correct = true;
  vue.siSeal2 = '" + siSeal2 + @"';
}
return correct;
                })();";

			string correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query2 );

            if( correct != "true" )
            {

                return;
            }

			status = EnmStatus.InputFragileSeal;
        }

        private async Task ProcessInputFragileSeal()
        {
			// Only invoices with is_fragile "1" get siSeal3; all others go straight to PrintPdf.
			if( cur_invoice_data.is_fragile != "1" )
			{

				status = EnmStatus.PrintPdf;

				return;
			}

			int total_intax = int.Parse( cur_invoice_data.total_intax );
			int total = int.Parse(cur_invoice_data.total);

			string query2 = @"(function(){
var correct = false;
var vue = $('.NSIIIM01D01')[0].__vue__;

if( document.readyState == 'complete' &&
    !vue._self.$store.state.isTempStopFunctionKeys) {
  correct = true;
  vue.siSeal3 = '008';
}
return correct;
                })();";

			string correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query2 );

            if( correct != "true" )
            {

                return;
            }

			status = EnmStatus.PrintPdf;
        }

        private async Task ProcessPrintPdf()
        {
			//印刷ほんば
			string query1 = @"(function(){
var correct = false;
var vue = $('.NSIIIM01D01')[0].__vue__;

var button = $('button:contains(""メニュー""):visible');
var footer = button.closest('footer');
var button2 = footer.find('button:contains(""印刷""):visible');

if( document.readyState == 'complete' &&
    !vue._self.$store.state.isTempStopFunctionKeys &&
    button2.length > 0 ) {

  correct = true;

  button2.trigger('click');
}

return correct;
                })();";


			string print_btn_clicked_state = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query1 );

            if( print_btn_clicked_state != "true" )
            {

                return;
            }

			status = EnmStatus.PrintPdf2;
		}

        private async Task ProcessPrintPdf2()
        {
			//印刷2

			string query2 = @"(function(){
var correct = false;
var vue = $('.NSIIIM01D01')[0].__vue__;

var button = $('button:contains(""テストプリント""):visible');
var footer = button.closest('footer');
var button2 = footer.find('button:contains(""印刷""):visible');

if( document.readyState == 'complete' &&
    !vue._self.$store.state.isTempStopFunctionKeys &&
    button2.length > 0 ) {

  correct = true;

  button2.trigger('click');
}

return correct;
                })();";


			string print_btn_clicked_state = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query2 );

            if( print_btn_clicked_state != "true" )
            {

                return;
            }

			status = EnmStatus.PrintPdf_WaitDownload;
        }


        /// <summary>
        /// Reads the label number from the PDF text. Pages are scanned last to first and lines
        /// bottom to top. break leaves only the line loop, so a match on an earlier page overwrites
        /// one from a later page; the result is the bottom-most match on the first page that has
        /// one. If nothing matches, ret_invoice_no keeps its earlier value.
        /// </summary>
        private void ProcessPrintPdf_AnalysePdf()
        {
			this._pdfDoc = PdfDocument.Load( this._pdf_file_path );

			for(int i = this._pdfDoc.PageCount - 1; i >= 0; i-- )
			{

				var text = this._pdfDoc.GetPdfText( i );


				string[] resultArray = text.Split( new[] { "\r\n" }, StringSplitOptions.None );


				for( int j = resultArray.Length - 1; j >= 0; j-- )
				{

					// Matches three groups of four digits joined by hyphens anywhere in the line,
					// since the pattern is not anchored.
					Match m = Regex.Match( resultArray[ j ], @"(\d){4}-(\d){4}-(\d){4}" );

					if( m.Success )
					{

						cur_invoice_data.ret_invoice_no = m.Value;

						break;
					}
				}
			}

			status = EnmStatus.PrintPdf_Print;
        }

        private void ProcessPrintPdf_Print()
        {
			// Starts printing and moves to PrintWait; the callback stores completion in
			// _print_complete, which that step checks.
			this.print_pdf( this._pdfDoc, ( print_complete ) =>
			{
				this._print_complete = print_complete;
            } );

			status = EnmStatus.PrintPdf_PrintWait;
		}

		/// <summary>
		/// Prints every page of pdfDoc on printer_name, rendering each page to a bitmap at the
		/// printer's resolution. The callback gets false before Print starts, which clears any
		/// earlier completion, and true from EndPrint.
		/// </summary>
		public void print_pdf( PdfDocument pdfDoc, PrintPdfCompleteDelegate print_pdf_complete )
		{
			// Page counter captured by the PrintPage handler; it advances one page per call.
			int page = 0;

			PrintDocument pd = new PrintDocument();
			pd.PrinterSettings.PrinterName = this.printer_name;


			// The first paper source whose name contains printer_tray_name is used; with no match
			// the printer's default source stays.
			foreach( PaperSource ps in pd.PrinterSettings.PaperSources )
			{

				if( ps.SourceName.Contains( this.printer_tray_name ) )
				{

					pd.DefaultPageSettings.PaperSource = ps;

					break;
				}
			}

			pd.PrinterSettings.Duplex = Duplex.Simplex;

			pd.DefaultPageSettings.Landscape = true;

			pd.QueryPageSettings += ( sender, pd_e ) =>
			{
            };

			pd.PrintPage += ( sender, pd_e ) =>
			{
				// PDF sizes are in points, 72 per inch: a 595 x 842 pt page at 600 dpi renders at
				// 4958 x 7016 pixels.
				float dpi = pd_e.Graphics.DpiX;
				SizeF page_size = pdfDoc.PageSizes[ page ];
				int width = (int)( page_size.Width * dpi / 72f );
				int height = (int)( page_size.Height * dpi / 72f );

				using( System.Drawing.Image img = pdfDoc.Render( page, width, height, dpi, dpi, true ) )
				{

					if( this.is_trial )
					{

						using( Graphics g = Graphics.FromImage( img ) )
						{

							using( var font = new Font( "MS UI Gothic", 20 ) )
							using( Brush brush = new SolidBrush( Color.FromArgb( 100, Color.Gray ) ) )
							{

								string text = "送り状自動印刷2\n" +
									"トライアル中";

								var format = new StringFormat()
								{
									Alignment = StringAlignment.Center,
									LineAlignment = StringAlignment.Center
								};

								// Scales the unrotated text to fill 90% of the page. With text
								// measuring 300 x 60 on a 4958 x 7016 image, widthScale is 14.87
								// and heightScale is 105.2, so 14.87 is used.
								var size = g.MeasureString( text, font );

								// 90%に収める
								var widthScale = width / size.Width * 0.9f;
								var heightScale = height / size.Height * 0.9f;
								var minScale = Math.Min( widthScale, heightScale );

								// Moves the origin to the page centre and rotates by 45 degrees,
								// so the rectangle centred on the origin puts the text diagonally
								// across the middle.
								g.TranslateTransform( width / 2f, height / 2f );
								g.RotateTransform( 45 );

								g.ScaleTransform( minScale, minScale );
								g.DrawString(
									text,
									font,
									brush,
									new RectangleF( -width / 2f, -height / 2f, width, height ),
									format
								);
							}
						}
					}

					page++;

					// The print Graphics measures in hundredths of an inch, so 4958 px at 600 dpi
					// is drawn 826.3 wide, the page's real width.
					pd_e.Graphics.DrawImage( img, 0, 0, width * 100f / dpi, height * 100f / dpi );
				}

				// For a 2-page PDF, the first call sets page to 1 and asks for more; the second
				// call sets page to 2 and ends the job.
				pd_e.HasMorePages = page < pdfDoc.PageCount;
			};

			pd.EndPrint += ( sender, pd_e ) =>
			{
				print_pdf_complete( true );
			};

			print_pdf_complete( false );

			pd.Print();
		}

		/// <summary>
		/// Finishes an invoice once printing has ended: releases the PDF, deletes the temp file,
		/// returns to Idle, and reports through PrintComplete. Status is already Idle when the
		/// callback runs.
		/// </summary>
		private void ProcessPrintPdf_PrintWait()
		{
			if( !this._print_complete )
			{
				return;
			}

			this._pdfDoc.Dispose();

			File.Delete( this._pdf_file_path );

			Console.WriteLine( cur_invoice_data.ret_invoice_no );

			status = EnmStatus.Idle;

			if( PrintComplete != null )
            {

                PrintComplete( cur_invoice_data );
            }
		}

		private async Task ProcessLoginTestStart()
		{
			// これが成功したらログイン画面に遷移する(あっという間に)
			string query = @"(function(){
var correct = false;
var logout = window.document.querySelector('.svcMenuLogout');

if( document.readyState == 'complete' && logout != null ) {
  correct = true;
  logout.click();

}

return correct;
                })();";

            string correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query );

            if( correct == "true" )
            {

                return;
            }

			string url = "https://www.e-service.sagawa-exp.co.jp/portal/do/login/show?fr=bs";

			_frm.webView21.CoreWebView2.Navigate( url );

			status = EnmStatus.LoginTestLogin;
		}

        private async Task ProcessLoginTestLogin()
        {
            // Same form filling as ProcessLogin, but it leads to the test's own check step.
            string js = @"(function(){
var correct = false;
var login = window.document.getElementById('user2');
var password = window.document.getElementById('pass2');
var elm = document.querySelector('.c-button--login');

if( document.readyState == 'complete' && login != null && password != null && elm != null ) {
  correct = true;

  login.value = '" + HttpUtility.JavaScriptStringEncode( _frm.user_name ) + @"';
  password.value = '" + HttpUtility.JavaScriptStringEncode( _frm.user_pass ) + @"';

  userLogin2();
console.log('ProcessLogin');
}

return correct;
                })();";

            string correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( js );

            if( correct != "true" )
            {

                return;
            }

            await inject_jquery();

			status = EnmStatus.LoginTestLoginCheck;
        }

        /// <summary>
        /// After 1 s, a login-failure message ends the test with false and a return to Idle, and
        /// the logged-in link ends it with true. If neither is present yet, the step runs again on
        /// the next tick.
        /// </summary>
        private async Task ProcessLoginTestLoginCheck()
        {
			await Task.Delay( 1000 );

			string query = @"(function(){
var correct = false;
var error = [...document.querySelectorAll('.c-error')]
  .filter(el => el.textContent.includes(""ログインに失敗しました""));


if( document.readyState == 'complete' && error.length > 0 ) {
  correct = true;
}

return correct;
                })();";

            string error_state = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query );

            if( error_state == "true" )
            {

				status = EnmStatus.Idle;

				if( LoginTestComplete != null )
				{

					LoginTestComplete( false );
				}

                return;
            }

            string query2 = @"(function(){
var correct = false;
var link = $('a:contains(""送り状を発行する"")');

if( document.readyState == 'complete' && link.length > 0 ) {
  correct = true;
}

return correct;
                })();";

            string correct = await _frm.webView21.CoreWebView2.ExecuteScriptAsync( query2 );

            if( correct != "true" )
            {

                return;
            }

			if( LoginTestComplete != null )
			{

				LoginTestComplete( true );
			}

			status = EnmStatus.Idle;
        }

		/// <summary>
		/// Starts a login check by overwriting status, which also interrupts any invoice in
		/// progress. It returns at once; the result arrives later through the callback.
		/// </summary>
		public void login_test( LoginTestCompleteDelegate login_test_complete )
		{

			status = EnmStatus.LoginTestStart;

			this.LoginTestComplete = login_test_complete;
		}

        /// <summary>
        /// Abandons the current invoice: returns the machine to Idle, cleans up the PDF, hides the
        /// form, and reports through PrintError.
        /// </summary>
        private void btnSkip_Click( object sender, EventArgs e )
        {
			status = EnmStatus.Idle;

			// 読み込んだ送り状の PDF は、印刷を待たずに飛ばしても閉じて消す（印刷後に閉じて消したものなら何も変わらない）
			this._pdfDoc?.Dispose();
			// _pdf_file_path stays null until a PDF has been downloaded, so a skip before that
			// point deletes nothing.
			if( this._pdf_file_path != null )
			{
				File.Delete( this._pdf_file_path );
			}

			this.Hide();

			if( PrintError != null )
            {

                PrintError( cur_invoice_data );
            }
		}

        /// <summary>
        /// Restarts the current invoice from the session check; cur_invoice_data is kept, so no new
        /// invoice is dequeued.
        /// </summary>
        private void btnRetry_Click( object sender, EventArgs e )
        {
			status = EnmStatus.StartProcess;
        }
    }
}
