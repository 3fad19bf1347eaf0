// Stands in for Microsoft's WebView2 WinForms control (Microsoft.Web.WebView2.WinForms.WebView2) off Windows:
// the control is a plain surface and hands the browsing to Debian's Chromium, driven headless (see CoreWebView2.cs).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        private Task<CoreWebView2> _init;

        public WebView2()
        {
            BackColor = Color.White;
        }

        public bool AllowExternalDrop { get; set; } = true;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CoreWebView2CreationProperties CreationProperties { get; set; }

        public Color DefaultBackgroundColor
        {
            get { return BackColor; }
            set { if (value.A == 255) BackColor = value; }
        }

        public double ZoomFactor { get; set; } = 1;

        [Browsable(false)]
        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;

        public void BeginInit() { }

        public void EndInit() { }

        // Opens this control's page in the shared browser; the event is raised on the caller's (UI) thread
        // before the returned task completes, as WebView2 does.
        public async Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (_init == null)
            {
                var ui = SynchronizationContext.Current;
                _init = Task.Run(() => Core.CoreWebView2.CreateAsync(ui));
            }
            CoreWebView2 core;
            try
            {
                core = await _init;
            }
            catch (Exception ex)
            {
                CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(ex));
                throw;
            }
            if (CoreWebView2 == null)
            {
                CoreWebView2 = core;
                CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(null));
            }
        }

        public Task<string> ExecuteScriptAsync(string script)
        {
            if (CoreWebView2 == null) throw new InvalidOperationException("CoreWebView2 is not initialized yet.");
            return CoreWebView2.ExecuteScriptAsync(script);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _init?.ContinueWith(t => t.Result.Close(), TaskContinuationOptions.OnlyOnRanToCompletion);
            base.Dispose(disposing);
        }
    }
}
