// Stands in for Microsoft's WebView2 core (Microsoft.Web.WebView2.Core) off Windows: drives Debian's Chromium
// (/usr/bin/chromium, or $WEBVIEW2_BROWSER) headless through PuppeteerSharp. One browser per process, one page
// per control, one cookie jar. $WEBVIEW2_HOST_RULES goes to Chromium as --host-resolver-rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using PuppeteerSharp;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private static readonly object _browser_lock = new object();
        private static Task<IBrowser> _browser;
        private static readonly JsonSerializerOptions _json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        // window.chrome.webview.postMessage, and window.open / form target=_blank routed through NewWindowRequested.
        private const string Shim = @"(function () {
  if (window.__wv2_shim) return;
  window.__wv2_shim = true;
  window.chrome = window.chrome || {};
  window.chrome.webview = {
    postMessage: function (x) { window.__wv2_post(JSON.stringify(x === undefined ? null : x)); },
    addEventListener: function () {}, removeEventListener: function () {}
  };
  var open = window.open, submit = HTMLFormElement.prototype.submit;
  function ask(req, fallback) {
    window.__wv2_window(JSON.stringify(req)).then(function (hosted) { if (!hosted) fallback(); });
  }
  window.open = function (url, name) {
    if (/^_(self|parent|top)$/i.test(name || '')) return open.apply(window, arguments);
    var args = arguments;
    ask({ uri: new URL(url || 'about:blank', document.baseURI).href, method: 'GET' }, function () { open.apply(window, args); });
    return { closed: false, close: function () { this.closed = true; }, focus: function () {}, blur: function () {} };
  };
  function post(form, submitter) {
    var attr = function (n) { return (submitter && submitter.getAttribute('form' + n)) || form.getAttribute(n) || ''; };
    if (attr('target').toLowerCase() !== '_blank') return false;
    var method = (attr('method') || 'get').toUpperCase(), uri = new URL(attr('action'), document.baseURI);
    var body = new URLSearchParams(new FormData(form, submitter)).toString();
    if (method !== 'POST') { method = 'GET'; uri.search = body; body = null; }
    ask({ uri: uri.href, method: method, body: body }, function () { submit.call(form); });
    return true;
  }
  HTMLFormElement.prototype.submit = function () { if (!post(this, null)) submit.call(this); };
  window.addEventListener('submit', function (e) { if (!e.defaultPrevented && post(e.target, e.submitter)) e.preventDefault(); });
})();";

        // Re-submits a new window's form in this page: a plain POST, so this page's request filters see it.
        private const string PostForm = @"(function (u, b) {
  var f = document.createElement('form');
  f.method = 'POST'; f.action = u; f.acceptCharset = 'UTF-8';
  new URLSearchParams(b).forEach(function (v, k) {
    var i = document.createElement('input'); i.type = 'hidden'; i.name = k; i.value = v; f.appendChild(i);
  });
  (document.body || document.documentElement).appendChild(f);
  f.submit();
})";

        private readonly IPage _page;
        private readonly SynchronizationContext _ui;
        private readonly object _lock = new object();
        private readonly List<Regex> _filters = new List<Regex>();
        private Task _intercepting;
        private Task<string> _last_script = Task.FromResult("");
        private string _title = "";

        private CoreWebView2(IPage page, SynchronizationContext ui)
        {
            _page = page;
            _ui = ui;
        }

        public CoreWebView2Environment Environment { get; } = new CoreWebView2Environment();

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;
#pragma warning disable CS0067 // downloads are denied in the browser, so this is never raised
        public event EventHandler<CoreWebView2DownloadStartingEventArgs> DownloadStarting;
#pragma warning restore CS0067

        private static Task<IBrowser> Browser()
        {
            lock (_browser_lock)
            {
                if (_browser == null || _browser.IsFaulted || (_browser.IsCompleted && !_browser.Result.IsConnected))
                {
                    _browser = Task.Run(Launch);
                }
                return _browser;
            }
        }

        private static async Task<IBrowser> Launch()
        {
            // Each launch starts from a fresh profile folder that is deleted at process exit, so
            // cookies and storage do not outlast the process, unlike WebView2, which keeps them in
            // its user data folder.
            string dir = Path.Combine(Path.GetTempPath(), "webview2-" + Guid.NewGuid().ToString("N"));
            var args = new List<string> { "--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run",
                "--disable-background-networking", "--disable-component-update", "--disable-sync" };
            string rules = System.Environment.GetEnvironmentVariable("WEBVIEW2_HOST_RULES");
            if (!string.IsNullOrEmpty(rules))
            {
                args.Add("--host-resolver-rules=\"" + rules + "\""); // PuppeteerSharp joins the arguments into one command line
                args.Add("--ignore-certificate-errors");
            }
            var browser = await Puppeteer.LaunchAsync(new LaunchOptions
            {
                ExecutablePath = System.Environment.GetEnvironmentVariable("WEBVIEW2_BROWSER") ?? "/usr/bin/chromium",
                Headless = true,
                UserDataDir = dir,
                Args = args.ToArray(),
                DownloadBehavior = new DownloadBehavior { Policy = DownloadPolicy.Deny },
            }).ConfigureAwait(false);
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                try { browser.Process?.Kill(); browser.Process?.WaitForExit(3000); } catch { }
                try { Directory.Delete(dir, true); } catch { }
            };
            return browser;
        }

        internal static async Task<CoreWebView2> CreateAsync(SynchronizationContext ui)
        {
            var page = await (await Browser().ConfigureAwait(false)).NewPageAsync().ConfigureAwait(false);
            var core = new CoreWebView2(page, ui);
            // Every alert, confirm and prompt is accepted at once, with the prompt's default text,
            // whereas WebView2 shows the page's dialogs to the user.
            page.Dialog += (s, e) => e.Dialog.Accept(e.Dialog.DefaultValue);
            page.Request += (s, e) => { if (core._intercepting != null) Task.Run(() => core.OnRequest(e.Request)); };
            await page.ExposeFunctionAsync<string, bool>("__wv2_post", json =>
            {
                core.OnUi(false, () => core.WebMessageReceived?.Invoke(core, new CoreWebView2WebMessageReceivedEventArgs(page.Url, json)));
                return true;
            }).ConfigureAwait(false);
            // The injected script routes only window.open calls and form submissions that target
            // _blank here, so a link with target _blank is not raised as NewWindowRequested,
            // though WebView2 raises it for such links. The page's window.open also returns at
            // once a plain object with closed, close, focus and blur rather than a real window.
            await page.ExposeFunctionAsync<string, Task<bool>>("__wv2_window", json => Task.Run(() => core.OnNewWindow(json))).ConfigureAwait(false);
            // In the injected script, chrome.webview.addEventListener does nothing, and this class
            // has no PostWebMessageAsJson or PostWebMessageAsString, so the host cannot send
            // messages to the page as it can through WebView2.
            await page.EvaluateExpressionOnNewDocumentAsync(Shim).ConfigureAwait(false);
            await page.EvaluateExpressionAsync(Shim).ConfigureAwait(false);
            return core;
        }

        internal void Close()
        {
            Task.Run(() => _page.CloseAsync());
        }

        private void OnUi(bool wait, Action action)
        {
            if (_ui == null) action();
            else if (wait) _ui.Send(_ => action(), null);
            else _ui.Post(_ => action(), null);
        }

        // The current document's title, as the browser holds it (no round trip to the page, which may be navigating).
        public string DocumentTitle
        {
            // The getter blocks for up to five seconds on a browser round trip and otherwise
            // returns the last title it read, whereas WebView2 returns its current title without
            // waiting.
            get
            {
                try
                {
                    var task = Task.Run(() => _page.Client.SendAsync("Target.getTargetInfo", null, true, null));
                    if (task.Wait(5000) && task.Result is JsonElement r) _title = r.GetProperty("targetInfo").GetProperty("title").GetString();
                }
                catch (Exception) { }
                return _title;
            }
        }

        public void Navigate(string uri)
        {
            Task.Run(() => _page.Client.SendAsync("Page.navigate", new { url = uri }, true, null)).ContinueWith(t => t.Exception);
        }

        // Runs as a classic script, in the order the scripts were sent; the result is the completion value as JSON,
        // "null" for undefined, a thrown script or a page without a document.
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            lock (_lock)
            {
                _last_script = _last_script.ContinueWith(_ => Evaluate(javaScript), TaskScheduler.Default).Unwrap()
                    .ContinueWith(t => t.Result is JsonElement v ? JsonSerializer.Serialize(v, _json) : "null", TaskScheduler.Default);
                return _last_script;
            }
        }

        private async Task<JsonElement?> Evaluate(string expression)
        {
            try
            {
                var r = await _page.Client.SendAsync("Runtime.evaluate", new { expression, returnByValue = true, awaitPromise = false }, true, null).ConfigureAwait(false);
                if (r is JsonElement o && !o.TryGetProperty("exceptionDetails", out _) && o.GetProperty("result").TryGetProperty("value", out var v)) return v;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// ResourceContext is ignored: every request whose URL matches a filter is raised whatever
        /// its kind, whereas WebView2 raises only requests of the given context.
        /// </summary>
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext ResourceContext)
        {
            var pattern = new Regex("^" + Regex.Escape(uri).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
            lock (_lock)
            {
                _filters.Add(pattern);
                if (_intercepting == null) _intercepting = Task.Run(() => _page.SetRequestInterceptionAsync(true));
            }
        }

        private async Task OnRequest(IRequest request)
        {
            CoreWebView2WebResourceResponse response = null;
            try
            {
                bool match;
                lock (_lock) match = _filters.Any(f => f.IsMatch(request.Url));
                if (match)
                {
                    string body = request.PostData ?? (request.HasPostData ? await request.FetchPostDataAsync().ConfigureAwait(false) : null);
                    var e = new CoreWebView2WebResourceRequestedEventArgs(new CoreWebView2WebResourceRequest(request.Url, request.Method.Method, body, request.Headers));
                    OnUi(true, () => WebResourceRequested?.Invoke(this, e));
                    response = e.Response;
                }
            }
            catch (Exception ex) { Console.Error.WriteLine("WebView2: " + ex); }
            try
            {
                if (response == null)
                {
                    await request.ContinueAsync(null, null).ConfigureAwait(false);
                    return;
                }
                var headers = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (var line in (response.Headers ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int i = line.IndexOf(':');
                    if (i > 0) headers[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
                var data = new MemoryStream();
                response.Content?.CopyTo(data);
                // response.ReasonPhrase is dropped here, whereas WebView2 uses it in the response
                // it serves.
                await request.RespondAsync(new ResponseData { Status = (HttpStatusCode)response.StatusCode, Headers = headers, BodyData = data.ToArray() }, null).ConfigureAwait(false);
            }
            catch (Exception) { }
        }

        // A window the page opens: NewWindowRequested on the UI thread, then the chosen view loads it.
        // false lets the page open an ordinary window.
        private async Task<bool> OnNewWindow(string json)
        {
            var req = JsonDocument.Parse(json).RootElement;
            string uri = req.GetProperty("uri").GetString(), method = req.GetProperty("method").GetString();
            var e = new CoreWebView2NewWindowRequestedEventArgs(uri);
            OnUi(true, () => NewWindowRequested?.Invoke(this, e));
            var target = e.NewWindow;
            if (target == null) return e.Handled;
            try { await (target._intercepting ?? Task.CompletedTask).ConfigureAwait(false); } catch (Exception) { }
            if (method == "POST")
            {
                string call = PostForm + "(" + JsonSerializer.Serialize(uri) + "," + JsonSerializer.Serialize(req.GetProperty("body").GetString()) + ")";
                await target.Evaluate(call).ConfigureAwait(false);
            }
            else
            {
                target.Navigate(uri);
            }
            return true;
        }
    }

    public class CoreWebView2Environment
    {
        public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream Content, int StatusCode, string ReasonPhrase, string Headers)
        {
            return new CoreWebView2WebResourceResponse { Content = Content, StatusCode = StatusCode, ReasonPhrase = ReasonPhrase, Headers = Headers };
        }
    }

    /// <summary>
    /// Holds none of WebView2's creation settings, such as UserDataFolder or Language, so a form
    /// cannot set them this way.
    /// </summary>
    public class CoreWebView2CreationProperties { }

    public enum CoreWebView2WebResourceContext { All = 0 }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2InitializationCompletedEventArgs(Exception ex) { InitializationException = ex; }
        public bool IsSuccess => InitializationException == null;
        public Exception InitializationException { get; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebMessageReceivedEventArgs(string source, string json) { Source = source; WebMessageAsJson = json; }
        public string Source { get; }
        public string WebMessageAsJson { get; }

        public string TryGetWebMessageAsString()
        {
            using (var doc = JsonDocument.Parse(WebMessageAsJson))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.String) throw new ArgumentException("The web message is not a string.");
                return doc.RootElement.GetString();
            }
        }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        internal CoreWebView2NewWindowRequestedEventArgs(string uri) { Uri = uri; }
        public string Uri { get; }
        public CoreWebView2 NewWindow { get; set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        internal CoreWebView2WebResourceRequestedEventArgs(CoreWebView2WebResourceRequest request) { Request = request; }
        public CoreWebView2WebResourceRequest Request { get; }
        public CoreWebView2WebResourceResponse Response { get; set; }
    }

    public class CoreWebView2WebResourceRequest
    {
        internal CoreWebView2WebResourceRequest(string uri, string method, string body, IDictionary<string, string> headers)
        {
            Uri = uri;
            Method = method;
            Content = body == null ? null : new MemoryStream(Encoding.UTF8.GetBytes(body));
            Headers = new CoreWebView2HttpRequestHeaders(headers);
        }
        public string Uri { get; }
        public string Method { get; }
        public Stream Content { get; }
        public CoreWebView2HttpRequestHeaders Headers { get; }
    }

    public class CoreWebView2HttpRequestHeaders
    {
        private readonly Dictionary<string, string> _headers;
        internal CoreWebView2HttpRequestHeaders(IDictionary<string, string> headers)
        {
            _headers = new Dictionary<string, string>(headers ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
        }
        public bool Contains(string name) => _headers.ContainsKey(name);
        public string GetHeader(string name) => _headers.TryGetValue(name, out var value) ? value : null;
    }

    public class CoreWebView2WebResourceResponse
    {
        internal CoreWebView2WebResourceResponse() { }
        public Stream Content { get; set; }
        public int StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
        public string Headers { get; set; }
    }

    public class CoreWebView2DownloadStartingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}
