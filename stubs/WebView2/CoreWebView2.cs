// Stand-in for the WebView2 browser control, which needs the Edge runtime that Linux does not
// have. A page is loaded by raising WebResourceRequested and taking the handler's response; its
// text is shown in the control and its <script> elements run in Jint. Only the members that
// CarePlanApp calls are here.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Jint;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext
    {
        All, Document, Stylesheet, Image, Media, Font, Script, XmlHttpRequest, Fetch, TextTrack,
        EventSource, Websocket, Manifest, SignedExchange, Ping, CspViolationReport, Other,
    }

    public class CoreWebView2EnvironmentOptions
    {
        public string AdditionalBrowserArguments { get; set; }

        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = "")
        {
            AdditionalBrowserArguments = additionalBrowserArguments;
        }
    }

    public class CoreWebView2Environment
    {
        public string? UserDataFolder { get; private set; }
        public CoreWebView2EnvironmentOptions? Options { get; private set; }

        public static Task<CoreWebView2Environment> CreateAsync(string? browserExecutableFolder = null, string? userDataFolder = null, CoreWebView2EnvironmentOptions? options = null)
        {
            return Task.FromResult(new CoreWebView2Environment { UserDataFolder = userDataFolder, Options = options });
        }

        public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream? content, int statusCode, string? reasonPhrase, string headers)
        {
            return new CoreWebView2WebResourceResponse(content, statusCode, reasonPhrase ?? statusCode.ToString(), headers);
        }
    }

    public class CoreWebView2WebResourceResponse
    {
        public Stream? Content { get; set; }
        public int StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
        public string Headers { get; }

        internal CoreWebView2WebResourceResponse(Stream? content, int statusCode, string reasonPhrase, string headers)
        {
            Content = content;
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            Headers = headers;
        }
    }

    public class CoreWebView2HttpRequestHeaders : List<KeyValuePair<string, string>>
    {
    }

    public class CoreWebView2WebResourceRequest
    {
        public string Uri { get; set; } = string.Empty;
        public string Method { get; set; } = "GET";
        public Stream? Content { get; set; }
        public CoreWebView2HttpRequestHeaders Headers { get; } = new();
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequest Request { get; }
        public CoreWebView2WebResourceContext ResourceContext { get; }
        public CoreWebView2WebResourceResponse? Response { get; set; }

        internal CoreWebView2WebResourceRequestedEventArgs(CoreWebView2WebResourceRequest request, CoreWebView2WebResourceContext resourceContext)
        {
            Request = request;
            ResourceContext = resourceContext;
        }
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public int HttpStatusCode { get; internal set; }
    }

    public class CoreWebView2DownloadStartingEventArgs : EventArgs
    {
    }

    public class CoreWebView2Settings
    {
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool AreHostObjectsAllowed { get; set; } = true;
        public bool IsGeneralAutofillEnabled { get; set; } = true;
        public bool IsPasswordAutosaveEnabled { get; set; }
        public bool IsPinchZoomEnabled { get; set; } = true;
        public bool IsScriptEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
        public bool IsSwipeNavigationEnabled { get; set; } = true;
        public bool IsZoomControlEnabled { get; set; } = true;
    }

    public class CoreWebView2
    {
        private readonly WinForms.WebView2 owner;
        private readonly Dictionary<string, object> hostObjects = new();
        private readonly List<(string Uri, CoreWebView2WebResourceContext Context)> filters = new();
        private Engine? engine;

        public CoreWebView2Settings Settings { get; } = new();
        public CoreWebView2Environment Environment { get; }
        public string Source { get; private set; } = "about:blank";

        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs>? WebResourceRequested;
        public event EventHandler<CoreWebView2DownloadStartingEventArgs>? DownloadStarting;

        internal CoreWebView2(WinForms.WebView2 owner, CoreWebView2Environment environment)
        {
            this.owner = owner;
            Environment = environment;
        }

        /// <summary>
        /// This stub only records the filter. Once any filter exists, every request raises
        /// WebResourceRequested whatever its URI and context, whereas WebView2 raises it only for
        /// requests that match a filter's URI pattern and context.
        /// </summary>
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext)
        {
            filters.Add((uri, resourceContext));
        }

        public void AddHostObjectToScript(string name, object rawObject)
        {
            hostObjects[name] = rawObject;
        }

        /// <summary>Runs the script in the current page; the JSON text of its value, "null" for undefined or an error.</summary>
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            var context = owner.UiContext;
            if (context == null)
            {
                return Task.FromResult(Evaluate(javaScript));
            }
            var result = new TaskCompletionSource<string>();
            context.Post(_ => result.SetResult(Evaluate(javaScript)), null);
            return result.Task;
        }

        internal string Evaluate(string javaScript)
        {
            try
            {
                var value = Engine.Evaluate(javaScript);
                if (value.IsUndefined())
                {
                    return "null";
                }
                return new Jint.Native.Json.JsonSerializer(Engine).Serialize(value).ToString();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("script error: " + e.Message);
                return "null";
            }
        }

        private Engine Engine => engine ??= CreateEngine();

        private Engine CreateEngine()
        {
            var jint = new Engine(options => options.CatchClrExceptions());
            jint.Execute("var window = this; var chrome = { webview: { hostObjects: { sync: {} } } };"
                + "var console = { log: function() { __log(Array.prototype.join.call(arguments, ' ')); } };"
                + "console.error = console.warn = console.info = console.debug = console.log;"
                + "var document = { body: { innerText: '' } };");
            jint.SetValue("__log", new Action<string>(text => Console.WriteLine(text)));
            // Host objects are copied in once, when the engine is first built. The raw object sits
            // under both hostObjects and hostObjects.sync, so every call returns its value
            // directly. In WebView2, hostObjects gives async proxies whose calls return promises,
            // and AreHostObjectsAllowed is honoured; this stub ignores that setting.
            foreach (var hostObject in hostObjects)
            {
                jint.SetValue("__host", hostObject.Value);
                jint.Execute($"chrome.webview.hostObjects.sync['{hostObject.Key}'] = chrome.webview.hostObjects['{hostObject.Key}'] = __host;");
            }
            // Only href is provided. Setting it runs Navigate at once, inside the running script,
            // and the next page's scripts run in this same engine. A browser navigates after the
            // script ends and gives the new page fresh globals.
            jint.SetValue("location", new Location(this));
            // fetch(url, {method, body}): the request goes through WebResourceRequested like the
            // page's own; the promise gives {status, ok, text()}.
            jint.SetValue("__fetch", new Func<string, string, string?, object[]>((url, method, body) =>
            {
                var response = Request(new Uri(new Uri(Source), url).AbsoluteUri, CoreWebView2WebResourceContext.Fetch, method, body);
                return new object[] { response?.StatusCode ?? 0, ReadText(response) };
            }));
            // This fetch is synchronous and never reaches the network. When no handler sets a
            // response, the status is 0 and the promise still resolves, where a browser's fetch
            // would reject. A string body is sent as form-urlencoded, where a browser defaults to
            // text/plain.
            jint.Execute("function fetch(url, options) { options = options || {}; var r = __fetch(String(url), options.method || 'GET', options.body == null ? null : String(options.body));"
                + " return Promise.resolve({ status: r[0], ok: r[0] >= 200 && r[0] < 300, text: function () { return Promise.resolve(r[1]); } }); }");
            return jint;
        }

        /// <summary>location.href of the page: setting it loads that URL.</summary>
        public class Location
        {
            private readonly CoreWebView2 view;
            internal Location(CoreWebView2 view) { this.view = view; }
#pragma warning disable IDE1006
            public string href { get => view.Source; set => view.Navigate(new Uri(new Uri(view.Source), value).AbsoluteUri); }
#pragma warning restore IDE1006
        }

        private CoreWebView2WebResourceResponse? Request(string uri, CoreWebView2WebResourceContext resourceContext, string method = "GET", string? body = null)
        {
            var request = new CoreWebView2WebResourceRequest { Uri = uri, Method = method };
            if (body != null)
            {
                request.Content = new MemoryStream(Encoding.UTF8.GetBytes(body));
                request.Headers.Add(new KeyValuePair<string, string>("Content-Type", "application/x-www-form-urlencoded"));
            }
            var args = new CoreWebView2WebResourceRequestedEventArgs(request, resourceContext);
            if (filters.Count > 0)
            {
                WebResourceRequested?.Invoke(this, args);
            }
            return args.Response;
        }

        private static string ReadText(CoreWebView2WebResourceResponse? response)
        {
            if (response?.Content == null)
            {
                return string.Empty;
            }
            using var reader = new StreamReader(response.Content, Encoding.UTF8);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Loads the URL: its text is shown in the control, its scripts run, then
        /// NavigationCompleted is raised.
        /// </summary>
        public void Navigate(string uri)
        {
            Source = uri;
            var response = Request(uri, CoreWebView2WebResourceContext.Document);
            string html = ReadText(response);
            int status = response?.StatusCode ?? 0;
            // Any status other than 200, including 0 when no handler answered, replaces the body
            // with a heading, whereas WebView2 shows the body the handler returned. Navigate also
            // reaches NavigationCompleted before it returns, while WebView2 completes later.
            if (status != 200)
            {
                html = $"<h1>{status} {response?.ReasonPhrase}</h1>";
            }
            string text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase), @"<[^>]+>", "")).Trim();
            text = Regex.Replace(text, @"[ \t]*(\r?\n[ \t]*)+", "\r\n");
            owner.ShowText(text);
            Engine.Execute("document.body.innerText = " + System.Text.Json.JsonSerializer.Serialize(text));
            if (Settings.IsScriptEnabled)
            {
                foreach (Match script in Regex.Matches(html, @"<script(?<attrs>[^>]*)>(?<body>.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                {
                    var src = Regex.Match(script.Groups["attrs"].Value, @"src\s*=\s*[""']([^""']+)[""']");
                    string code = src.Success ? ReadText(Request(new Uri(new Uri(uri), src.Groups[1].Value).AbsoluteUri, CoreWebView2WebResourceContext.Script)) : script.Groups["body"].Value;
                    Evaluate(code);
                }
            }
            owner.OnNavigationCompleted(new CoreWebView2NavigationCompletedEventArgs { HttpStatusCode = status });
        }
    }
}
