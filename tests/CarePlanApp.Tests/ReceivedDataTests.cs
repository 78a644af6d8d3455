/*
 * Tests the batches pages call for received data, server status, the office and service code
 * masters and the text helpers, each against a fresh TestDatabase. Received inserts RECEIVE_DATA
 * rows with the flags a test needs. Results builds the per-ID result array that the update batches
 * take. Most checks read the tables with db.Scalar to see what a batch changed, and pair a
 * successful call with the error code of a refused one.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using CarePlanAppCommon.batch;

namespace CarePlanApp.Tests;

/// <summary>
/// Received data, server status, the two masters and the text helpers, as pages call them.
/// </summary>
public sealed class ReceivedDataTests : IDisposable
{
    private readonly TestDatabase db = new();
    private NativeAPI Api => db.NativeAPI;

    public void Dispose() => db.Dispose();

    /// <summary>
    /// Every row has the same sender. The date and the three flags default to an unopened row with
    /// no notification flags.
    /// </summary>
    private void Received(string id, string date = "2026-12-01 10:00:00.000", int open = 0, int reNotice = 0, int resend = 0)
    {
        db.Scalar("INSERT INTO RECEIVE_DATA (RECEIVE_ID, SEND_FROM_OFFICE_ID, RECEIVE_DATE, OPEN_FLAG, OPEN_RE_NOTIFICATION_FLAG, RESEND_RECEIVE_NOTIFICATION_FLAG) VALUES (@id, '0987654321', @date, @open, @reNotice, @resend)",
            ("@id", id), ("@date", date), ("@open", open), ("@reNotice", reNotice), ("@resend", resend));
    }

    /// <summary>
    /// One object per ID, all with the same result; for example, ["R1"] gives
    /// [{"receive_id":"R1","result":"OK"}].
    /// </summary>
    private static string Results(IEnumerable<string> ids, string result = "OK") => JsonSerializer.Serialize(ids.Select(id => new { receive_id = id, result }));

    [Fact]
    public void OpenedIdsAreReportedUntilTheServerConfirmsThem()
    {
        Received("R1", open: 1, reNotice: 1);
        Received("R2", open: 1, reNotice: 1);
        // Rows with both the open and the re-notification flags set are listed.
        Assert.Equal("{\"receive_id\":[\"R1\",\"R2\"]}", Api.B0012_開封済み受信IDリスト取得());

        // any result other than OK is refused and changes nothing
        Assert.Equal("ERR-0006-0004", Assert.Throws<BatchError>(() => Api.B0012_受信結果情報判定("[{\"receive_id\":\"R1\",\"result\":\"OK\"},{\"receive_id\":\"R2\",\"result\":\"ERROR\"}]")).Code);
        // One ERROR refuses the whole call, so R1 is still listed even though its result was OK.
        Assert.Equal("{\"receive_id\":[\"R1\",\"R2\"]}", Api.B0012_開封済み受信IDリスト取得());
        Api.B0012_受信結果情報判定(Results(["R1"]));
        // An ID confirmed OK drops out of the list.
        Assert.Equal("{\"receive_id\":[\"R2\"]}", Api.B0012_開封済み受信IDリスト取得());

        db.Scalar("INSERT INTO SEND_DATA (RECEIVE_ID, OPEN_FLAG) VALUES ('S1', 0)");
        // B0015 marks the sent data with the given receive IDs as opened.
        Api.B0015_開封情報受信連携("{\"receive_id\":[\"S1\"]}");
        Assert.Equal(1L, db.Scalar("SELECT OPEN_FLAG FROM SEND_DATA WHERE RECEIVE_ID = 'S1'"));
    }

    [Fact]
    public void ResendFlagsAreClearedInChunksOfAHundred()
    {
        // R001 to R150, more than one chunk of a hundred.
        var ids = Enumerable.Range(1, 150).Select(i => $"R{i:000}").ToList();
        foreach (var id in ids)
        {
            Received(id, resend: 1);
        }
        Assert.Equal(150, JsonSerializer.Deserialize<JsonElement>(Api.B0018_受信再送対象受信IDリスト取得()).GetProperty("receive_id").GetArrayLength());

        // failed results keep their flags; the OK ones beside them are cleared
        Api.B0018_受信再送対象受信IDリスト更新(Results(ids.Take(148)).TrimEnd(']') + "," + Results(ids.Skip(148), "ERROR").TrimStart('['));
        // The 148 OK IDs span a full chunk of 100 and a partial one of 48, and all of them are
        // cleared.
        Assert.Equal("{\"receive_id\":[\"R149\",\"R150\"]}", Api.B0018_受信再送対象受信IDリスト取得());

        Api.B0018_受信再送対象受信IDリスト更新(Results(ids));
        Assert.Equal("{\"receive_id\":[]}", Api.B0018_受信再送対象受信IDリスト取得());
    }

    [Fact]
    public void ServerStatusIsInsertedThenReplacedWhenItsIdChanges()
    {
        // With no status row, B0026 returns an empty object.
        Assert.Equal("{}", Api.B0026());
        string Status(int id, string title) => JsonSerializer.Serialize(new { operation_id = id, maintenance_flag = false, operation_title = title, operation_message = "m", operation_add_date = "2026-12-13 09:00:00" });
        Api.B0017(Status(1, "稼働中"));
        // A status with the same operation ID is not applied, so the first title stays.
        Api.B0017(Status(1, "同じID"));
        Assert.Equal("稼働中", JsonSerializer.Deserialize<JsonElement>(Api.B0026()).GetProperty("HEALTH_TITLE").GetString());
        Api.B0017(Status(2, "メンテナンス"));
        // A new operation ID replaces the row instead of adding one, so the count stays at 1.
        Assert.Equal((1L, "メンテナンス"), ((long)db.Scalar("SELECT COUNT(*) FROM SERVER_HEALTH_STATUS")!, JsonSerializer.Deserialize<JsonElement>(Api.B0026()).GetProperty("HEALTH_TITLE").GetString()));
        Assert.Equal("ERR-0009-0001", Assert.Throws<BatchError>(() => Api.B0017("not json")).Code);

        // notices: drafts not sent yet
        db.Scalar("INSERT INTO SEND_DATA (RECEIVE_ID) VALUES (NULL), (NULL), ('S1')");
        // B0020 counts the SEND_DATA rows without a receive ID: two of the three.
        Assert.Equal(2L, Api.B0020());
    }

    [Fact]
    public void AttachmentsAreWrittenToAFolderPerReceiptAndMarkedOpened()
    {
        Received("R1");
        Received("R2");
        db.Scalar("INSERT INTO RECEIVE_ITEM_DATA VALUES ('1', 'R1', 'a.pdf', CAST('one' AS BLOB)), ('1', 'R2', 'b.pdf', CAST('two' AS BLOB))");
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        // Each receipt's files go to a folder named by receive date digits and sender.
        Assert.False(Api.B0022_添付データ取得処理("R1,R2", folder));
        // same date and sender: the second folder is numbered
        Assert.Equal("one", File.ReadAllText(Path.Combine(folder, "20261201100000_0987654321", "a.pdf")));
        Assert.Equal("two", File.ReadAllText(Path.Combine(folder, "20261201100000_0987654321(2)", "b.pdf")));
        // Both receipts are marked opened. COUNT(FILES) counts only non-null values, and none
        // remain once the files are written.
        Assert.Equal(2L, db.Scalar("SELECT SUM(OPEN_FLAG) FROM RECEIVE_DATA"));
        Assert.Equal(0L, db.Scalar("SELECT COUNT(FILES) FROM RECEIVE_ITEM_DATA"));

        // A destination folder that does not exist is refused with ERR-0006-0005.
        Assert.Equal("ERR-0006-0005", Assert.Throws<BatchError>(() => Api.B0022_添付データ取得処理("R1", Path.Combine(folder, "missing"))).Code);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void OfficeMasterComesFromItsZipAndIsEmptiedByAMistake()
    {
        // leaveOpen keeps the MemoryStream usable after the archive is disposed, which finishes
        // the zip; ToArray then returns all of it.
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(archive.CreateEntry("office_master.json").Open()))
        {
            writer.Write("[{\"office_number\":\"0987654321\",\"office_name\":\"事業所B\"}]");
        }
        // B0040 takes the zip as Base64 and loads office_master.json from it into the office
        // master.
        Api.B0040_Zipファイル解凍(Convert.ToBase64String(zip.ToArray()));
        Assert.Equal("事業所B", Api.事業所名称取得("0987654321"));
        Assert.Equal(string.Empty, Api.事業所名称取得("1111111111"));

        // Data that is not a zip fails, and the previously loaded master is emptied rather than
        // kept.
        Assert.Equal("ERR-0011-0001", Assert.Throws<BatchError>(() => Api.B0040_Zipファイル解凍(Convert.ToBase64String(Encoding.UTF8.GetBytes("not a zip")))).Code);
        Assert.Equal(string.Empty, Api.事業所名称取得("0987654321"));

        Api.B0040_Zipファイル解凍(Convert.ToBase64String(zip.ToArray()));
        Api.事業所マスタデータ削除();
        Assert.Equal(string.Empty, Api.事業所名称取得("0987654321"));
        Api.B0040_Zipファイル解凍(Convert.ToBase64String(zip.ToArray()));
        // A null argument likewise leaves the master empty.
        Api.B0040_Zipファイル解凍(null!);
        Assert.Equal(string.Empty, Api.事業所名称取得("0987654321"));
    }

    [Fact]
    public void ServiceCodeMasterIsReplacedWhole()
    {
        Api.B0088_サービスコードマスタ情報登録("[{\"service_code\":\"15\",\"service_name\":\"訪問介護\"},{\"service_code\":\"43\",\"service_name\":\"居宅介護支援\"}]");
        // The second registration replaces the whole master, so code 43 is gone and one row
        // remains.
        Api.B0088_サービスコードマスタ情報登録("[{\"service_code\":\"15\",\"service_name\":\"訪問介護2\"}]");
        Assert.Equal("訪問介護2", Api.B0089_サービス名称取得("15"));
        Assert.Equal(1L, db.Scalar("SELECT COUNT(*) FROM SERVICE_CODE_MASTER"));

        // a failed registration keeps the master it would have replaced
        Assert.Equal("ERR-0009-0001", Assert.Throws<BatchError>(() => Api.B0088_サービスコードマスタ情報登録("[{\"service_code\":\"43\",\"service_name\":\"a\"},{\"service_code\":\"43\",\"service_name\":\"b\"}]")).Code);
        Assert.Equal("訪問介護2", Api.B0089_サービス名称取得("15"));
        // An unknown code gets 不明 instead of an empty name.
        Assert.Equal("不明", Api.B0089_サービス名称取得("99"));
    }

    [Fact]
    public void TextHelpersShortenAndEscapeForThePage()
    {
        // Line breaks are removed, and the first 12 characters are kept in lines of 6 joined by
        // <br/>, with ... after the cut. Escaping comes after the count, so <b> counts as 3
        // characters.
        Assert.Equal("一行目二行目<br/>&lt;b&gt;とても<br/>...", Api.EscapeForListTable("一行目\r\n二行目<b>とても長いメッセージ</b>", 12, 6));
        // The name is split after the last dot into two spans for middle-ellipsis styling, and
        // each part is HTML-escaped.
        Assert.Equal("<div class=\"ellipsis-filename\"><span>a&lt;b.</span><span>CSV</span></div>", Api.EscapeEllipsisMiddleForFileName("a<b.CSV"));
        // A page name gets a leading slash to form its server path.
        Assert.Equal("/AP_MAIN_01", Api.ConvertServerURL("AP_MAIN_01"));
        Assert.Equal("1.0.0", Api.B0061_クライアントアプリバージョン取得());
    }
}
