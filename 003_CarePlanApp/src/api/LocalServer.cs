/*
 * Runs a small HTTPS endpoint inside the Windows Forms app. Connections arrive over TLS with
 * certificates checked on both sides, and requests are parsed by hand as HTTP/1.x. A POST to /api
 * with a JSON body is handed to RequestDispatcher, and its Response goes back as JSON. Startup
 * waits for the first Application.Idle; after that a 100 ms UI timer polls the listener and
 * accepts one pending connection per tick while fewer than max_process_count requests are in
 * flight. Ticks run on the UI thread, and ProcessRequest runs synchronously up to its first await,
 * so the handshake and parsing happen on that thread and only dispatch yields.
 */
using CarePlanApp.web;
using CarePlanApp.util;
using CarePlanAppAPI.client;
using CarePlanAppCommon;
using NLog;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CarePlanApp.api {

    /// <summary>
    /// <see cref="RemoteMethodAttribute"/> 用の指定属性クラス 
    /// </summary>
    public class RemoteMethodAttribute : Attribute {

    }

    public sealed class LocalServer : IDisposable {

        /// <summary>
        /// Accepts exactly three whitespace-separated tokens, e.g. "POST /api HTTP/1.1" gives
        /// method, path and version in groups 1 to 3; extra or missing tokens fail the match.
        /// </summary>
        static readonly Regex REQUEST_LINE_REGEX = new(@"^(\S+)\s(\S+)\s(\S+)$");

        Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Number of requests currently between accept and response; only Timer_Tick increments and
        /// decrements it.
        /// </summary>
        int processCount = 0;
        /// <summary>
        /// Upper bound on concurrent requests, read once at construction; int.Parse throws if the
        /// setting is not an integer, so construction fails.
        /// </summary>
        int maxProcessCount = int.Parse(AppConfig.Get("max_process_count"));

        RequestDispatcher requestDispatcher = new RequestDispatcher();

        /// <summary>
        /// Full certificate with private key, presented in every TLS handshake.
        /// </summary>
        X509Certificate2 serverCert;
        /// <summary>
        /// Only the encoded bytes of the expected client certificate are kept; a client is accepted
        /// when its certificate matches these bytes exactly.
        /// </summary>
        byte[] clientCert;

        TcpListener? listener;

        System.Windows.Forms.Timer? timer;

        public LocalServer() {

            // local server certificate (private key)
            using (Stream certStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CarePlanApp.api.LocalServer.p12")) {
                byte[] certData = new byte[certStream.Length];
                certStream.Read(certData);
                this.serverCert = new X509Certificate2(certData, "<certificate-password>");
            }

            // local client certificate (public key to verify the client)
            using (Stream certStream = Assembly.GetAssembly(typeof(CarePlanAppAPI.client.LocalClient)).GetManifestResourceStream("CarePlanAppAPI.client.LocalClient.p12")) {
                byte[] certData = new byte[certStream.Length];
                certStream.Read(certData);
                this.clientCert = new X509Certificate2(certData, "CLIENT_CERT_PASSWORD").RawData;
            }

            // Start is deferred until the message loop first goes idle; the handler removes
            // itself, so it runs once.
            Application.Idle += Application_Idle;
        }

        public void Dispose() {
            // The timer is disposed first, so no later tick can restart the listener after Stop
            // clears it.
            timer?.Dispose();

            Stop();
        }

        void Application_Idle(object? sender, EventArgs e) {
            try {
                // API用コンフィグファイルが存在しない場合はローカルサーバの機能を使用しないものとして処理を終了する。
                if (!File.Exists(Config.ConfigPath)) {
                    log.Info("サーバ機能用設定ファイルが存在しないため起動を行いませんでした。");
                    return;
                }

                Start();
            } catch (Exception ex) {
                log.Error(ex);
                MessageBox.Show(MainForm.Current, "ローカルAPIサーバの起動に失敗しました。アプリケーションを再起動してください。", Program.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // No timer is created after a failed start, so the server stays down until the
                // application restarts.
                return;
            } finally {
                // Removed in finally, so a missing config file, a failed start and a successful
                // start all end this one-shot handler.
                Application.Idle -= Application_Idle;
            }

            // Only reached after Start succeeded; the 100 ms tick is the polling interval for
            // pending connections.
            this.timer = new System.Windows.Forms.Timer();
            this.timer.Tick += Timer_Tick;
            this.timer.Interval = 100;
            this.timer.Enabled = true;
        }

        async void Timer_Tick(object? sender, EventArgs e) {
            try {
                // Restarts the listener if Stop has cleared it while the timer is still running.
                if (this.listener == null) {
                    // ローカルサーバ起動
                    this.Start();
                }
                if (this.processCount < this.maxProcessCount) {
                    // Pending() is checked first so that AcceptTcpClient in ProcessRequest does
                    // not block the UI thread waiting for a connection.
                    if (this.listener?.Pending() ?? false) {
                        // The count covers the whole await, so while one dispatch is awaiting,
                        // later ticks may accept further connections until the maximum is reached.
                        this.processCount++;
                        try {
                            await this.Listen();
                        } finally {
                            this.processCount--;
                        }
                    }
                }
            } catch (Exception ex) {
                log.Error(ex);
            }
        }


        #region TCP制御処理

        public void Start() {
            // Idempotent: a second call with a live listener does nothing.
            if (this.listener != null) {
                return;
            }

            // API用ポートの取得
            int port = int.Parse(Config.Get("API", "Port", ""));

            // IPAddress.Any binds every IPv4 interface; the port comes from the API/Port setting,
            // where an empty value makes int.Parse throw before any socket exists.
            this.listener = new TcpListener(IPAddress.Any, port);

            try {
                //リスナー起動.
                //管理者権限の無い状態でローカルエリアネットワークでの使用を想定
                //IPv4Any = 0.0.0.0
                this.listener.Start();
            } catch (Exception ex) {
                log.Error(ex, "LOCAL API SERVER FAILED TO START");
                // Releases the socket before rethrowing, so the caller's handler reports the
                // failure.
                this.listener.Stop();
                throw;
            }
            log.Info($"LOCAL API SERVER STARTED ON {this.listener.LocalEndpoint}");
        }

        public void Stop() {
            if (this.listener == null) {
                return;
            }
            try {
                //リスナー停止.
                this.listener.Stop();
            } finally {
                // Cleared in finally, so a later Start builds a fresh listener even if Stop threw.
                this.listener = null;
            }
            log.Info($"LOCAL API SERVER STOPPED");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task Listen() {
            // Logs and swallows every exception from one connection, so a bad connection never
            // surfaces past this method.
            try {
                //通信を受ける
                await this.ProcessRequest();
            } catch (Exception e) {
                log.Error(e);
            }
        }

        async Task ProcessRequest() {
            using TcpClient client = this.listener!.AcceptTcpClient();

            log.Info($"ACCEPT FROM {client.Client.RemoteEndPoint}");

            // TCPクライアントの情報からストリームを取得する
            using SslStream stream = new SslStream(client.GetStream(), false, (object o, X509Certificate? cert, X509Chain? chain, SslPolicyErrors sslPolicyErrors) => {
                // Accepts the client only when its certificate bytes equal the embedded client
                // certificate; sslPolicyErrors is not consulted, and a missing certificate
                // compares as an empty array and is refused.
                return this.clientCert.SequenceEqual(cert?.GetRawCertData() ?? Array.Empty<byte>());
            });

            try {
                // A read that outlasts this many milliseconds raises IOException, which is
                // answered with 500 below; in the handshake it ends the connection.
                stream.ReadTimeout = int.Parse(AppConfig.Get("read_timeout"));

                // Server certificate, client certificate required, TLS 1.2 or 1.3 only, no
                // revocation check; a failure here jumps to the outer catch.
                stream.AuthenticateAsServer(this.serverCert, true, SslProtocols.Tls12 | SslProtocols.Tls13, false);

                //StreamからStringを読み込む
                using StreamReader sr = new StreamReader(stream);

                try {
                    // リクエスト受信
                    string? requestLine = sr.ReadLine();

                    // リクエスト行が無い場合は400を返して終了
                    if (string.IsNullOrEmpty(requestLine)) {
                        WriteResponse(stream, HttpStatusCode.BadRequest, "Request line does not exist.");
                        return;
                    }
                    Match requestLineMatches = REQUEST_LINE_REGEX.Match(requestLine);

                    // リクエスト行の形式が正しくない場合は400を返して終了
                    if (!requestLineMatches.Success) {
                        WriteResponse(stream, HttpStatusCode.BadRequest, "Request line is incorrect.");
                        return;
                    }

                    string method = requestLineMatches.Groups[1].Value;
                    string path = requestLineMatches.Groups[2].Value;

                    // /api以外リクエストは404を返して終了
                    if (path != "/api") {
                        // The path must equal "/api" exactly, so "/api/" or "/api?x=1" also get
                        // 404.
                        WriteResponse(stream, HttpStatusCode.NotFound, "URL is incorrect.");
                        return;
                    }

                    // HTTP POST以外のメソッドは405を返して終了
                    if (!HttpMethod.Post.Method.Equals(method, StringComparison.CurrentCultureIgnoreCase)) {
                        // The method match ignores case, so "post" is accepted.
                        WriteResponse(stream, HttpStatusCode.MethodNotAllowed, "HTTP method is incorrect.");
                        return;
                    }

                    // Content-Length、Content-Type、X-Content-Countをヘッダーから可能な限り読み込む
                    string contentType = string.Empty;
                    long? contentLength = null;
                    // Header names are matched case-sensitively below; a repeated header keeps its
                    // last value.
                    long? contentCount = null;
                    string? httpHeader;
                    while ((httpHeader = sr.ReadLine()) != null) {
                        // ヘッダーの終わり
                        if (string.IsNullOrEmpty(httpHeader)) {
                            break;
                        }

                        string headerName;
                        string? headerValue;
                        int pos = httpHeader.IndexOf(':');
                        // pos > 0 requires a non-empty name; a line with no colon becomes a name
                        // with a null value, which the switch cases ignore.
                        if (pos > 0) {
                            headerName = httpHeader.Substring(0, pos).Trim();
                            // ++pos skips the colon, so "Content-Length: 42" yields name
                            // "Content-Length" and value "42".
                            headerValue = httpHeader[++pos..].Trim();
                        } else {
                            headerName = httpHeader.Trim();
                            headerValue = null;
                        }
                        switch (headerName) {
                            case "Content-Type":
                                contentType = headerValue ?? string.Empty;
                                break;
                            case "Content-Length":
                                if (headerValue != null) {
                                    // A non-numeric value throws FormatException, which the inner
                                    // generic catch answers with 400.
                                    contentLength = long.Parse(headerValue);
                                }
                                break;
                            case "X-Content-Count":
                                if (headerValue != null) {
                                    contentCount = long.Parse(headerValue);
                                }
                                break;
                        }
                    }

                    // Content-Lengthが存在しない場合は411を返して終了
                    if (!contentLength.HasValue) {
                        WriteResponse(stream, HttpStatusCode.LengthRequired, "Content-Length does not exist.");
                        return;
                    }

                    // Content-Typeが存在しない場合か違う場合は400を返して終了
                    // Content-Countが存在しない場合は400を返して終了

                    if (!contentCount.HasValue || !contentType.Equals("application/json; charset=utf-8", StringComparison.CurrentCultureIgnoreCase)) {
                        // The exact media type string is required apart from case;
                        // "application/json" without the charset, or without the space after the
                        // semicolon, is refused.
                        WriteResponse(stream, HttpStatusCode.BadRequest, "Content-Type is incorrect.");
                        return;
                    }

                    // X-Content-Countが負の値の場合は400を返して終了
                    if (contentCount.Value < 0) {
                        WriteResponse(stream, HttpStatusCode.BadRequest, "X-Content-Count is incorrect.");
                        return;
                    }

                    // リクエストボディを受信する
                    StringBuilder content = new StringBuilder();
                    // X-Content-Count, not Content-Length, decides how much body is read, counted
                    // in decoded characters; Content-Length only has to be present. The buffer is
                    // capped at 4096, e.g. a count of 10000 reads 4096, 4096, then 1808.
                    char[] readBuffer = new char[(int)Math.Min(contentCount.Value, 4096L)];
                    long remaining = contentCount.Value;
                    while (remaining > 0) {
                        int read = sr.ReadBlock(readBuffer, 0, (int)Math.Min(remaining, readBuffer.Length));
                        // End of stream before the count is met stops reading; the partial text
                        // still goes to the deserializer, and a parse failure there yields 400.
                        if (read == 0) {
                            break;
                        }
                        content.Append(readBuffer, 0, read);
                        remaining -= read;
                    }

                    // JSON形式の文字列を変換
                    Request? request = JsonSerializer.Deserialize<Request?>(content.ToString());

                    // A count of 0 leaves the text empty, which makes Deserialize throw and yields
                    // 400 through the generic catch; a literal JSON null body is what reaches this
                    // check.
                    if (request == null) {
                        WriteResponse(stream, HttpStatusCode.BadRequest, "Request content does not exist.");
                        return;
                    }

                    // The dispatcher always produces a Response; success or failure of the
                    // operation travels in its result_code while the HTTP status stays 200.
                    log.Info($"request=${request}");

                    // API呼び出し処理実行
                    Response response = await this.requestDispatcher.ProcessRequest(request);

                    // JSONに変換し返信する。
                    WriteResponse(stream, response);
                } catch (IOException ex) {
                    log.Error(ex);
                    WriteResponse(stream, HttpStatusCode.InternalServerError, "Reading the request timed out.");
                    return;
                } catch (Exception ex) {
                    log.Error(ex);
                    // Every other failure after the handshake, such as a bad number in a header or
                    // invalid JSON, answers 400 with an empty reason phrase.
                    WriteResponse(stream, HttpStatusCode.BadRequest);
                    return;
                }
            } catch (Exception ex) {
                // Reached when setting the timeout or the handshake fails; the write here may
                // itself throw, in which case Listen logs it.
                log.Error(ex);
                WriteResponse(stream, HttpStatusCode.InternalServerError);
                return;
            }
        }

        /// <summary>
        /// Status-only replies carry no body and no Content-Length, e.g. "HTTP/1.1 404 URL is
        /// incorrect." followed by a blank line.
        /// </summary>
        void WriteResponse(SslStream stream, HttpStatusCode httpStatusCode, string? reasonPhrase = null) {
            // レスポンス初期値作成
            WriteResponse(stream, new HttpResponseMessage(httpStatusCode) { ReasonPhrase = reasonPhrase ?? string.Empty });
        }

        /// <summary>
        /// Wraps any dispatcher Response, success or not, in a 200 with the serialized JSON as
        /// UTF-8 content.
        /// </summary>
        void WriteResponse(SslStream stream, Response response) {
            // レスポンス初期値作成
            WriteResponse(stream, new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(JsonSerializer.Serialize(response), Encoding.UTF8, "application/json") });
        }

        void WriteResponse(SslStream stream, HttpResponseMessage response) {
            log.Info("WriteResponse: " + $"HTTP/{response.Version} {(int)response.StatusCode} {response.ReasonPhrase}");

            using StreamWriter sw = new StreamWriter(stream);

            // The StreamWriter is disposed at method end, which also closes the SslStream beneath
            // it, so each connection carries one response.
            sw.WriteLine($"HTTP/{response.Version} {(int)response.StatusCode} {response.ReasonPhrase}");

            // ヘッダがContent-Lengthで長さ指定しているのでHttpContentから取得出来たバイト配列をそのまま書き出す
            if (response.Content == null) {
                sw.WriteLine();
                return;
            }

            // The body bytes are taken first so that Content-Length states their exact byte count.
            byte[] buffer = response.Content.ReadAsByteArrayAsync().Result;

            sw.WriteLine("Content-Type: application/json");
            sw.WriteLine($"Content-Length: {buffer.Length}");
            sw.WriteLine();

            // Flush pushes the buffered status line and headers onto the stream before the body is
            // written directly to it, keeping them in order.
            sw.Flush();

            stream.Write(buffer, 0, buffer.Length);
        }

        #endregion

    }
}
