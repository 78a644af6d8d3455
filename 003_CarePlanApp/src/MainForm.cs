/*
 * Hosts two WebView2 browsers: a GUI view that is revealed once ready, and an API view that stays
 * hidden. Every page they load is served from inside the application rather than the network. Each
 * view starts at BASE_URL. Once its CoreWebView2 is ready, the view hooks resource requests,
 * downloads and navigation, and exposes its own NativeAPI and Helper to script. Each request under
 * BASE_URL goes to Dispatch, which calls BaseController.InvokeRequest, turns the result into a
 * response stream, and falls back to embedded resources under CarePlanApp.webapp. The loading
 * label gives way to the GUI view only after both views have completed a navigation.
 */
namespace CarePlanApp
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Reflection;
    using System.Text;
    using System.Web;
    using System.Windows.Forms;
    using web;
    using Castle.DynamicProxy;
    using CarePlanApp.util;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.WinForms;
    using NLog;

    /// <summary>
    /// Exposed to page script under the name "helper" through AddHostObjectToScript.
    /// ClassInterfaceType.None with ComVisible(true) lets the host-object bridge reach this class.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Helper
    {
        /// <summary>
        /// Script text run in the view when a download starts, not when it ends. An empty value
        /// means nothing runs.
        /// </summary>
        public string onDownloadComplete { get; set; } = string.Empty;
    }

    public partial class MainForm : Form
    {
        private readonly ILogger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set in the constructor before InitWebView, so other code can reach the running form even
        /// while the views are still initializing.
        /// </summary>
        public static MainForm? Current { get; private set; }

        private WebView2? _webView;
        private WebView2? _apiWebView;
        /// <summary>
        /// These two flags latch to true on each view's first completed navigation.
        /// WebView_NavigationCompleted reveals the GUI only when both are set.
        /// </summary>
        private bool _webView_Navigated = false;
        private bool _apiWebView_Navigated = false;
        /// <summary>
        /// These placeholders are replaced in InitWebView by instances bound to their views, so the
        /// NativeAPI and Helper fields are never null.
        /// </summary>
        private NativeAPI _nativeAPI = new NativeAPI();
        private NativeAPI _apiNativeAPI = new NativeAPI();
        private Helper _helper = new Helper();
        private Helper _apiHelper = new Helper();
        /// <summary>
        /// Computed once from CarePlanServer.SERVER_URL, keeping only scheme, host and port plus a
        /// trailing slash. Request filtering and the initial Source both depend on it.
        /// </summary>
        private static readonly string BASE_URL = new Func<string>(() =>
        {
            Uri uri = new Uri(CarePlanServer.SERVER_URL, UriKind.Absolute);
            // The absolute path's length is cut from the end of the full URI. For example, a path
            // "/a/b" of length 4 is removed, leaving only the scheme and authority, to which "/"
            // is added.
            return uri.AbsoluteUri.Substring(0, uri.AbsoluteUri.Length - uri.AbsolutePath.Length) + "/";
        })();

        /// <summary>
        /// Before InitWebView sets _apiWebView, this returns a new, unattached control rather than
        /// null.
        /// </summary>
        internal WebView2 ApiWebView => _apiWebView ?? new WebView2();
        internal NativeAPI NativeAPI => _nativeAPI;
        internal NativeAPI ApiNativeAPI => _apiNativeAPI;

        /// <summary>
        /// Event senders arrive either as the WebView2 control or as its CoreWebView2. This method
        /// maps both forms back to the control, and any other sender type throws.
        /// </summary>
        private WebView2? GetWebView2(object sender)
        {
            if (sender is WebView2 webView)
            {
                return webView;
            }
            else if (sender is CoreWebView2 coreWebView2)
            {
                // Only the GUI view's core is compared, so any CoreWebView2 other than the GUI's
                // is taken to belong to the API view.
                if (_webView!.CoreWebView2 == sender)
                {
                    return _webView;
                }
                return _apiWebView;
            }

            throw new Exception("not supported." + sender?.GetType());
        }

        /// <summary>
        /// Every view other than _apiWebView maps to the first view's instance.
        /// </summary>
        public NativeAPI GetNativeAPI(WebView2 webView)
        {
            // The field initializers guarantee a non-null result even if called before
            // InitWebView.
            if (_apiWebView != webView)
            {
                return _nativeAPI;
            }
            return _apiNativeAPI;
        }

        /// <summary>
        /// Same mapping as GetNativeAPI: only _apiWebView gets _apiHelper.
        /// </summary>
        private Helper GetHelper(WebView2 webView)
        {
            if (_apiWebView != webView)
            {
                return _helper;
            }
            return _apiHelper;
        }

        /// <summary>
        /// DesignMode is checked so the forms designer builds only the label layout without
        /// creating browsers or touching Current.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            if (!DesignMode)
            {
                Text = Program.ApplicationName;
                Current = this;
                InitWebView();
                // 画面表示位置調整
                Bounds = Rectangle.Intersect(Bounds, Screen.GetWorkingArea(Bounds));
            }
        }

        /// <summary>
        /// Both views and their NativeAPI instances must exist before init runs, because the
        /// initialization-completed handler looks up each view's NativeAPI through GetNativeAPI.
        /// </summary>
        private void InitWebView()
        {
            try
            {
                // WebView2をインスタンス化します
                _webView = new WebView2()
                {
                    Name = "GUI",
                };
                _apiWebView = new WebView2()
                {
                    Name = "API",
                };
                _nativeAPI = new NativeAPI(_webView);
                _apiNativeAPI = new NativeAPI(_apiWebView);

                // init is async void, so these calls return at their first await. Both views then
                // initialize concurrently while the constructor continues.
                init(_webView);
                init(_apiWebView);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                MessageBox.Show(ex.Message, Program.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Runs once per view when its CoreWebView2 is ready. It applies browser settings, attaches
        /// the request, download and navigation handlers, and publishes the view's script objects.
        /// </summary>
        private void WebView_CoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // While this local stays false, accelerator keys, context menus, dev tools and
            // autofill are all turned off.
            bool DEBUG = false;
            try
            {
                WebView2 webView = (WebView2)sender!;

                if (webView.CoreWebView2 == null)
                {
                    throw new Exception("failed to init CoreWebView2.");
                }

                webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = DEBUG;
                webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = DEBUG;
                webView.CoreWebView2.Settings.AreDevToolsEnabled = DEBUG;
                // Host objects must be allowed, or the "nativeAPI" and "helper" objects registered
                // below cannot be reached from script.
                webView.CoreWebView2.Settings.AreHostObjectsAllowed = true;
                webView.CoreWebView2.Settings.IsGeneralAutofillEnabled = DEBUG;
                webView.CoreWebView2.Settings.IsPasswordAutosaveEnabled = false;
                webView.CoreWebView2.Settings.IsPinchZoomEnabled = false;
                webView.CoreWebView2.Settings.IsScriptEnabled = true;
                webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                webView.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
                webView.CoreWebView2.Settings.IsZoomControlEnabled = false;

                // リソース読み込み時に処理をフックする
                webView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
                // The "*" filter over every resource context sends each request of this view
                // through CoreWebView2_WebResourceRequested.
                webView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;

                // ダウンロード開始時に処理をフックする
                webView.CoreWebView2.DownloadStarting += CoreWebView2_DownloadStarting;

                // ナビゲーション完了時に処理をフックする
                webView.NavigationCompleted += WebView_NavigationCompleted;

                // 「.CoreWebView2.AddHostObjectToScript」は、javascriptから.NETのクラス呼び出しを許可するメソッド。
                webView.CoreWebView2.AddHostObjectToScript("nativeAPI", new ProxyGenerator().CreateClassProxyWithTarget(GetNativeAPI(webView), new NativeAPI.Interceptor()));
                // The view's own NativeAPI is wrapped in a Castle DynamicProxy class proxy with
                // NativeAPI.Interceptor before being published as "nativeAPI". The Helper is
                // published unwrapped, so script writes to it land directly in the field read by
                // the download handler.
                webView.CoreWebView2.AddHostObjectToScript("helper", GetHelper(webView));
            }
            catch (Exception ex)
            {
                log.Error(ex);
                MessageBox.Show(ex.Message, Program.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Resolves the view from the sender and runs that view's Helper script. It does not cancel
        /// or alter the download itself.
        /// </summary>
        private void CoreWebView2_DownloadStarting(object? sender, CoreWebView2DownloadStartingEventArgs e)
        {
            try
            {
                WebView2 webView = GetWebView2(sender!)!;
                Helper helper = GetHelper(webView);
                // ExecuteScriptAsync is not awaited, so the download proceeds without waiting for
                // the script.
                if (!string.IsNullOrEmpty(helper.onDownloadComplete))
                {
                    webView.CoreWebView2.ExecuteScriptAsync(helper.onDownloadComplete);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                MessageBox.Show(ex.Message, Program.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Records which view finished navigating, then reveals or refocuses the GUI view.
        /// </summary>
        private void WebView_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                WebView2? webView = GetWebView2(sender!);
                if (webView == _webView)
                {
                    _webView_Navigated = true;
                }
                else
                {
                    _apiWebView_Navigated = true;
                }

                // Until both views have navigated at least once, no visible change happens, so the
                // loading label stays up.
                if (_webView_Navigated && _apiWebView_Navigated)
                {
                    // The first time both flags are set, the GUI view is still hidden from init.
                    // It is shown, the wait cursor is cleared and the label is hidden. The API
                    // view is never made visible here.
                    if (!_webView!.Visible)
                    {
                        Application.UseWaitCursor = false;
                        _webView.Visible = true;
                        lblMessage.Visible = false;
                        _webView.Focus();
                    }
                    else
                    {
                        // On later navigations, only completions in the GUI view take focus back
                        // to it.
                        if (webView == _webView)
                        {
                            _webView.Focus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                MessageBox.Show(ex.Message, Program.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Environment.Exit(-1);
            }
        }

        // リソースが要求された際にC#側で応答を横取りすることができるイベント。
        private void CoreWebView2_WebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            // Every request of both views passes through here because of the "*" filter. A
            // response set on ctx replaces the network.
            WebView2? webView = GetWebView2(sender!);
            if (webView == null) return;
            WebRequestContext ctx = new WebRequestContext(webView, e);

            try
            {
                string url = e.Request.Uri;
                // ベースURL以下ではないURL、つまり、ナビゲーションで設定した以外のURLを禁止する。
                // XMLHttpRequest等で外部のWEBAPIアクセスさせない。
                if (!url.StartsWith(BASE_URL))
                {
                    // Any URL outside BASE_URL is answered 403, so pages cannot reach other hosts
                    // through this view.
                    ctx.SetResponse(HttpStatusCode.Forbidden);
                    return;
                }

                Uri u = new Uri(url);

                // XMLHttpRequestによる要求は、jsファイル以外には応答しない。
                if (!url.EndsWith(".js", StringComparison.CurrentCultureIgnoreCase) && e.ResourceContext == CoreWebView2WebResourceContext.XmlHttpRequest)
                {
                    // Non-script XmlHttpRequest calls under BASE_URL return without a response
                    // being set on ctx.
                    return;
                }

                // Only the absolute path is dispatched, so the query string plays no part in
                // routing.
                Dispatch(webView, u.AbsolutePath);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                ctx.SetResponse(HttpStatusCode.InternalServerError);
            }
            finally
            {
                // Runs on every path, including the early returns after 403 and after skipping
                // non-script XmlHttpRequest calls.
                ctx.Cleanup(log, null);
            }
        }

        /// <param name="path">webapp配下のリソースパス。WebControllerが存在する場合はコントローラーのパスが対象となる。</param>
        private void Dispatch(WebView2 webView, string path)
        {
            // The context comes from WebRequestContext.Current rather than a parameter, and may be
            // null; the calls before SetResponse are written for that case.
            WebRequestContext request = WebRequestContext.Current;
            try
            {
                // 日本語処理
                path = HttpUtility.UrlDecode(path);
                // パス解析
                string extension = Path.GetExtension(Path.GetFileName(path));

                // A null result skips all result handling and goes straight to embedded-resource
                // lookup by the request path.
                WebResult? result = BaseController.InvokeRequest(path, request?.Request);
                Stream? stream = null;

                if (result != null)
                {
                    object? res = result.Result;
                    // Content headers are emitted first, then message headers, one "Key: value"
                    // line per value. The content stream is handed over as the response body with
                    // the message's own status code.
                    if (res is HttpResponseMessage httpResponseMessage /* api, return Content */)
                    {
                        StringBuilder header = new StringBuilder();
                        foreach (KeyValuePair<string, IEnumerable<string>> h in httpResponseMessage.Content.Headers)
                        {
                            foreach (string s in h.Value)
                            {
                                header.Append(h.Key).Append(": ").AppendLine(s);
                            }
                        }
                        foreach (KeyValuePair<string, IEnumerable<string>> h in httpResponseMessage.Headers)
                        {
                            foreach (string s in h.Value)
                            {
                                header.Append(h.Key).Append(": ").AppendLine(s);
                            }
                        }
                        request!.SetResponse(httpResponseMessage.Content.ReadAsStream(), httpResponseMessage.StatusCode, header.ToString());
                        return;
                    }
                    else if (res is ResponseEntity entity /* api, return Content */)
                    {
                        // The entity's headers are flattened the same way, and its body decides
                        // the payload. A Stream passes through unchanged; any other body becomes
                        // UTF-8 text without a byte-order mark, and a null body becomes an empty
                        // one.
                        res = entity.Body;

                        int sc = entity.StatusCodeValue;
                        StringBuilder header = new StringBuilder();
                        foreach (KeyValuePair<string, IEnumerable<string>> h in entity.Headers ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>())
                        {
                            foreach (string s in h.Value)
                            {
                                header.Append(h.Key).Append(": ").AppendLine(s);
                            }
                        }

                        if (res is Stream stream2)
                        {
                            stream = stream2;
                            request!.SetResponse(stream, sc, header.ToString());
                            return;
                        }

                        request!.SetResponse(new MemoryStream(new UTF8Encoding(false).GetBytes(res?.ToString() ?? string.Empty)), sc, header.ToString());
                        return;
                    }
                    else if (res is ModelAndView mav /* controller with model */)
                    {
                        string viewName = mav.ViewName;
                        // A default view takes its name from the controller's ViewAttribute and
                        // clears NativeAPI.ViewName. An explicit name is recorded there instead.
                        if (mav.IsDefaultView)
                        {
                            // コントローラーに指定されたビュー名を使用する
                            viewName = result.Controller?.GetType().GetCustomAttribute<ViewAttribute>()?.ViewName ?? string.Empty;
                            GetNativeAPI(webView).ViewName = null;
                        }
                        else
                        {
                            GetNativeAPI(webView).ViewName = viewName;
                        }
                        if (mav.Exception != null)
                        {
                            GetNativeAPI(webView).Exception = mav.Exception;
                        }
                        // "forward:" redispatches the text after the first colon, so
                        // "forward:/list" dispatches "/list" for the same view.
                        if (viewName.StartsWith("forward:")) /*  */
                        {
                            Dispatch(webView, viewName.Substring(viewName.IndexOf(':') + 1));
                            return;
                        }
                        else if (!string.IsNullOrEmpty(viewName))
                        {
                            // The view type is found by name under CarePlanApp.webapp. Each model
                            // entry must match a public property of that type by name, or an
                            // exception ends in a 500 response.
                            Type? viewType = Type.GetType("CarePlanApp.webapp." + viewName);
                            if (viewType != null)
                            {
                                res = Activator.CreateInstance(viewType);
                                foreach (KeyValuePair<string, object> kv in mav.Model)
                                {
                                    PropertyInfo? property = viewType.GetProperty(kv.Key);
                                    if (property == null)
                                    {
                                        throw new Exception("property not found. view=" + viewType.FullName + " property=" + kv.Key);
                                    }
                                    property.SetValue(res, kv.Value);
                                }
                            }
                            else
                            {
                                // An unknown view name becomes a 404 through the HttpStatusCode
                                // branch below. An empty view name leaves res as the ModelAndView,
                                // so the request path is served as a resource.
                                res = HttpStatusCode.NotFound;
                            }
                        }
                    }
                    // A string result is taken as a new resource path. Its extension then sets the
                    // content type, unless it forwards again.
                    if (res is string html)
                    {
                        // "forward:" - 内部フォワード処理
                        path = html;
                        extension = Path.GetExtension(Path.GetFileName(path));
                        if (path.StartsWith("forward:"))
                        {
                            Dispatch(webView, path.Substring(path.IndexOf(':') + 1));
                            return;
                        }
                    }
                    else if (res is HttpStatusCode statusCode)
                    {
                        // A bare status code is sent with no body.
                        request!.SetResponse(statusCode);
                        return;
                    }
                    else if (res != null && res.GetType().GetCustomAttribute<System.CodeDom.Compiler.GeneratedCodeAttribute>() != null)
                    {
                        // T4処理
                        stream = ProcessT4(res);
                        // Objects marked with GeneratedCodeAttribute are rendered through
                        // TransformText and served as HTML. If the method is missing, stream stays
                        // null and lookup falls back to path.
                        if (stream != null)
                        {
                            extension = ".html";
                        }
                    }
                    // If nothing produced a path or a stream, an empty HTML page is answered
                    // instead of a 404.
                    if (path == null && stream == null)
                    {
                        stream = new MemoryStream();
                        extension = ".html";
                    }
                }

                if (stream == null && path != null)
                {
                    // Manifest resource names use dots, so "/css/main.css" becomes
                    // "CarePlanApp.webapp.css.main.css" before lookup.
                    path = path.Replace('/', '.');
                    if (!path.StartsWith('.'))
                    {
                        path = "." + path;
                    }
                    path = "CarePlanApp.webapp" + path;
                    // リソースからパスを探す
                    stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path);
                    // マッチしない場合は、拡張子.htmlを付けて探す
                    if (stream == null && extension.Length == 0)
                    {
                        // Only extensionless paths get this retry. For example, "/top" tries
                        // "CarePlanApp.webapp.top", then "CarePlanApp.webapp.top.html", and is
                        // served as HTML if the second lookup matches.
                        stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path + ".html");
                        if (stream != null)
                        {
                            extension = ".html";
                        }
                    }
                }
                if (stream == null)
                {
                    request!.SetResponse(HttpStatusCode.NotFound);
                    return;
                }

                // The content type comes from the extension of the final path, or ".html" when a
                // rendered page or an extensionless match was used.
                request!.SetResponse(stream, HttpStatusCode.OK, "Content-Type: " + GetContentType(extension));
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // Failures inside Dispatch are answered 500 rather than ending the process, unlike
                // the browser event handlers.
                request?.SetResponse(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Finds a public TransformText method by reflection and encodes its string result as
        /// UTF-8. A null string yields an empty body, and a missing method yields null.
        /// </summary>
        private Stream? ProcessT4(object page)
        {
            // Locking on the form lets only one template render at a time.
            lock (this)
            {
                MethodInfo? transformText = page.GetType().GetMethod("TransformText");
                if (transformText != null)
                {
                    return new MemoryStream(Encoding.UTF8.GetBytes((string?)transformText.Invoke(page, null) ?? string.Empty));
                }
                return null;
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive, so ".HTML" or ".jpeg" fall through to
        /// application/octet-stream.
        /// </summary>
        private static string GetContentType(string extension)
        {
            switch (extension)
            {
                case ".html":
                    return "text/html";

                case ".css":
                    return "text/css";

                case ".csv":
                    return "text/csv";

                case ".xml":
                    return "text/xml";

                case ".txt":
                    return "text/plain";

                case ".js":
                    return "text/javascript";

                case ".jpg":
                    return "image/jpeg";

                case ".png":
                    return "image/png";

                case ".gif":
                    return "image/gif";

                case ".bmp":
                    return "image/bmp";

                case ".tiff":
                    return "image/tiff";

                case ".pdf":
                    return "application/pdf";

                case ".json":
                    return "application/json";

                case ".zip":
                    return "application/zip";

                default:
                    return "application/octet-stream";
            }
        }


        /// <summary>
        /// Configures one view, adds it hidden to the form, and starts its CoreWebView2. Any
        /// failure logs, shows a message box and exits the process with -1.
        /// </summary>
        private async void init(WebView2 target)
        {
            try
            {
                target.BeginInit();
                target.AllowExternalDrop = true;
                target.Dock = DockStyle.Fill;
                // Setting Source before the core exists makes the view navigate to BASE_URL once
                // initialization finishes.
                target.Source = new Uri(BASE_URL, UriKind.Absolute);
                target.Visible = false;
                // The handler is attached before EnsureCoreWebView2Async so the completion event
                // is not missed.
                target.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
                Controls.Add(target);

                // WebView2が使用するユーザーデータフォルダを、%temp%に変更します。

                CoreWebView2EnvironmentOptions envOption = new CoreWebView2EnvironmentOptions("--disable-features=msSmartScreenProtection");

                // Each view creates its own environment, but both point at the same CPLINK folder
                // under the user's temp path. The options string is passed as additional browser
                // arguments.
                await target.EnsureCoreWebView2Async(
                    await CoreWebView2Environment.CreateAsync(userDataFolder: Path.Combine(Path.GetTempPath(), "CPLINK"), options: envOption));
                target.EndInit();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                MessageBox.Show(ex.Message, Program.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                System.Environment.Exit(-1);
            }
        }
    }
}
