/*
 * Tests page-facing services of the native API against a throwaway database: nested transactions,
 * logging under the page's logger with a stack of batch IDs, the clipboard batches and the link
 * handling of ErrorMessageBox. The transaction tests count SEND_DATA rows through Drafts to see
 * whether work was kept. The logging test installs its own NLog configuration of memory targets
 * and resets it in finally.
 */
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanAppCommon.batch;
using NLog;
using NLog.Targets;

namespace CarePlanApp.Tests;

/// <summary>
/// What pages call besides the batches: transactions, page logging, clipboard and the error dialog.
/// </summary>
public sealed class PageServiceTests : IDisposable
{
    private readonly TestDatabase db = new();

    public void Dispose() => db.Dispose();

    /// <summary>
    /// COUNT(*) comes back as a long, hence the cast.
    /// </summary>
    private long Drafts() => (long)db.Scalar("SELECT COUNT(*) FROM SEND_DATA")!;

    /// <summary>
    /// Registers an attachment and saves it through B0035, which adds one SEND_DATA row, as the
    /// committed case shows.
    /// </summary>
    private void SaveDraft()
    {
        db.NativeAPI.B0033_添付ファイル登録("note.pdf", Convert.ToBase64String(Encoding.UTF8.GetBytes("note")));
        db.NativeAPI.B0035("", "0987654321", "note.pdf", "");
    }

    [Fact]
    public void PageTransactionSpansCallsAndOnlyTheOutermostCommits()
    {
        UserInfo.Current = new UserInfo("user01", string.Empty);
        BaseController.InvokeRequest("/AP_SEND_01", new WebRequest());

        // rolled back: the draft saved inside is gone
        db.NativeAPI.BeginTransaction();
        SaveDraft();
        // Rollback discards the work, yet the transaction is still closed with EndTransaction.
        db.NativeAPI.Rollback();
        db.NativeAPI.EndTransaction();
        Assert.Equal(0L, Drafts());

        // ended without a commit: rolled back too
        db.NativeAPI.BeginTransaction();
        SaveDraft();
        // EndTransaction without a Commit at this level rolls the work back.
        db.NativeAPI.EndTransaction();
        Assert.Equal(0L, Drafts());

        db.NativeAPI.BeginTransaction();
        SaveDraft();
        db.NativeAPI.Commit();
        db.NativeAPI.EndTransaction();
        Assert.Equal(1L, Drafts());
    }

    [Fact]
    public void InnerCommitDoesNothingAndEndTransactionRollsBack()
    {
        var log = TestDatabase.Log;
        var callerInfo = CarePlanAppCommon.util.NLoggerEx.GetCallerInfo(log, 0);
        WebRequestContext.BeginTransaction(log, callerInfo);
        var inner = WebRequestContext.Current!.Duplicate();
        // The second BeginTransaction nests inside the first, and the insert below runs on the
        // connection they share.
        WebRequestContext.BeginTransaction(log, callerInfo);
        var connection = WebRequestContext.GetConnection(log, callerInfo);
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "INSERT INTO SEND_DATA (MESSAGES) VALUES ('x')";
            command.ExecuteNonQuery();
        }
        // This Commit is at the inner level, so nothing is committed yet.
        WebRequestContext.Commit(log, callerInfo);
        WebRequestContext.EndTransaction(log, callerInfo);
        // After the duplicate's Cleanup, the outer EndTransaction has no Commit at its level, so
        // the insert is rolled back and the count is 0.
        inner.Cleanup(log);
        WebRequestContext.EndTransaction(log, callerInfo);
        Assert.Equal(0L, Drafts());
    }

    [Fact]
    public void PageLogsUnderItsViewAndKeepsItsBatchIds()
    {
        // One target keeps logger, level and message; the other keeps the call site and its line
        // number.
        var memory = new MemoryTarget { Layout = "${logger}|${level}|${message}" };
        var callers = new MemoryTarget { Layout = "${callsite}:${callsite-linenumber}" };
        var config = new NLog.Config.LoggingConfiguration();
        config.AddRuleForAllLevels(memory);
        config.AddRuleForAllLevels(callers);
        LogManager.Configuration = config;
        try
        {
            // Batch IDs form a stack, and BatchEnd returns to the ID begun before.
            db.NativeAPI.BatchBegin("T1");
            db.NativeAPI.BatchBegin("T2");
            Assert.Equal("T2", db.NativeAPI.CurrentBatchId);
            db.NativeAPI.Warn("ページの警告");
            db.NativeAPI.BatchEnd();
            Assert.Equal("T1", db.NativeAPI.CurrentBatchId);
            // Page logging goes under the CarePlanApp.webapp logger, with START and END lines that
            // name the batch ID.
            Assert.Contains("CarePlanApp.webapp|Debug|START (T2)", memory.Logs);
            Assert.Contains("CarePlanApp.webapp|Warn|ページの警告", memory.Logs);
            Assert.Contains("CarePlanApp.webapp|Debug|END (T2)", memory.Logs);

            // a batch's log names the method and line that it was called from
            db.NativeAPI.B0020();
            // At least one logged call site must lie in B0020Batch and carry a line number other
            // than 0.
            Assert.Contains(callers.Logs, caller => caller.StartsWith("CarePlanApp.batch.B0020.B0020Batch.") && !caller.EndsWith(":0"));
        }
        finally
        {
            LogManager.Configuration = null;
        }
    }

    [Fact]
    public void ClipboardRoundTripsTextAndAnEmptyOneIsRefused()
    {
        db.NativeAPI.B0054_クリップボード設定("コピーした文字列");
        Assert.Equal("コピーした文字列", db.NativeAPI.B0055_クリップボード取得());
        db.NativeAPI.B0056_クリップボード初期化();
        // After B0056 clears the clipboard, reading it is refused rather than returning empty
        // text.
        Assert.Equal("ERR-0005-0013", Assert.Throws<BatchError>(() => db.NativeAPI.B0055_クリップボード取得()).Code);
    }

    [Fact]
    public void ErrorDialogTurnsOneAnchorIntoItsLink()
    {
        using var dialog = new ErrorMessageBox { Caption = "エラー", Message = "詳しくは<A href=\"https://localhost/help\">ヘルプ</A>を見てください。" };
        // The label and the link URL are private fields read by reflection, so these field names
        // must match the ones in ErrorMessageBox.
        var message = (LinkLabel)typeof(ErrorMessageBox).GetField("message", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(dialog)!;
        string Url() => (string)typeof(ErrorMessageBox).GetField("_linkURL", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(dialog)!;
        Assert.Equal("詳しくはヘルプを見てください。", message.Text);
        // The anchor tags are cut from the text and their inner text becomes the link. ヘルプ starts
        // at index 4, after the four characters of 詳しくは, and is 3 long.
        Assert.Equal((4, 3), (message.LinkArea.Start, message.LinkArea.Length));
        Assert.Equal("https://localhost/help", Url());

        // an anchor that is not well-formed stays text, with no link
        dialog.Message = "壊れた<A href=x>リンク</A>";
        // Setting Message parses it again. An href without quotes is not taken as an anchor, so
        // the text stays as given and the URL is cleared.
        Assert.Equal(("壊れた<A href=x>リンク</A>", 0, ""), (message.Text, message.LinkArea.Length, Url()));
    }
}
