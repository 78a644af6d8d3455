// Stand-in for the WebView2 WinForms control (see CoreWebView2.cs): a Control that shows the text
// of its page. When WEBVIEW2_USER_SCRIPT names a JavaScript file, it is run once in the first view
// that becomes visible, after its page has loaded, as a script of that page.
using System.ComponentModel;
using System.Drawing;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        private static bool userScriptRun;
        private string text = string.Empty;
        private Uri? source;
        private bool loaded;

        internal SynchronizationContext? UiContext { get; } = SynchronizationContext.Current;

        public CoreWebView2? CoreWebView2 { get; private set; }
        public bool AllowExternalDrop { get; set; }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs>? CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;

        public WebView2()
        {
            BackColor = Color.White;
            Font = new Font(FontFamily.GenericSansSerif, 14F);
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public Uri? Source
        {
            get => source;
            set
            {
                source = value;
                if (value != null)
                {
                    // Setting Source before EnsureCoreWebView2Async only stores it, unlike
                    // WebView2, whose Source setter starts initialization itself. The stored URL
                    // is loaded once the core is created.
                    CoreWebView2?.Navigate(value.AbsoluteUri);
                }
            }
        }

        public void BeginInit() { }

        public void EndInit() { }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment? environment = null)
        {
            if (CoreWebView2 == null)
            {
                // Creation is synchronous and the returned task is already complete, so
                // CoreWebView2InitializationCompleted is raised before the caller's await resumes.
                // In WebView2 that happens only after the browser process has started.
                CoreWebView2 = new CoreWebView2(this, environment ?? CoreWebView2Environment.CreateAsync().Result);
                CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs());
                Source = source;
            }
            return Task.CompletedTask;
        }

        internal void ShowText(string page)
        {
            text = page;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var bounds = ClientRectangle;
            bounds.Inflate(-16, -16);
            e.Graphics.DrawString(text, Font, Brushes.Black, bounds);
        }

        internal void OnNavigationCompleted(CoreWebView2NavigationCompletedEventArgs e)
        {
            source = new Uri(CoreWebView2!.Source);
            loaded = true;
            NavigationCompleted?.Invoke(this, e);
            RunUserScript();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            RunUserScript();
        }

        private void RunUserScript()
        {
            string? file = Environment.GetEnvironmentVariable("WEBVIEW2_USER_SCRIPT");
            if (userScriptRun || !loaded || !Visible || string.IsNullOrEmpty(file) || UiContext == null)
            {
                return;
            }
            userScriptRun = true;
            UiContext.Post(_ => CoreWebView2!.Evaluate(File.ReadAllText(file)), null);
        }
    }
}
