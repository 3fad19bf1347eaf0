/*
 * Prints picking lists one order at a time. Each PDF is built with pdf-lib inside the WebView2
 * control and sent to a Windows printer through PdfiumViewer. Callers add orders to
 * pickinglist_data_ary, and timer1_Tick polls the status field to move each order along: dequeue,
 * run the layout script, receive the PDF back as base64 in a web message, save it to a temporary
 * file, then print. The fields status, cur_pickinglist_data, _pdf_file_path, _print_complete and
 * _pdfDoc are shared by the timer steps, the WebView2 message handler and the print events, so
 * only one order is in flight at a time. PrintComplete or PrintError is raised with that order
 * when it finishes.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Text.Json;
using PdfiumViewer;

namespace PrintPickingList
{
    public partial class FrmPrintPickingList : Form
    {
        /// <summary>
        /// States of the timer-driven pipeline. Idle takes an order, OutputPickingListPdf starts
        /// building the PDF in WebView2 and waits (Wait), the web message moves on to PrintPickingListPdf, and
        /// PrintPickingListPdf_Wait waits for EndPrint before going back to Idle.
        /// </summary>
        private enum EnmStatus
        {
            /// <summary>
            /// Value before Load runs. timer1_Tick has no case for it, so ticks do nothing until
            /// Load sets Idle.
            /// </summary>
            Init = 0,
            Idle = 1,
            OutputPickingListPdf = 2,
            PrintPickingListPdf = 3,
            PrintPickingListPdf_Wait = 4,
            /// <summary>
            /// Has no case in timer1_Tick, so a tick in this state only restarts the timer.
            /// </summary>
            Terminate = 5,

            /// <summary>
            /// Parking state while the page script runs. WebMessageReceived moves it on to
            /// PrintPickingListPdf, not the timer.
            /// </summary>
            Wait = 99,
        }

        /// <summary>
        /// Orders waiting to print. ProcessIdle takes them first-in, first-out, one per Idle tick.
        /// </summary>
        public Queue<PickingListData> pickinglist_data_ary = new Queue<PickingListData>();


        /// <summary>
        /// Raised from ProcessPrintPickingListPdf_Wait on a timer tick after EndPrint, with the
        /// order that was just printed.
        /// </summary>
        public delegate void PrintCompleteDelegate(PickingListData data);
        public PrintCompleteDelegate PrintComplete;

        /// <summary>
        /// Raised from the catch in ProcessPrintPickingListPdf when PrintPdf throws. The order is
        /// then dropped and the pipeline returns to Idle.
        /// </summary>
        public delegate void PrintErrorDelegate(PickingListData data);
        public PrintErrorDelegate PrintError;

        /// <summary>
        /// When true, every printed page gets a rotated gray watermark painted onto its rendered
        /// bitmap.
        /// </summary>
        public bool is_trial { get; set; }  // トライアル判定
        /// <summary>
        /// Copied into PrinterSettings.PrinterName. If the name is unknown, printing cannot start,
        /// and ProcessPrintPickingListPdf reports the order through PrintError.
        /// </summary>
        public string printer_name { get; set; }
        /// <summary>
        /// Matched by substring against each paper source name. The first match wins, and with no
        /// match the printer's default source is kept. A null value makes string.Contains throw,
        /// which also ends in PrintError.
        /// </summary>
        public string printer_tray_name { get; set; }

        /// <summary>
        /// The order currently being built or printed. ProcessIdle sets it, and it is passed to the
        /// completion or error callback.
        /// </summary>
        public PickingListData cur_pickinglist_data = null;

        /// <summary>
        /// Read and written on the UI thread only: by the timer steps and by the WebView2 message
        /// event.
        /// </summary>
        private EnmStatus status = EnmStatus.Init;
        /// <summary>
        /// Temporary PDF written by WebMessageReceived. It is deleted after printing, either by
        /// EndPrint or by the error path.
        /// </summary>
        private string _pdf_file_path = null;
        /// <summary>
        /// Cleared just before pd.Print() and set in EndPrint. ProcessPrintPickingListPdf_Wait
        /// polls it.
        /// </summary>
        private bool _print_complete;
        /// <summary>
        /// Pdfium document kept open across PrintPage calls. It is disposed in EndPrint or in the
        /// error path.
        /// </summary>
        private PdfiumViewer.PdfDocument _pdfDoc = null;

        public FrmPrintPickingList()
        {
            InitializeComponent();
        }

        private void FrmPrintPickingList_Load(object sender, EventArgs e)
        {
            // Subscribed before initialization starts, so the completion event that injects the
            // PDF scripts cannot be missed.
            webView21.CoreWebView2InitializationCompleted += WebView21_CoreWebView2InitializationCompleted;
            // Not awaited, so Load returns at once. timer1_Tick instead waits until CoreWebView2
            // is non-null.
            InitializeAsync();

            status = EnmStatus.Idle;
        }

        private void WebView21_CoreWebView2InitializationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
        {
            // バイナリファイルなのでStreamReaderはNG

            string pdf_lib_js_path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pdf-lib.min.js");
            // The font file is read as raw bytes and base64-encoded so it can travel inside a
            // script string. base64ToBytes in the output script turns it back into bytes for
            // embedFont.
            string fontkit_js_path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fontkit.umd.js");
            string fontPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ipaexg.ttf");

            string pdf_lib_js = File.ReadAllText(pdf_lib_js_path);

            string fontBase64 = Convert.ToBase64String(File.ReadAllBytes(fontPath));
            string fontkit_js = File.ReadAllText(fontkit_js_path);

            // Base64 uses only letters, digits, '+', '/' and '=', so the value can sit in a
            // double-quoted JavaScript string without escaping.
            string embedded_font_js = $"window.embeddedFontBase64 = \"{fontBase64}\";";

            // These calls are not awaited. The output script later expects PDFLib,
            // window.embeddedFontBase64 and window.fontkit to exist in the page.
            webView21.ExecuteScriptAsync(pdf_lib_js);
            webView21.ExecuteScriptAsync(embedded_font_js);
            webView21.ExecuteScriptAsync(fontkit_js);

            // Attached here because CoreWebView2 is non-null only once initialization has
            // completed.
            webView21.CoreWebView2.WebMessageReceived += WebMessageReceived;
        }


        async private void InitializeAsync()
        {
            // WebView2の初期化
            await webView21.EnsureCoreWebView2Async();
        }
        /// <summary>
        /// Receives the postMessage from the output script, saves the PDF, and moves status from
        /// Wait to PrintPickingListPdf. Messages whose type is not "pdf" are ignored.
        /// </summary>
        private void WebMessageReceived(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // A missing type or data property, or bad base64, throws and is shown in a message
                // box. In that case status is left as it was.
                var json = JsonDocument.Parse(e.WebMessageAsJson);
                string type = json.RootElement.GetProperty("type").GetString();

                if (type == "pdf")
                {
                    string base64 = json.RootElement.GetProperty("data").GetString();
                    byte[] bytes = Convert.FromBase64String(base64);

                    // 一時パスを作る
                    string tempDir = Path.GetTempPath();
                    // GetRandomFileName returns a name such as abcd1234.xyz, and ChangeExtension
                    // turns it into abcd1234.pdf.
                    string fileName = System.IO.Path.ChangeExtension(System.IO.Path.GetRandomFileName(), ".pdf");

                    string tempPath = System.IO.Path.Combine(tempDir, fileName);

                    // 保存
                    File.WriteAllBytes(tempPath, bytes);
                    // Set before status changes, because the next tick hands this path to
                    // PrintPdf.
                    _pdf_file_path = tempPath;

                    status = EnmStatus.PrintPickingListPdf;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("エラー: " + ex.Message);
            }
        }


        /// <summary>
        /// Handler for the hidden test button. It only queues sample data; the timer then prints
        /// it.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            print_test();
        }

        /// <summary>
        /// Queues one sample order with two identical detail rows. Both rows share the same
        /// four-entry shelf list, so the shelf column of each row wraps to four lines.
        /// </summary>
        public void print_test()
        {

            List<Shelf> pickinglist_shelf_ary = new List<Shelf>();

            pickinglist_shelf_ary.Add(new Shelf() { shelf_code = "07-01-01" });
            pickinglist_shelf_ary.Add(new Shelf() { shelf_code = "07-01-02" });
            pickinglist_shelf_ary.Add(new Shelf() { shelf_code = "07-01-03" });
            pickinglist_shelf_ary.Add(new Shelf() { shelf_code = "07-01-03-04" });

            var data = new PickingListData
            {
                id = "PL12345",
                code = "R-20250514-0001",
                name1 = "山田",
                name2 = "太郎",
                delivery_name = "山田 太郎",
                delivery_date = "2025-05-14",
                delivery_time = "午前中",
                delivery_method_name = "佐川急便",
                payment_method_name = "代引き",
                memo = "",
                tracking_number = "SAGAWA123456789",
                shipping_order_items = new List<PickingListDetailData>
                {
                    new PickingListDetailData
                    {
                        goods_code = "aaa2224205_04_6",
                        goods_name = "柔らか裏毛パーカー ブラウン2(LADIES/M) ",
                        quantity = 2,
                        shelf_ary = pickinglist_shelf_ary
                    },
                    new PickingListDetailData
                    {
                        goods_code = "aaa2224205_04_6",
                        goods_name = "柔らか裏毛パーカー ブラウン2(LADIES/M) ",
                        quantity = 2,
                        shelf_ary = pickinglist_shelf_ary                    }
                }
            }
            ;
            pickinglist_data_ary.Enqueue(data);
        }

        /// <summary>
        /// Checks only the queue. It is already true while the last dequeued order is still being
        /// built or printed.
        /// </summary>
        public bool IsEnd()
        {
            return pickinglist_data_ary.Count() == 0;
        }

        /// <summary>
        /// Runs on the UI thread at each timer interval and performs at most one pipeline step per
        /// tick.
        /// </summary>
        private async void timer1_Tick(object sender, EventArgs e)
        {
            // Until WebView2 initialization completes, ticks return without stopping the timer, so
            // queued orders wait.
            if (webView21.CoreWebView2 is null)
            {
                return;
            }

            // Stopped while the awaited step runs, so a later tick cannot start a second step for
            // the same state. Init, Wait and Terminate have no case and go straight on to Start.
            timer1.Stop();
            switch (status)
            {
                case EnmStatus.Idle:
                    await ProcessIdle();
                    break;

                case EnmStatus.OutputPickingListPdf:
                    await ProcessOutputPickingListPdf();
                    break;

                case EnmStatus.PrintPickingListPdf:
                    await ProcessPrintPickingListPdf();
                    break;

                case EnmStatus.PrintPickingListPdf_Wait:
                    await ProcessPrintPickingListPdf_Wait();
                    break;
            }
            timer1.Start();
        }

        /// <summary>
        /// Dequeues one order if there is one. With an empty queue the status stays Idle and the
        /// next tick checks again.
        /// </summary>
        private async Task ProcessIdle()
        {
            if (pickinglist_data_ary.Count > 0)
            {
                cur_pickinglist_data = pickinglist_data_ary.Dequeue();

                status = EnmStatus.OutputPickingListPdf;
            }
        }

        private async Task ProcessOutputPickingListPdf()
        {
            // スクリプトは PDF を作り終える前に戻ることがあるので、WebMessageReceived が次へ進めるまで待つ
            status = EnmStatus.Wait;
            // cur_pickinglist_data was set by ProcessIdle on an earlier tick.
            await output_picking_list(cur_pickinglist_data);
        }
        /// <summary>
        /// Starts the print job for the saved PDF. On success it moves to the state that waits for
        /// EndPrint.
        /// </summary>
        private async Task ProcessPrintPickingListPdf()
        {
            try
            {
                await PrintPdf(_pdf_file_path);
            }
            catch (Exception)
            {
                // 印刷を始められない（プリンター名が違うなど）と EndPrint は来ないので、ここで閉じて消し、エラーを返して次へ
                _pdfDoc?.Dispose();
                File.Delete(_pdf_file_path);
                status = EnmStatus.Idle;
                PrintError?.Invoke(cur_pickinglist_data);
                return;
            }

            status = EnmStatus.PrintPickingListPdf_Wait;
        }
        /// <summary>
        /// Polled each tick. Once EndPrint has set _print_complete, the order is reported as done
        /// and Idle can take the next one.
        /// </summary>
        private async Task ProcessPrintPickingListPdf_Wait()
        {
            if( _print_complete)
            {
                status = EnmStatus.Idle;

                if (PrintComplete != null)
                {
                    PrintComplete(cur_pickinglist_data);
                }
            }
        }

        /// <summary>
        /// Returns a JavaScript fragment that lays out one order's pages. It is not standalone: it
        /// uses pdfDoc, font, fontSize, rgb, drawText, drawLine and drawWrappedText, which the
        /// wrapper in output_picking_list defines around the place where it is pasted.
        /// </summary>
        string GetPickinglistPageJs(PickingListData pickingListData)
        {
            var options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };

            // CamelCase only lowers leading capitals, so lowercase snake_case properties such as
            // delivery_date and shelf_ary keep their names and match pickingData.delivery_date and
            // item.shelf_ary in the script. Relaxed escaping leaves Japanese text as it is. The
            // JSON is pasted directly as a JavaScript object literal.
            string json = JsonSerializer.Serialize(pickingListData, options);

            // A4 in points is 595 by 842, and y counts up from the bottom. Drawing starts at 842 -
            // 30 = 812. Each detail row is as tall as its tallest wrapped column and at least 20.
            // For example, four shelf codes at a 13-point line height give a row 52 tall. A new
            // page with a repeated header is added only when another row follows and that row would
            // not end above 40. Page numbers and the output time are drawn after every
            // page exists, so "n / total" knows the total.
            string js_output = $@"
 

(function(){{

const PAGE_WIDTH = 595;
const PAGE_HEIGHT = 842;
const MARGIN_TOP = 30;
const MARGIN_BOTTOM = 40;
const START_Y = PAGE_HEIGHT - MARGIN_TOP;
const MIN_Y = MARGIN_BOTTOM;

  const pickingData = {json};

  let page, y;
  
function draw_header(page, y){{
  // タイトル
  drawWrappedText(page, 'ピッキングリスト', 0, y, {{maxWidth: PAGE_WIDTH, size: 12, bold: true, align:'center' }});
  y -= 30;

  // ヘッダー情報を結合テーブルとして表示
  const tableX = 50;
  const tableWidth = 495;
  const col1X = tableX + 5;
  const col2X = tableX + tableWidth / 2 + 5;
  const rowHeight = 20;
  const headerRows = [
    [`出荷日: ${{pickingData.delivery_date ?? ''}}`, `決済方法: ${{pickingData.payment_method_name ?? ''}}`],
    [`出荷コード: ${{pickingData.code ?? ''}}`, `送り状番号: ${{pickingData.tracking_number ?? ''}}`],
    [`宛先: ${{pickingData.delivery_name ?? ''}}`, `配送キャリア: ${{pickingData.delivery_method_name ?? ''}}`],
  ];

  headerRows.forEach((cols, i) => {{
    const rowTop = y - i * rowHeight;
    const rowBottom = rowTop - rowHeight;
    drawText(page, cols[0] ?? '', col1X, rowTop - 15);
    drawText(page, cols[1] ?? '', col2X, rowTop - 15);

    // 横線
    drawLine(page, tableX, rowTop, tableX + tableWidth, rowTop);
    drawLine(page, tableX, rowBottom, tableX + tableWidth, rowBottom);
    // 縦線
    drawLine(page, tableX, rowTop, tableX, rowBottom);
    drawLine(page, tableX + tableWidth / 2, rowTop, tableX + tableWidth / 2, rowBottom);
    drawLine(page, tableX + tableWidth, rowTop, tableX + tableWidth, rowBottom);
  }});

  y -= rowHeight * headerRows.length + 15;

  y -= 20;

  drawLine(page, 50, y + fontSize, 545, y + fontSize);

  // テーブルヘッダー
  drawText(page, 'No', 55, y, {{ bold: true }});
  drawText(page, '棚番', 90, y, {{ bold: true }});
  drawText(page, '商品コード', 150, y, {{ bold: true }});
  drawText(page, '商品名', 230, y, {{ bold: true }});
  drawText(page, '数量', 480, y, {{ bold: true }});

  y -= 10;
  y -= 20;

drawLine(page, 50,  y + 30 + fontSize, 50,  y + fontSize);         // 左
drawLine(page, 50 + 40, y + 30+ fontSize, 50 + 40,  y + fontSize);   //
drawLine(page, 90 + 60, y + 30+ fontSize, 90 + 60,  y + fontSize);   // 棚番右
drawLine(page, 150 + 80,  y + 30+ fontSize, 150 + 80,  y + fontSize); // 商品コード右
drawLine(page, 230 + 250,  y + 30+ fontSize, 230 + 250,  y + fontSize); // 商品名右
drawLine(page, 545,  y + 30+ fontSize, 545, y + fontSize);       // 数量右

  drawLine(page, 50, y + fontSize, 545, y + fontSize);

  return y;
}}

// 明細行の高さ（マイナス）: 明細行と同じく一番高い列で決まり、最低 20
function row_height(item) {{
  const shelf_code_str = (item.shelf_ary ?? []).map(shelf => shelf.shelf_code).join('\n');
  return Math.min(-20,
    drawWrappedText(null, shelf_code_str, 90, 0, {{maxWidth: 60}}),
    drawWrappedText(null, item.goods_code ?? '', 150, 0, {{maxWidth: 80}}),
    drawWrappedText(null, item.goods_name ?? '', 230, 0, {{maxWidth: 250}}),
    drawWrappedText(null, String(item.quantity), 480, 0, {{maxWidth: 65, align:'center'}}));
}}

function new_page() {{
  let page = pdfDoc.addPage([PAGE_WIDTH, PAGE_HEIGHT]);
  let y = START_Y;
  y = draw_header(page, y);
  return {{page, y}};
}}

  ({{page, y}} = new_page());


  // 明細行
  pickingData.shipping_order_items.forEach((item, index) => {{

    let y_inc = -20;

    drawText(page, String(index + 1), 55, y);
    //drawText(item.shelf_code ?? '', 90, y);
    //drawText(item.goods_code ?? '', 150, y);
    //drawText(item.goods_name ?? '', 270, y);
    //drawText(String(item.quantity), 480, y);

    let shelf_code_str = '';
    
    for(let ii = 0; ii < item.shelf_ary?.length; ii++){{
        if( shelf_code_str != '' ){{
          shelf_code_str += '\n';
        }}
        shelf_code_str += item.shelf_ary[ii].shelf_code;
    }}


    y_inc = Math.min(y_inc, drawWrappedText(page, shelf_code_str ?? '', 90, y, {{maxWidth: 60}}));
    y_inc = Math.min(y_inc, drawWrappedText(page, item.goods_code ?? '', 150, y, {{maxWidth: 80}}));
    y_inc = Math.min(y_inc, drawWrappedText(page, item.goods_name ?? '', 230, y, {{maxWidth: 250}}));
    y_inc = Math.min(y_inc, drawWrappedText(page, String(item.quantity), 480, y, {{maxWidth: 65, align:'center'}}));
    
    //TODO:枠線
const rowTop = y + fontSize;     // 上に補正（文字が上にはみ出るため）
const rowBottom = y + y_inc + fontSize;

drawLine(page, 50, rowTop, 50, rowBottom);         // 左
drawLine(page, 50 + 40, rowTop, 50 + 40,  rowBottom);   //
drawLine(page, 90 + 60, rowTop, 90 + 60, rowBottom);   // 棚番右
drawLine(page, 150 + 80, rowTop, 150 + 80, rowBottom); // 商品コード右
drawLine(page, 270 + 210, rowTop, 270 + 210, rowBottom); // 商品名右
drawLine(page, 545, rowTop, 545, rowBottom);       // 数量右
drawLine(page, 50, rowBottom, 545, rowBottom);     // 下


    y += y_inc;

    if (index < pickingData.shipping_order_items.length - 1 && y + row_height(pickingData.shipping_order_items[index + 1]) < MIN_Y) {{
        ({{page, y}} = new_page());
    }}

  }});

  //drawLine(page, 50, y + 10, 545, y + 10);


const now = new Date();
const dateStr = `出力日時: ${{
  now.getFullYear()
}}/${{
  String(now.getMonth() + 1).padStart(2, '0')
}}/${{
  String(now.getDate()).padStart(2, '0')
}} ${{
  String(now.getHours()).padStart(2, '0')
}}:${{
  String(now.getMinutes()).padStart(2, '0')
}}:${{
  String(now.getSeconds()).padStart(2, '0')
}}`;

  const fontSizeDate = 9;
  const textWidth = font.widthOfTextAtSize(dateStr, fontSizeDate);
  
  // A4横幅595、右端から10ptの余白をとって右寄せ
  const xDate = PAGE_WIDTH - 10 - textWidth;
  const yDate = 822; // 上から20ptほど下、ヘッダの上に出すなら 820〜830

  const pages = pdfDoc.getPages();
  pages.forEach((page, idx) => {{
    const num = `${{idx + 1}} / ${{pages.length}}`;
    const size = 10;
    const width = font.widthOfTextAtSize(num, size);
    page.drawText(num, {{
      x: (PAGE_WIDTH - width) / 2,
      y: 20,
      size,
      font,
      color: rgb(0.4, 0.4, 0.4),
    }});

    
    page.drawText(dateStr, {{
      x: xDate,
      y: yDate,
      size: fontSizeDate,
      font,
      color: rgb(0, 0, 0),
    }});
  }});


}})();
";
            // Every JavaScript brace in the string is doubled because of $@ interpolation, and
            // {json} is the only value inserted.
            return js_output;

        }

        /// <summary>
        /// Builds the whole script around the fragment from GetPickinglistPageJs. It decodes the
        /// embedded font, creates a pdf-lib document, embeds the font through fontkit, runs the
        /// layout, saves, and posts the bytes back with type 'pdf'. It relies on PDFLib,
        /// window.fontkit and window.embeddedFontBase64, which were injected when WebView2
        /// initialized.
        /// </summary>
        public async Task output_picking_list(PickingListData pickingListData)
        {
            // drawWrappedText breaks by character, so text with no spaces, such as Japanese, still
            // wraps. A '\n' forces a new line. A single character wider than maxWidth still gets a
            // line of its own. It returns minus the height used, at 4 points more than the font
            // size per line. With a null page it only measures. fontBold is the same font as the regular one.
            string js_output_pdf = $@"

(async function () {{
  function base64ToBytes(base64) {{
    const binary = atob(base64);
    const len = binary.length;
    const bytes = new Uint8Array(len);
    for (let i = 0; i < len; i++) {{
      bytes[i] = binary.charCodeAt(i);
    }}
    return bytes;
  }}

  function uint8ToBase64(bytes) {{
    let binary = '';
    for (let i = 0; i < bytes.length; i++) {{
      binary += String.fromCharCode(bytes[i]);
    }}
    return btoa(binary);
  }}

  function drawText(page, text, x, y, options = {{}}) {{
    page.drawText(text, {{
      x,
      y,
      size: options.size || fontSize,
      font: options.bold ? fontBold : font,
      color: options.color || rgb(0, 0, 0),
    }});
  }}

  function drawLine(page, x1, y1, x2, y2, width = 1) {{
    page.drawLine({{
      start: {{ x: x1, y: y1 }},
      end: {{ x: x2, y: y2 }},
      thickness: width,
      color: rgb(0.5, 0.5, 0.5),
    }});
  }}

function drawWrappedText(page, text, x, y, options = {{}}) {{
  const maxWidth = options.maxWidth || 200;
  const fontSize = options.size || 9;
  const selectedFont = options.bold ? fontBold : font;
  const lineHeight = fontSize + 4;
  const color = options.color || rgb(0, 0, 0);
  const align = options.align || 'left';

  const paragraphs = text.split('\n');
  let lines = [];

  for (const paragraph of paragraphs) {{
    const chars = paragraph.split('');
    let line = '';
    for (let i = 0; i < chars.length; i++) {{
      const testLine = line + chars[i];
      const testWidth = selectedFont.widthOfTextAtSize(testLine, fontSize);
      if (testWidth > maxWidth && line !== '') {{
        lines.push(line);
        line = chars[i];
      }} else {{
        line = testLine;
      }}
    }}
    if (line) lines.push(line);
  }}

  lines.forEach((lineText, idx) => {{
    if (!page) return; // page がなければ高さを測るだけ
    const textWidth = selectedFont.widthOfTextAtSize(lineText, fontSize);
    let drawX = x;

    if (align === 'center') {{
      drawX = x + (maxWidth - textWidth) / 2;
    }} else if (align === 'right') {{
      drawX = x + maxWidth - textWidth;
    }}

    page.drawText(lineText, {{
      x: drawX,
      y: y - idx * lineHeight,
      size: fontSize,
      font: selectedFont,
      color,
    }});
  }});

  return -lines.length * lineHeight;
}}

  const fontBytes = base64ToBytes(window.embeddedFontBase64);

const {{ PDFDocument, rgb, StandardFonts }} = PDFLib;

  const pdfDoc = await PDFDocument.create();
  pdfDoc.registerFontkit(window.fontkit);

  const font = await pdfDoc.embedFont(fontBytes.buffer);

  const fontSize = 9;
  const fontBold = font;


{GetPickinglistPageJs(pickingListData)}

  const pdfBytes = await pdfDoc.save();
  const base64String = uint8ToBase64(new Uint8Array(pdfBytes));

  chrome.webview.postMessage({{ type: 'pdf', data: base64String }});
}})();


";
            // This step ends with the postMessage handled by WebMessageReceived. The PDF bytes are
            // turned into one character per byte before btoa, because btoa accepts only byte
            // strings.
            await webView21.ExecuteScriptAsync(js_output_pdf);

        }

        /// <summary>
        /// Loads the saved PDF and sets the printer, tray, single-sided output and portrait
        /// orientation. It then prints each page as a bitmap rendered by Pdfium.
        /// </summary>
        private async Task PrintPdf(string pdf_file_path)
        {
            // _pdfDoc stays open after this method returns because the PrintPage handler reads it.
            // EndPrint disposes it.
            _pdfDoc = PdfiumViewer.PdfDocument.Load(_pdf_file_path);
            // Captured by the PrintPage handler. It holds the index of the next page to print.
            int page = 0;

            // プリントドキュメントを準備し、PDFを送信します
            System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();
            pd.PrinterSettings.PrinterName = printer_name;

            foreach (System.Drawing.Printing.PaperSource paperSource in pd.PrinterSettings.PaperSources)
            {
                // トレイ名で部分一致等の条件を指定
                if (paperSource.SourceName.Contains(printer_tray_name))  // 例：ここを指定
                {
                    pd.DefaultPageSettings.PaperSource = paperSource;
                    break;
                }
            }

            pd.PrinterSettings.Duplex = System.Drawing.Printing.Duplex.Simplex; // 片面に設定
            pd.DefaultPageSettings.Landscape = false;

            // プリント時にページの設定を取得する必要があり
            // ないと正常にできません。
            pd.QueryPageSettings += (object sender, System.Drawing.Printing.QueryPageSettingsEventArgs pd_e) =>
            {
                return;
            };

            pd.PrintPage += (object sender, System.Drawing.Printing.PrintPageEventArgs pd_e) =>
            {
                // PDFを画像に変換してから印刷します（日本語は文字化け
                // DPIを合わせると紙サイズに合わせてくれます。
                float dpi = pd_e.Graphics.DpiX;

                // PDFページサイズからpxの取得
                var size = _pdfDoc.PageSizes[page];
                // PDF sizes are in points (1/72 inch). For an A4 page of 595 by 842 points at 600
                // dpi, 595 × 600 / 72 gives 4958 and 842 × 600 / 72 gives 7016 pixels after
                // truncation.
                int width = (int)(size.Width * dpi / 72);
                int height = (int)(size.Height * dpi / 72);

                // The bitmap is rendered at the same DPI and drawn at its size in page units
                // (1/100 inch), so the page prints at its real size.
                using (var image = _pdfDoc.Render(page, width, height, dpi, dpi, true))
                {
                    // Graphicsオブジェクトを取得
                    if (is_trial)
                    {
                        // The watermark is painted onto the bitmap itself before it is drawn to
                        // the printer, so it appears on every page when is_trial is set.
                        using (Graphics graphics = Graphics.FromImage(image))
                        {
                            using (System.Drawing.Font font = new System.Drawing.Font("MS UI Gothic", 20))
                            {
                                using (System.Drawing.Brush brush = new SolidBrush(Color.FromArgb(100, Color.Gray)))
                                {
                                    string watermark = $"送り状自動印刷2\nトライアル中";

                                    // 中央に配置
                                    StringFormat format = new StringFormat();
                                    format.Alignment = StringAlignment.Center;
                                    format.LineAlignment = StringAlignment.Center;
                                    var textSize = graphics.MeasureString(watermark, font);
                                    // 90%以内に収まるようスケール（余白10%）
                                    float scaleX = width / textSize.Width * 0.9f;
                                    float scaleY = height / textSize.Height * 0.9f;
                                    float scale = Math.Min(scaleX, scaleY);

                                    // 左上->中央に配置
                                    graphics.TranslateTransform(width / 2f, height / 2f);
                                    // 45度の回転を行いたい
                                    graphics.RotateTransform(45);
                                    // スケール変更
                                    graphics.ScaleTransform(scale, scale);

                                    // After the translate, rotate and scale, the origin is the
                                    // bitmap center. A rectangle from -width/2 to width/2 with
                                    // centered format therefore places the text in the middle.
                                    graphics.DrawString(watermark, font, brush, new RectangleF(-width / 2f, -height / 2f, width, height), format);
                                }
                            }
                        }
                    }


                    // Incremented before drawing. From here on it counts the pages already done
                    // and is used only for HasMorePages.
                    ++page;

                    // At 600 dpi, the 4958-pixel width is drawn 4958 × 100 / 600 ≈ 826 hundredths
                    // of an inch wide, about the 8.27-inch width of A4.
                    pd_e.Graphics.DrawImage(image, 0, 0, width * 100f / dpi, height * 100f / dpi);
                }

                // For a two-page PDF, after the first page 1 < 2 requests another call; after the
                // second, 2 < 2 ends the job.
                pd_e.HasMorePages = page < _pdfDoc.PageCount;
            };

            pd.EndPrint += (object sender, System.Drawing.Printing.PrintEventArgs pd_e) =>
            {
                // ProcessPrintPickingListPdf_Wait reads this flag on a later tick to finish the
                // order.
                _print_complete = true;

                _pdfDoc.Dispose();

                File.Delete(_pdf_file_path);
            };

            // Reset before Print so that a flag left true by the previous order does not end this
            // wait early.
            _print_complete = false;
            pd.Print();
        }
    }
}
