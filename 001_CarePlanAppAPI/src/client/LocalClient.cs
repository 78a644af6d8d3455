/*
 * Sends a named batch call and its arguments as JSON over mutually authenticated HTTPS to a host
 * and port read from configuration, then parses the JSON reply. RemoteInvoke drives each call.
 * Open builds a fresh HttpClient, Send posts the Request, and ParseResponse checks the reply and
 * deserializes a Response. Close disposes the client in finally. The static constructor loads both
 * certificates once, and the first instance configures the shared log factory from an embedded
 * nlog.config.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Xml;
using CarePlanAppAPI.Properties;
using CarePlanAppCommon;
using CarePlanAppCommon.util;
using NLog;
using NLog.Config;
using MessageSource = CarePlanAppCommon.util.MessageSource;

namespace CarePlanAppAPI.client
{
    public class LocalClient
    {
        /// <summary>
        /// Shared by every instance and by BaseBatch. The first constructor call configures it.
        /// </summary>
        internal static LogFactory LogManager = new LogFactory();
        protected Logger log;

        private static string Version => Assembly.GetAssembly(typeof(LocalClient))?.GetName().Version?.ToString(3) ?? string.Empty; 

        /// <summary>
        /// CarePlanAppAPIのIPアドレス
        /// </summary>
        private string LocalServerIpAddress => Config.Get("API", "IpAddress", "");
        /// <summary>
        /// CarePlanAppAPIのポート番号
        /// </summary>
        private string LocalServerPort => Config.Get("API", "Port", "");
        /// <summary>
        /// HTTPクライアント
        /// </summary>
        private HttpClient? httpClient;

        /// <summary>
        /// サーバー認証用
        /// </summary>
        private static readonly byte[] serverCert;
        /// <summary>
        /// クライアント認証用
        /// </summary>
        private static readonly X509Certificate2 clientCert;

        /// <summary>
        /// staticコンストラクタ
        /// </summary>
        static LocalClient()
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CarePlanAppAPI.client.LocalServer.cer"))
            {
                // Sizes the buffer to the stream length and reads the whole resource. The raw
                // bytes are kept for exact comparison with the server's certificate.
                var bytes = new byte[stream.Length];
                stream.Read(bytes);
                serverCert = bytes;
            }
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CarePlanAppAPI.client.LocalClient.p12"))
            {
                var bytes = new byte[stream.Length];
                stream.Read(bytes);
                // The client certificate is opened from embedded PKCS#12 bytes with a built-in
                // password, and Open attaches it to every handler.
                clientCert = new X509Certificate2(bytes, "CLIENT_CERT_PASSWORD");
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        internal LocalClient()
        {
            // Locks on the type so that only one thread loads the logging configuration when
            // instances are created at the same time.
            lock (typeof(LocalClient))
            {
                if (LogManager.Configuration == null)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    // Picks the first embedded resource whose name ends in nlog.config, ignoring
                    // case. If there is none, an empty stream is read instead.
                    string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("nlog.config", StringComparison.CurrentCultureIgnoreCase)) ?? string.Empty;
                    using (Stream stream = assembly.GetManifestResourceStream(name) ?? new MemoryStream())
                    using (XmlReader xml = XmlReader.Create(stream))
                    {
                        LogManager.Configuration = new XmlLoggingConfiguration(xml);
                    }

                    LogManager.Configuration.Variables["LOG_PATH"] = Config.LogPath;
                    LogManager.Configuration.Variables["LOG_FILENAME"] = "CarePlanAppAPIClient";
                }
            }
            log = LogManager.GetLogger(this.GetType().FullName);
        }
       
        /// <summary>
        /// 複合サービスメソッドをコールする
        /// </summary>
        /// <param name="method">呼び出しメソッド名</param>
        /// <returns>メソッドコールの戻り状態</returns>
        public Response RemoteInvoke(string method, params object[] args)
        {
            // A failure in Open, Send or ParseResponse is logged, then rethrown as a new
            // exception. Its message joins the ERR-0008-0005 main and sub messages with the
            // original message. The client is disposed either way.
            try
            {
                // HTTPクライアント初期化
                Open();

                // args is cloned, so later changes to the caller's array do not alter the request.
                // A null args stays null.
                return ParseResponse(Send(new Request
                {
                    batch_id = method,
                    args = (object[])args?.Clone(),
                    api_version = Version
                }));

            }
            catch (Exception ex)
            {
                log.Error(ex);

                //クライアントAPIから呼ばれているため切り分けのためメッセージを変更する
                MessageSource.ErrorMessage? error = MessageSource.GetErrorMessage("ERR-0008-0005");
                throw new(error?.メインメッセージ + " " + error?.サブメッセージ + " " + ex.Message);
            }
            finally
            {
                // HTTPクライアント破棄
                Close();
            }
        }

        /// <summary>
        /// HTTPクライアント初期化
        /// </summary>
        private void Open()
        {
            // Allows only TLS 1.2 and 1.3. The callback accepts the server on byte equality with
            // the embedded certificate alone, without consulting sslPolicyErrors, and revocation
            // lists are not checked.
            HttpClientHandler httpClientHandler = new HttpClientHandler()
            {
                SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13,
                ServerCertificateCustomValidationCallback = ((message, cert, chain, sslPolicyErrors) =>
                {
                    // サーバーから送られてきた証明書を検証
                    return serverCert.SequenceEqual(cert?.GetRawCertData() ?? Array.Empty<byte>());
                }),
                CheckCertificateRevocationList = false,
                ClientCertificateOptions = ClientCertificateOption.Manual,
            };
            // クライアント証明書を追加
            httpClientHandler.ClientCertificates.Add(clientCert);

            // The timeout comes from the request_timeout resource, read as milliseconds, so 30000
            // gives 30 seconds. A non-numeric value makes double.Parse throw, which RemoteInvoke
            // reports as an error.
            httpClient = new(httpClientHandler)
            {
                Timeout = TimeSpan.FromMilliseconds(double.Parse(Resources.request_timeout)),
            };
        }

        /// <summary>
        /// HTTPクライアント破棄
        /// </summary>
        private void Close()
        {
            httpClient?.Dispose();
            httpClient = null;
        }

        /// <summary>
        /// 複合サービスコールのHTTPリクエスト送信
        /// </summary>
        /// <param name="request">本メソッドコールで送信するリクエスト</param>
        /// <returns>HTTPレスポンス</returns>
        private HttpResponseMessage Send(Request request)
        {
            string url = $"https://{LocalServerIpAddress}:{LocalServerPort}/api";
            try
            {

                HttpRequestMessage httpRequest = new(HttpMethod.Post, url);
                string json = JsonSerializer.Serialize(request);
                httpRequest.Content = new StringContent(json, Encoding.UTF8, "application/json");
                // X-Content-Count carries json.Length, which counts UTF-16 characters, not UTF-8
                // bytes. For example, three Japanese characters count 3 but encode to 9 bytes.
                httpRequest.Content.Headers.Add("X-Content-Count", json.Length.ToString());

                // Sends synchronously. A timeout or network error is logged with the URL and
                // rethrown unchanged.
                return httpClient.Send(httpRequest);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Send error. URL=" + url + " ");
                throw;
            }
        }

        /// <summary>
        /// 複合サービスレスポンスのパース
        /// </summary>
        /// <param name="httpResponse">HTTPレスポンス</param>
        /// <returns>複合サービスレスポンス</returns>
        private Response ParseResponse(HttpResponseMessage httpResponse)
        {
            // Any status other than 200 is an error, with the numeric code and reason in the
            // message.
            if (HttpStatusCode.OK != httpResponse.StatusCode)
            {
                throw new($"API連携に失敗しました。 {(int)httpResponse.StatusCode} {httpResponse.ReasonPhrase}");
            }
            // Only MediaType is compared, so a charset parameter does not matter, but the type
            // must be exactly application/json.
            if (httpResponse.Content.Headers.ContentType?.MediaType != "application/json")
            {
                throw new("API連携に失敗しました。 Content-Type=" + httpResponse.Content.Headers.ContentType?.MediaType);
            }

            // Blocks on the async read, then maps the JSON onto Response by property name.
            string response = httpResponse.Content.ReadAsStringAsync().Result;
            return JsonSerializer.Deserialize<Response>(response)!;
        }

    }

    /// <summary>
    /// The property names equal the DataMember names, so System.Text.Json, which uses property
    /// names, writes the keys args, batch_id and api_version.
    /// </summary>
    [DataContract]
    public class Request
    {
        [DataMember(Name = "args")]
        public object[] args { get; set; }
        [DataMember(Name = "batch_id")]
        public string batch_id { get; set; } = string.Empty;
        [DataMember(Name = "api_version")]
        public string api_version { get; set; } = string.Empty;

        public Request()
        {
        }
    }

    [DataContract]
    public class Response
    {
        [DataMember(Name = "attach_datas")]
        public object[] attach_datas { get; set; }
        [DataMember(Name = "result_code")]
        public string result_code { get; set; } = string.Empty;
        [DataMember(Name = "result_message")]
        public string result_message { get; set; } = string.Empty;

        public Response()
        {
        }
    }
}
