/*
 * Checks message lookup and the file-name and version checks of AP_FC007 directly, without the web
 * layer. Tail is the shared part of a data file name after the kind and month, so names are built
 * as a kind and month such as PLAN1_202404 plus Tail. The send-combination and CSV-version tests
 * open a TestDatabase first, while the attach check and name parsing run without one.
 */
using System.Text;
using CarePlanApp.common;
using CarePlanAppCommon.batch;
using CarePlanAppCommon.util;

namespace CarePlanApp.Tests;

public class MessageAndFileCheckTests
{
    /// <summary>
    /// The fields in the order that ファイル名情報取得 returns them as 送信元事業所番号, 送信元サービスコード, 送信先事業所番号,
    /// 送信先サービスコード and 連番, followed by the .CSV extension.
    /// </summary>
    private const string Tail = "_1234567890_43_0987654321_15_001.CSV";

    [Fact]
    public void KnownErrorCodeHasMainAndSubMessageAndUnknownHasNone()
    {
        // GetErrorMessage takes the full ERR- code, while GetMessage also finds the code without
        // the prefix; BatchError's ErrorMessage is the main message.
        var message = MessageSource.GetErrorMessage("ERR-0005-0009");
        Assert.Equal("一度に送信できる件数(100件)を超えています。", message?.メインメッセージ);
        Assert.Equal("送信件数を100件以下にして、再度実行してください。", message?.サブメッセージ);
        Assert.Equal(message?.メインメッセージ, new BatchError("ERR-0005-0009").ErrorMessage);
        Assert.Equal(message?.メインメッセージ, MessageSource.GetMessage("0005-0009"));

        // An unknown code yields null from GetErrorMessage, but no text from GetMessage.
        Assert.Null(MessageSource.GetErrorMessage("ERR-9999-9999"));
        Assert.Equal(string.Empty, MessageSource.GetMessage("ERR-9999-9999"));
    }

    [Fact]
    public void AttachCheckAcceptsPartOfACombinationAndRefusesAnUnknownCsv()
    {
        // At attach time one kind of a combination is enough, and a non-CSV file passes with an
        // empty version. A kind in no combination, or a known kind with version 9.9, gives 1.
        Assert.Equal("0", AP_FC007.添付時組み合わせチェック(["RESULT_202404" + Tail, "note.pdf"], ["1.0", ""], false));
        Assert.Equal("1", AP_FC007.添付時組み合わせチェック(["OTHER_202404" + Tail], ["1.0"], false));
        Assert.Equal("1", AP_FC007.添付時組み合わせチェック(["PLAN1_202404" + Tail], ["9.9"], false));
    }

    [Fact]
    public void SendCheckAcceptsAWholeCombinationOnly()
    {
        using var db = new TestDatabase();
        // PLAN1, PLAN2 and RESULT for the same month make a whole combination, and the attachment
        // rides along.
        Assert.Equal("0", AP_FC007.送信データ組み合わせチェック(["PLAN1_202404" + Tail, "PLAN2_202404" + Tail, "RESULT_202404" + Tail, "note.pdf"], ["1.0", "1.0", "1.0", ""]));

        // a missing companion, a kind twice, a combination that is not defined
        void Refused(string[] names) => Assert.Equal("ERR-0005-0011", Assert.Throws<BatchError>(() => AP_FC007.送信データ組み合わせチェック(names, names.Select(_ => "1.0").ToArray())).Code);
        Refused(["PLAN1_202404" + Tail]);
        Refused(["PLAN1_202404" + Tail, "PLAN2_202404" + Tail, "PLAN2_202405" + Tail]);
        Refused(["RESULT_202404" + Tail]);
        Refused(["OTHER_202404" + Tail]);
    }

    [Fact]
    public void FileNameInformationComesFromTheNamedGroups()
    {
        // Names that do not match are skipped, and the kind matches regardless of case, as the
        // lower-case result_ shows.
        var info = AP_FC007.ファイル名情報取得(["note.pdf", "result_202404" + Tail])!;
        Assert.Equal(("202404", "1234567890", "43", "0987654321", "15", "001", "実績"),
            (info.提供年月, info.送信元事業所番号, info.送信元サービスコード, info.送信先事業所番号, info.送信先サービスコード, info.連番, info.リレーション種別));
        Assert.Null(AP_FC007.ファイル名情報取得(["note.pdf"]));
    }

    [Fact]
    public void CsvVersionIsTheFirstFieldOfAShiftJisFirstLine()
    {
        using var db = new TestDatabase();
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        string Write(string name, byte[] bytes)
        {
            File.WriteAllBytes(Path.Combine(dir, name), bytes);
            return Path.Combine(dir, name);
        }
        // Code page 932 comes from CodePagesEncodingProvider, since .NET Core builds in only a few
        // encodings.
        var shiftJis = CodePagesEncodingProvider.Instance.GetEncoding(932)!;

        Assert.Equal("1.0", AP_FC007.CSVバージョン取得(Write("a.csv", shiftJis.GetBytes("1.0,計画書\r\n2行目,x\r\n"))));
        // A non-CSV file gives null whatever its bytes are.
        Assert.Null(AP_FC007.CSVバージョン取得(Write("a.pdf", new byte[] { 0xA0 })));
        // Both a malformed first line and an empty first field are refused with ERR-0004-0015.
        Assert.Equal("ERR-0004-0015", Assert.Throws<BatchError>(() => AP_FC007.CSVバージョン取得(Write("b.csv", new byte[] { 0x31, 0xA0, 0x0D, 0x0A }))).Code);
        Assert.Equal("ERR-0004-0015", Assert.Throws<BatchError>(() => AP_FC007.CSVバージョン取得(Write("c.csv", Encoding.ASCII.GetBytes(",x\r\n")))).Code);
        Directory.Delete(dir, true);
    }
}
