/*
 * Starts one frmProvider for all test classes in the "app" collection, on its own UI thread, after
 * writing the test account and the PDF printer queue into Settings.Default. Tests then talk to the
 * form in two ways. They connect to it as a back office client through Connect, and they read its
 * fields through Ui, which runs code on the form's thread. The static helpers turn the outside
 * results into values tests can check: replies in order, portal JSON fetched over HTTP, and PDFs
 * that CUPS wrote into PrintedDir, read with pdfinfo and pdfimages. Wait is the polling loop that
 * the other waits build on.
 */
using BackOffice;
using Common;
using Newtonsoft.Json.Linq;
using PrintInvoice.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PrintInvoice.Tests
{
    /// <summary>
    /// xUnit gives every class marked [Collection("app")] this one fixture instance and runs those
    /// classes one after another, so they share a single form and its settings.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    /// <summary>
    /// frmProvider をプログラムと同じように UI スレッドで起動し、設定をこのマシン（CUPS の PDF プリンター、
    /// 窓口の代役のアカウント）に向ける。窓口の代役（stubs/portal）は .ci/run が先に起動しておく。
    /// </summary>
    public class AppFixture : IDisposable
    {
        /// <summary>
        /// The name of the CUPS queue; the constructor sets every printer setting to it, and the
        /// setting dialog test looks for it in the printer list.
        /// </summary>
        public const string Printer = "PDF";
        /// <summary>
        /// Printed looks only in this folder for the PDFs the queue writes.
        /// </summary>
        public static readonly string PrintedDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
        /// <summary>
        /// Shared by Invoice and SagawaTests so ids and phone numbers differ from run to run.
        /// </summary>
        public static readonly Random Random = new Random();
        /// <summary>
        /// Assigned on the UI thread inside the thread body; it is only read after the Load signal
        /// that the constructor waits for.
        /// </summary>
        public frmProvider Form;

        public AppFixture()
        {
            // An environment that already sets the variable keeps its own value. Otherwise three
            // web hosts that the forms open are sent to a local HTTPS port.
            if (Environment.GetEnvironmentVariable("WEBVIEW2_HOST_RULES") == null)
            {
                Environment.SetEnvironmentVariable("WEBVIEW2_HOST_RULES",
                    "MAP *.sagawa-exp.co.jp 127.0.0.1:8443, MAP *.kuronekoyamato.co.jp 127.0.0.1:8443, MAP ajax.googleapis.com 127.0.0.1:8443");
            }
            // Written and saved before the form is created, so the form starts with the test
            // account and the PDF queue, and other tests can Reload the saved values.
            Settings s = Settings.Default;
            s.IsUpgraded = true;
            s.IsWizardExecuted = true;
            s.sagawa3_user_id = s.yamato_user_id = "test-user";
            s.sagawa3_user_pass = s.yamato_user_pass = "test-pass";
            s.printer_name_sagawa = s.printer_name_picking_list = s.printer_name_yamato = s.printer_name_yamato_nekopos = Printer;
            s.printer_tray_name_sagawa = s.printer_tray_name_picking_list = "";
            s.Save();

            Velopack.VelopackApp.Build().Run(); // Program.Main と同じく、更新フックを先に走らせる
            // Set from Form.Load, so the constructor blocks until the form has loaded, for at most
            // 60 seconds.
            var ready = new ManualResetEventSlim();
            // The form and its message loop live on this thread. Ui marshals every later call onto
            // it.
            var ui = new Thread(() =>
            {
                // An exception on the UI thread goes to this handler and is written to the
                // console; with the handler set, WinForms does not show its own error dialog.
                Application.ThreadException += (o, e) => Console.WriteLine(e.Exception);
                Form = new frmProvider();
                Form.Load += (o, e) => ready.Set();
                Application.Run(Form);
            });
            // WinForms needs a single-threaded apartment. A background thread does not keep the
            // test process alive after the tests end.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(ready.Wait(TimeSpan.FromSeconds(60)), "frmProvider did not start");
            // Load alone is not enough: the test waits up to 30 seconds for a log line ending in
            // サーバー起動. If none comes, the whole log becomes the failure message.
            Assert.True(Wait(() => Ui(() => Form.log_ary.Any(l => l.EndsWith("サーバー起動"))), 30), string.Join("\n", Ui(() => Form.log_ary.ToArray())));
        }

        /// <summary>
        /// Control.Invoke blocks until the action has run on the UI thread and rethrows its
        /// exception here, so an Assert inside still fails the test.
        /// </summary>
        public void Ui(Action a) => Form.Invoke(a);

        /// <summary>
        /// Invoke returns object, so the result is cast back to T.
        /// </summary>
        public T Ui<T>(Func<T> f) => (T)Form.Invoke(f);

        /// <summary>送り状フォームのスキップボタンを押す</summary>
        public void PressSkip(Form form) => Ui(() => ((Button)form.Controls.Find("btnSkip", true).Single()).PerformClick());

        /// <summary>
        /// The back office port is fixed. If the connect times out, the exception is rethrown with
        /// the form's log as its message.
        /// </summary>
        public BackOfficeClient Connect()
        {
            var client = new BackOfficeClient();
            try
            {
                client.Connect("ws://127.0.0.1:2020", TimeSpan.FromSeconds(30));
            }
            catch (TimeoutException)
            {
                throw new TimeoutException(string.Join("\n", Ui(() => Form.log_ary.ToArray())));
            }
            return client;
        }

        // 命令を送り、invoice ごとの返信（reply）を invoice の順に並べて返す
        public static List<JObject> SendInvoices(BackOfficeClient client, string command, string reply, InvoiceListData list)
        {
            // Waits for one reply per invoice, each within 180 seconds, and takes them in arrival
            // order.
            client.Send(command, list);
            var replies = list.invoice_list_data.Select(_ =>
            {
                Reply r = client.WaitReply(reply, TimeSpan.FromSeconds(180));
                Assert.NotNull(r);
                return JObject.Parse(r.message);
            }).ToList();
            // Puts the replies back in sending order by matching id. For example, if A and B are
            // sent and B answers first, the result is still [A, B]. Single throws when an id has
            // no reply or more than one.
            return list.invoice_list_data.Select(d => replies.Single(r => (string)r["id"] == d.id)).ToList();
        }

        // 送り状の注文。窓口の代役が見分けられるよう、id に実行ごとに違う番号を付ける
        public static InvoiceData Invoice(string id, string payment)
        {
            return new InvoiceData
            {
                id = id + "-" + Random.Next(100000),
                yubin = "1000005",
                ken_name = "東京都",
                shikugun = "千代田区",
                tyomei = "丸の内1-1-1",
                bilname = "サンプルハイツ101号",
                name1 = "山田太郎",
                name2 = "ヤマダタロウ",
                tel_no = "0312345678",
                payment_method_name = payment,
                total = "1000",
                total_intax = "1100",
                delivery_date = "0000-00-00",
                delivery_time = "0",
            };
        }

        // 窓口の代役が発行した 12 桁の番号を、返信の ret_invoice_no と同じ ####-####-#### にする
        public static string Hyphenated(string no) => no.Substring(0, 4) + "-" + no.Substring(4, 4) + "-" + no.Substring(8);

        /// <summary>
        /// Plain HTTP to the local portal on port 8080. The UTF-8 encoding makes DownloadString
        /// decode Japanese text correctly.
        /// </summary>
        public static string PortalGet(string path)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                return web.DownloadString("http://127.0.0.1:8080" + path);
            }
        }

        /// <summary>since より後に印刷された PDF（cups-pdf が書き終えたもの）を count 個になるまで待つ</summary>
        public static string[] WaitPrinted(DateTime since, int count, int seconds = 60)
        {
            string[] files = new string[0];
            // Passes only when there are enough new files and lpstat -o prints nothing, meaning no
            // job is still queued and the last file has been written. On timeout it returns the
            // files from the last poll, and callers assert the count.
            Wait(() => (files = Printed(since)).Length >= count && Run("lpstat", "-o") == "", seconds);
            return files;
        }

        public static int Pages(string pdf)
        {
            string info = Run("pdfinfo", "\"" + pdf + "\"");
            // Takes the number after "Pages:". For example, the line "Pages:          2" gives "
            // 2", which trims to 2.
            return int.Parse(info.Split('\n').First(l => l.StartsWith("Pages:")).Substring(6).Trim());
        }

        /// <summary>pdf の最初の画像の横方向の ppi（pdfimages -list の x-ppi 列）</summary>
        /// <summary>印刷された各ページの画像の幅（インチ）: pdfimages -list の width / x-ppi</summary>
        public static double[] ImageInches(string pdf) =>
            Run("pdfimages", "-list \"" + pdf + "\"").Split('\n').Skip(2).Where(r => r.Trim() != "")
                .Select(r => r.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(c => double.Parse(c[3]) / double.Parse(c[12])).ToArray();

        /// <summary>送り状フォームが処理中（処理済み）の注文、または待ち行列の注文にその id があるか</summary>
        public static bool Took(Form form, IEnumerable<InvoiceData> queue, string id)
        {
            // Reads a private field by reflection. The null-conditional covers a form that has no
            // current order.
            var cur = (InvoiceData)form.GetType().GetField("cur_invoice_data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            return cur?.id == id || queue.Any(d => d.id == id);
        }

        public static string Run(string file, string args)
        {
            // Reading all of stdout before WaitForExit keeps a large output from filling the pipe
            // and stalling the child process. stderr is not redirected.
            var p = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, UseShellExecute = false });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        /// <summary>
        /// Keeps only files written strictly after since, oldest first. A missing folder counts as
        /// no files.
        /// </summary>
        public static string[] Printed(DateTime since) =>
            Directory.Exists(PrintedDir)
                ? Directory.GetFiles(PrintedDir, "*.pdf").Where(f => File.GetLastWriteTime(f) > since).OrderBy(File.GetLastWriteTime).ToArray()
                : new string[0];

        /// <summary>
        /// done is checked before the deadline, so a condition that is already true returns at
        /// once. After that it polls every 200 ms by wall-clock time and returns false once the
        /// deadline has passed.
        /// </summary>
        public static bool Wait(Func<bool> done, int seconds)
        {
            var limit = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > limit) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        public void Dispose()
        {
            // Closing the form ends Application.Run on the UI thread; any error while closing is
            // ignored.
            try { Ui(() => Form.Close()); } catch (Exception) { }
        }
    }
}
