using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using CarePlanApp.api;
using CarePlanApp.common;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanAppAPI.client;
using CarePlanAppAPI.com;
using CarePlanAppCommon;

namespace CarePlanApp.Tests;

/// <summary>
/// The local API as other care software reaches it: CarePlanAppAPIImpl -> LocalClient -> TLS ->
/// LocalServer (started on Application.Idle) -> RequestDispatcher -> API view -> batch (needs an
/// X display and the settings file's [API] section).
/// </summary>
public sealed class LocalApiTests : IDisposable
{
    private readonly TestDatabase db = new();
    private readonly MainForm form;
    private LocalServer? server;
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    private readonly string port = Config.Get("API", "Port");

    public LocalApiTests()
    {
        // Each test listens on a port of its own (a closed server's port stays taken for a while),
        // written to the settings file that both LocalServer and LocalClient read.
        Directory.CreateDirectory(Config.DataPath);
        var free = new TcpListener(System.Net.IPAddress.Loopback, 0);
        free.Start();
        Config.Set("API", "Port", ((System.Net.IPEndPoint)free.LocalEndpoint).Port.ToString());
        free.Stop();
        Config.Set("API", "IpAddress", "127.0.0.1");
        if (Config.Get("API", "DeviceName") == string.Empty)
        {
            Config.Set("API", "DeviceName", "CAREPLAN01");
        }
        db.Scalar("INSERT INTO INDIVIDUAL_USER VALUES ('api_user', @hash)", ("@hash", AP_FC002.パスワードハッシュ化("api_password")));
        WebRequestContext.TestNativeAPI = null;
        form = new MainForm();
    }

    public void Dispose()
    {
        Config.Set("API", "Port", port == string.Empty ? "18443" : port);
        server?.Dispose();
        form.Dispose();
        db.Dispose();
        Directory.Delete(folder, true);
    }

    /// <summary>Runs the caller's side on another thread while this one runs the program's message loop.</summary>
    private T Run<T>(Func<T> call)
    {
        // As in Program.Main, the server is created before the loop and starts on its first idle.
        server ??= new LocalServer();
        var ui = SynchronizationContext.Current!;
        var loop = new ApplicationContext();
        var task = Task.Run(call);
        task.ContinueWith(_ => ui.Post(__ => loop.ExitThread(), null));
        Application.Run(loop);
        return task.Result;
    }

    private string Folder(string name, params (string Name, string Text)[] files)
    {
        var dir = Directory.CreateDirectory(Path.Combine(folder, name)).FullName;
        foreach (var (file, text) in files)
        {
            File.WriteAllText(Path.Combine(dir, file), text);
        }
        return dir;
    }

    [Fact]
    public void OutPush02SavesTheFoldersAsADraft()
    {
        var csv = Folder("csv", ("PLAN1_202404_1234567890_43_0987654321_15_001.CSV", "1.0,a\r\n"), ("PLAN2_202404_1234567890_43_0987654321_15_001.CSV", "1.0,b\r\n"));
        var attach = Folder("attach", ("note.pdf", "note"));

        var answer = Run(() => new CarePlanAppAPIImpl().OUT_PUSH_02(1, "0987654321", csv, attach, "メッセージ"));

        Assert.Equal("{\"result_code\":\"0\",\"result_message\":\"下書き保存に成功しました。\"}", answer);
        Assert.Equal("0987654321|メッセージ|" + Config.Get("API", "DeviceName"), db.Scalar("SELECT SEND_TO_OFFICE_ID || '|' || MESSAGES || '|' || REGIST_DEVICE_NAME FROM SEND_DATA"));
        Assert.Equal(3L, db.Scalar("SELECT COUNT(*) FROM SEND_DATA_ITEM"));

        // an empty CSV folder is refused with ERR-0012-0002's text, and nothing is saved
        Assert.Contains("CSVファイルが指定されていません。", Run(() => new CarePlanAppAPIImpl().OUT_PUSH_02(1, "0987654321", Folder("empty"), attach, "")));
        Assert.Equal(1L, db.Scalar("SELECT COUNT(*) FROM SEND_DATA"));
    }

    [Fact]
    public void OutPull02ListsAndThenMovesTheReceivedData()
    {
        db.Scalar("INSERT INTO RECEIVE_DATA (RECEIVE_ID, SEND_FROM_OFFICE_ID, RECEIVE_DATE, SEND_TO_SERVICE_CODE) VALUES ('R1', '1234567890', '2026-12-01 10:00:00.000', '15')");
        db.Scalar("INSERT INTO RECEIVE_ITEM_DATA VALUES ('1', 'R1', 'PLAN1_202404_1234567890_43_0987654321_15_001.CSV', CAST('1.0,a' AS BLOB))");

        var list = Run(() => new CarePlanAppAPIImpl().OUT_PULL_02("0", ["1234567890"], "202404", folder));
        Assert.Contains("PLAN1_202404_1234567890_43_0987654321_15_001.CSV", list);
        Assert.StartsWith("{\"result_code\":\"0\"", list);

        var moved = Run(() => new CarePlanAppAPIImpl().OUT_PULL_03("1", ["1234567890"], ["15"], "202404", folder));
        Assert.Contains("データ連携に成功しました。", moved);
        // B0022 names the folder by receive date and sender, with "(n)" after names it has used before.
        var received = Assert.Single(Directory.GetDirectories(folder, "20261201100000_1234567890*"));
        Assert.Equal("1.0,a", File.ReadAllText(Path.Combine(received, "PLAN1_202404_1234567890_43_0987654321_15_001.CSV")));
        Assert.Equal(1L, db.Scalar("SELECT OPEN_FLAG FROM RECEIVE_DATA"));
    }

    /// <summary>Connects to the server, which starts listening on the loop's first idle.</summary>
    private static TcpClient Connect()
    {
        var tcp = new TcpClient();
        for (var tries = 0; !tcp.Connected; tries++)
        {
            try
            {
                tcp.Connect(Config.Get("API", "IpAddress"), int.Parse(Config.Get("API", "Port")));
            }
            catch (SocketException) when (tries < 50)
            {
                Thread.Sleep(100);
            }
        }
        return tcp;
    }

    /// <summary>Sends raw request lines over TLS and returns the status line.</summary>
    private static string Raw(string request, bool clientCertificate = true)
    {
        using var tcp = Connect();
        using var ssl = new SslStream(tcp.GetStream(), false, (_, _, _, _) => true);
        var certificates = new X509CertificateCollection();
        if (clientCertificate)
        {
            using var stream = typeof(LocalClient).Assembly.GetManifestResourceStream("CarePlanAppAPI.client.LocalClient.p12")!;
            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            certificates.Add(new X509Certificate2(bytes, "CLIENT_CERT_PASSWORD"));
        }
        ssl.AuthenticateAsClient("localhost", certificates, SslProtocols.Tls12, false);
        var data = Encoding.UTF8.GetBytes(request);
        ssl.Write(data, 0, data.Length);
        return new StreamReader(ssl).ReadLine() ?? string.Empty;
    }

    [Fact]
    public void LocalServerRefusesWhatIsNotAnApiCall()
    {
        const string body = "{\"batch_id\":\"B0059\"}";
        Assert.Equal("HTTP/1.1 404 URL is incorrect.", Run(() => Raw("POST /other HTTP/1.1\r\n\r\n")));
        Assert.Equal("HTTP/1.1 405 HTTP method is incorrect.", Run(() => Raw("GET /api HTTP/1.1\r\n\r\n")));
        Assert.Equal("HTTP/1.1 411 Content-Length does not exist.", Run(() => Raw($"POST /api HTTP/1.1\r\nContent-Type: application/json; charset=utf-8\r\nX-Content-Count: {body.Length}\r\n\r\n{body}")));
        Assert.Equal("HTTP/1.1 400 Content-Type is incorrect.", Run(() => Raw($"POST /api HTTP/1.1\r\nContent-Type: text/plain\r\nContent-Length: {body.Length}\r\nX-Content-Count: {body.Length}\r\n\r\n{body}")));
        // without a client certificate the server closes the connection in the handshake
        var refused = Assert.Throws<AggregateException>(() => Run(() => Raw("POST /api HTTP/1.1\r\n\r\n", clientCertificate: false)));
        Assert.Equal("Remote prematurely closed connection.", Assert.IsType<IOException>(refused.InnerException).Message);
    }

    [Fact]
    public void ACallerThatSendsNothingDoesNotHoldTheServer()
    {
        // the silent caller gives up after twice the read timeout; the next call is answered before
        var timeout = int.Parse(AppConfig.Get("read_timeout"));
        var watch = System.Diagnostics.Stopwatch.StartNew();
        var status = Run(() =>
        {
            using var silent = Connect();
            Task.Delay(2 * timeout).ContinueWith(_ => silent.Close());
            return Raw("GET /api HTTP/1.1\r\n\r\n");
        });
        Assert.Equal("HTTP/1.1 405 HTTP method is incorrect.", status);
        Assert.InRange(watch.ElapsedMilliseconds, timeout, 2 * timeout - 1);
    }

    [Fact]
    public void DispatcherRunsOnlyRemoteMethodsWithTheirArgumentCount()
    {
        var dispatcher = new RequestDispatcher();
        // Both are refused before the dispatcher waits on the API view, on this (the UI) thread.
        var unmarked = dispatcher.ProcessRequest(new Request { batch_id = "GetHashCode", args = [] }).Result;
        Assert.Equal(("2", "API連携に失敗しました。再度実行してください。 実行メソッドが存在しません。"), (unmarked.result_code, unmarked.result_message));

        var wrongCount = dispatcher.ProcessRequest(new Request { batch_id = "B0071", args = ["{}", "{}"] }).Result;
        Assert.Equal(("2", "API連携に失敗しました。再度実行してください。 入力情報と実行メソッドの引数の数が一致しません。"), (wrongCount.result_code, wrongCount.result_message));
    }
}
