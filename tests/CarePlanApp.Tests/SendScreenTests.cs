/*
 * Drives the send and bulk-send screen controllers and the NativeAPI methods their pages call,
 * checking files in the work folders and rows in SEND_DATA. Each test opens a screen through
 * BaseController first, because several calls only work after that step. Attachment contents go in
 * as Base64 text. UserInfo.Current and the database file are shared through static state, which is
 * set in the constructor and cleared by TestDatabase.Dispose.
 */
using System.Text;
using System.Text.Json;
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.web;
using CarePlanApp.web.controller;
using CarePlanAppCommon.batch;

namespace CarePlanApp.Tests;

/// <summary>
/// The send (送信) and bulk-send (一括送信) screens and what their pages call through NativeAPI.
/// </summary>
public sealed class SendScreenTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own database file.
    /// </summary>
    private readonly TestDatabase db = new();

    public SendScreenTests()
    {
        // Removes the work folders that earlier tests may have left behind.
        db.NativeAPI.ワークディレクトリ削除();
        UserInfo.Current = new UserInfo("user01", string.Empty);
    }

    public void Dispose() => db.Dispose();

    /// <summary>
    /// Runs the controller for a path synchronously and expects a ModelAndView back. The parameters
    /// string is passed to WebRequest, for example "送信ID=S1".
    /// </summary>
    private static ModelAndView Open(string path, string parameters = "") => (ModelAndView)BaseController.InvokeRequest(path, new WebRequest(parameters))!.Result!;

    private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    /// <summary>
    /// The office ID 0987654321 and the service code 15 both appear in this name.
    /// </summary>
    private const string Plan1 = "PLAN1_202404_1234567890_43_0987654321_15_001.CSV";

    [Fact]
    public void SendScreenSavesAttachmentsAsADraftAndDeletesIt()
    {
        Open("/AP_SEND_01");
        var api = db.NativeAPI;
        // Opening the screen created this folder, and clearing the attachments deletes it.
        var previous = AP_SEND_01Controller.WorkDirectory!;
        api.B0048_添付ファイルクリア();
        Assert.False(Directory.Exists(previous));
        api.B0033_添付ファイル登録(Plan1, Base64("1.0,a\r\n"));
        api.B0033_添付ファイル登録("note.pdf", Base64("note"));
        // "1.0,a\r\n" is 7 UTF-8 bytes and "note" is 4, giving 11. Deleting note.pdf leaves 7.
        Assert.Equal(11L, api.B0033_合計サイズ取得());
        Assert.Equal(0, api.B0034("note.pdf"));
        Assert.Equal(7L, api.B0033_合計サイズ取得());

        // A return of 0 means the draft was saved.
        Assert.Equal(0, api.B0035("", "0987654321", Plan1, "メッセージ"));
        var draft = JsonSerializer.Deserialize<List<SendDataInfo>>(api.B0030(string.Empty))!.Single();
        // The service code 15 is not passed to B0035, and Plan1's name is the only place it
        // appears.
        Assert.Equal((api.下書きID, "0987654321", "15"), (draft.DRAFT_ID, draft.SEND_TO_OFFICE_ID, draft.SEND_TO_SERVICE_CODE));
        Assert.Contains(Plan1, api.B0073_B0029実行(api.下書きID));

        api.B0052_下書き削除(api.下書きID);
        Assert.Equal("[]", api.B0030(string.Empty));
    }

    [Fact]
    public void DraftAttachmentsAreWrittenIntoASendIdsFolder()
    {
        Open("/AP_SEND_01");
        var api = db.NativeAPI;
        api.B0033_添付ファイル登録(Plan1, Base64("1.0,a\r\n"));
        api.B0033_添付ファイル登録("memo.txt", Base64("memo"));
        // Several attachment names are passed as one comma-separated string.
        api.B0035("", "0987654321", Plan1 + ",memo.txt", "");

        Open("/AP_SENDALL_01");
        // Points attachment output at send ID S7's folder until the finally block restores it.
        var folder = api.B0073_添付ファイル出力先変更("S7");
        try
        {
            var items = JsonSerializer.Deserialize<SendDataInfo>(api.B0073_B0029実行(api.下書きID))!.SendDataItemInfoList;
            Assert.Equal(AP_SENDALL_01Controller.GetWorkDirectory("S7"), folder);
            // The CSV's version "1.0" is its first field. The text file has no version. The sizes
            // are 7 and 4 bytes.
            Assert.Equal([(Plan1, "1.0", 7L), ("memo.txt", "", 4L)], items.Select(item => (item.FILE_NAME, item.CSVバージョン, item.ファイルサイズ)));
            Assert.Equal("memo", File.ReadAllText(Path.Combine(folder, "memo.txt")));

            // once sent, the record keeps the names without their contents: nothing to write
            api.B0008_下書きデータ編集_添付ファイル削除(api.下書きID, "S1", "2026/12/01 10:00:00.000", "0987654321", "事業所B", "sent.pdf", "", "15", "訪問");
            var sent = JsonSerializer.Deserialize<SendDataInfo>(api.B0073_B0029実行(api.下書きID))!.SendDataItemInfoList;
            Assert.Equal(("sent.pdf", 0L), (Assert.Single(sent).FILE_NAME, sent[0].ファイルサイズ));
        }
        finally
        {
            api.B0073_添付ファイル出力先復元();
        }
    }

    [Fact]
    public void SendBatchesNeedTheScreensFolderAndTheirFiles()
    {
        var api = db.NativeAPI;
        // before the send screen: nothing is registered and nothing saved
        api.B0033_添付ファイル登録(Plan1, Base64("1.0,a\r\n"));
        // Before any screen is opened, saving returns -1.
        Assert.Equal(-1, api.B0035("", "0987654321", Plan1, ""));

        Open("/AP_SEND_01");
        // Opening the screen dropped the earlier registration, so the save finds no file and no
        // row is written.
        Assert.Throws<FileNotFoundException>(() => api.B0035("", "0987654321", Plan1, ""));
        Assert.Equal(0L, db.Scalar("SELECT COUNT(*) FROM SEND_DATA"));

        // an unknown draft deletes nothing else
        api.B0033_添付ファイル登録(Plan1, Base64("1.0,a\r\n"));
        api.B0035("", "0987654321", Plan1, "");
        api.B0052_下書き削除("999");
        Assert.Equal(1L, db.Scalar("SELECT COUNT(*) FROM SEND_DATA"));
    }

    [Fact]
    public void BulkSendScreensKeepOneFolderPerSendId()
    {
        var api = db.NativeAPI;
        // This call fails unless AP_SENDALL_02 has been opened.
        Assert.Throws<Exception>(() => api.B0043_添付ファイル登録("x"));

        Open("/AP_SENDALL_02");
        var temporary = api.B0043_一時ファイル作成(Plan1, Base64("1.0,a\r\n"));
        var registered = api.B0043_添付ファイル登録(temporary);
        Assert.Equal("1.0,a\r\n", File.ReadAllText(registered));
        // the page may name the file by the path it picked: only the copy in the work folder goes
        api.B0044(temporary);
        Assert.False(File.Exists(registered));
        Assert.True(File.Exists(temporary));

        Open("/AP_SENDALL_01");
        var file = api.B0042_添付ファイル登録("S1", api.B0042_一時ファイル作成(Plan1, Base64("1.0,b\r\n")));
        Assert.Equal(Path.Combine(AP_SENDALL_01Controller.GetWorkDirectory("S1"), Plan1), file);
        // Copies the S1 attachment into S2's folder and keeps the original.
        var copy = api.B0045_添付ファイル登録("S2", file);
        Assert.True(File.Exists(copy) && File.Exists(file));
        var unregistered = api.B0042_一時ファイル作成("memo.txt", Base64("memo"));
        // Removes the temporary files that were never registered.
        api.B0042_一時ファイル削除();
        Assert.False(File.Exists(unregistered));

        // Deletes only S1's folder, so S2's copy survives.
        api.一括送信_送信ID単位_ワークディレクトリ削除("S1");
        Assert.False(File.Exists(file));
        Assert.True(File.Exists(copy));

        // The full cleanup also removes the AP_SENDALL_02 temporary file.
        api.ワークディレクトリ削除();
        Assert.False(File.Exists(copy) || File.Exists(temporary));
    }

    [Fact]
    public void ListScreensShowTheRecordTheRequestNames()
    {
        db.Scalar("INSERT INTO RECEIVE_DATA (RECEIVE_ID, SEND_FROM_OFFICE_ID, RECEIVE_DATE) VALUES ('R1', '1234567890', '2026-12-01 10:00:00.000')");
        db.Scalar("INSERT INTO RECEIVE_ITEM_DATA VALUES ('1', 'R1', @name, NULL)", ("@name", Plan1));
        // With 受信ID, the model holds both the list and the named record with its items.
        var received = Open("/AP_RECEIVE_01", "受信ID=R1").Model;
        Assert.Equal("R1", Assert.Single((List<ReceiveDataInfo>)received["ReceiveDataInfoList"]).RECEIVE_ID);
        Assert.Equal(Plan1, Assert.Single(((ReceiveDataInfo)received["ReceiveDataInfo"]).ReceiveItemDataInfoList).FILE_NAME);

        Open("/AP_SEND_01");
        db.NativeAPI.B0033_添付ファイル登録(Plan1, Base64("1.0,a\r\n"));
        db.NativeAPI.B0035("", "0987654321", Plan1, "");
        // Setting SEND_DATE and RECEIVE_ID turns the draft into a sent record for the list.
        db.Scalar("UPDATE SEND_DATA SET SEND_DATE = DRAFT_TIME, RECEIVE_ID = 'S1'");
        var sent = Open("/AP_SEND_01", "送信ID=" + db.NativeAPI.下書きID).Model;
        Assert.Single((List<SendDataInfo>)sent["SendDataInfoList"]);
        Assert.Equal(Plan1, Assert.Single(((SendDataInfo)sent["SendDataInfo"]).SendDataItemInfoList).FILE_NAME);
        // Without 送信ID, no single record is put in the model.
        Assert.False(Open("/AP_SEND_01").Model.ContainsKey("SendDataInfo"));
    }
}
