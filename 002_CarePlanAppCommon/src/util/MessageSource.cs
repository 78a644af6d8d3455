/*
 * Loads three message catalogs (errors, warnings and notices) from tab-separated text files
 * embedded in the assembly, and looks entries up by code. Each list constructor opens its
 * resource, passes it through ReadLines to rejoin quoted fields that span lines, parses the rows
 * with TinyCsvParser through a column mapping, and fills a dictionary keyed by code or message ID.
 * The lists are built in static initializers, so the files are read once when MessageSource is
 * first used, and a missing resource then surfaces as a type initialization failure. GetMessage
 * routes a code to a catalog by its prefix and returns only the text.
 */
using System.Reflection;
using System.Text;

using TinyCsvParser;
using TinyCsvParser.Mapping;

namespace CarePlanAppCommon.util
{
    public static class MessageSource
    {

        /// <summary>
        /// エラーコードからメッセージを取得する
        /// </summary>
        /// <param name="code">エラーコード</param>
        /// <returns>メッセージ</returns>
        public static string GetMessage(string code)
        {
            // The null-conditional checks let a null code fall through to the last branch, where
            // it is looked up as plain "ERR-".
            if (code?.StartsWith("ERR-") ?? false)
            {
                // A known prefix with an unknown code yields an empty string, not an exception.
                return ERR[code]?.メインメッセージ ?? string.Empty;
            }
            else if (code?.StartsWith("WRN-") ?? false)
            {
                return WRN[code]?.メッセージ ?? string.Empty;
            }
            else if (code?.StartsWith("INF-") ?? false)
            {
                return INF[code]?.メッセージ ?? string.Empty;
            }
            else
            {
                // Codes without a known prefix are taken as bare error numbers: "0012" is looked
                // up as "ERR-0012".
                var error = ERR["ERR-" + code];
                if (error != null)
                {
                    return error.メインメッセージ;
                }
            }
            return string.Empty;
        }

        /// <summary>エラーメッセージを取得</summary>
        /// <param name="code">エラーコード</param>
        /// <returns>エラーメッセージ</returns>
        public static ErrorMessage GetErrorMessage(string code)
        {
            // Same prefix rule as GetMessage; the result is the indexer's, which is null for
            // unknown or null codes.
            if (code?.StartsWith("ERR-") ?? false)
            {
                return ERR[code];
            }
            return ERR["ERR-" + code];
        }

        /// <summary>警告メッセージを取得</summary>
        /// <returns>警告メッセージ</returns>
        public static WarnMessage GetWarnMessage(string code)
        {
            // Warning and notice IDs are looked up exactly as given, with no prefix added.
            return WRN[code];
        }

        /// <summary>通知メッセージを取得</summary>
        /// <returns>通知メッセージ</returns>
        public static InfMessage GetInfMessage(string code)
        {
            return INF[code];
        }

        /// <summary>エラーメッセージ一覧</summary>
        public static ErrorList ERR { get; private set; } = new();
        /// <summary>警告メッセージ一覧</summary>
        public static WarnList WRN { get; private set; } = new();
        /// <summary>通知メッセージ一覧</summary>
        public static InfList INF { get; private set; } = new();

        #region List
        /// <summary>
        /// エラーメッセージ一覧
        /// </summary>
        public class ErrorList
        {
            /// <summary>
            /// Keyed by the error code column; only the constructor fills it.
            /// </summary>
            readonly Dictionary<string, ErrorMessage> エラーコードMap = [];
            protected internal ErrorList()
            {
                // The name is the root namespace, folder and file name; if no resource matches,
                // the stream is null and ReadLines throws.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"{nameof(CarePlanAppCommon)}.util.エラーコードメッセージ一覧.txt")!)
                {
                    // Fields are split on tab characters and each row is mapped to ErrorMessage by
                    // column position.
                    var parser = new CsvParser<ErrorMessage>(new CsvParserOptions(false, '\t'), new ErrorMessageMapping());
                    // Records are split on Environment.NewLine, the separator AppendLine writes in
                    // ReadLines, while lines joined inside a quoted field use a bare \n; where
                    // NewLine is \r\n, such a field therefore stays within one record.
                    foreach (var f in parser.ReadFromString(new(new[] { Environment.NewLine }), ReadLines(stream)).ToList())
                    {
                        var value = f.Result;
                        // Assigning through the indexer means a repeated code keeps the last row
                        // read.
                        エラーコードMap[value.エラーコード] = value;
                    }
                }
            }
            /// <summary>エラーメッセージを取得</summary>
            /// <param name="エラーコード">エラーコード</param>
            /// <returns>メッセージ情報</returns>
            public ErrorMessage? this[string? エラーコード] => エラーコード is not null && エラーコードMap.TryGetValue(エラーコード, out var info) ? info : null;
        }
        /// <summary>
        /// 警告メッセージ一覧
        /// </summary>
        public class WarnList
        {
            /// <summary>
            /// Keyed by message ID; only the constructor fills it.
            /// </summary>
            readonly Dictionary<string, WarnMessage> WarnメッセージMap = [];
            protected internal WarnList()
            {
                // Same loading steps as ErrorList, from the warning catalog resource, with a
                // repeated ID keeping the last row.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"{nameof(CarePlanAppCommon)}.util.画面表示メッセージ一覧_WRN.txt")!)
                {
                    var parser = new CsvParser<WarnMessage>(new CsvParserOptions(false, '\t'), new WarnMessageMapping());
                    foreach (var f in parser.ReadFromString(new(new[] { Environment.NewLine }), ReadLines(stream)).ToList())
                    {
                        var value = f.Result;
                        WarnメッセージMap[value.メッセージID] = value;
                    }
                }
            }
            /// <summary>警告メッセージを取得</summary>
            /// <param name="メッセージID">画面ID_メッセージID</param>
            /// <returns>メッセージ情報</returns>
            public WarnMessage? this[string? メッセージID] => メッセージID is not null && WarnメッセージMap.TryGetValue(メッセージID, out var info) ? info : null;
        }
        /// <summary>
        /// 通知メッセージ一覧
        /// </summary>
        public class InfList
        {
            readonly Dictionary<string, InfMessage> InfメッセージMap = [];
            protected internal InfList()
            {
                // Same loading steps as ErrorList, from the notice catalog resource, with a
                // repeated ID keeping the last row.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"{nameof(CarePlanAppCommon)}.util.画面表示メッセージ一覧_INF.txt")!)
                {
                    var parser = new CsvParser<InfMessage>(new CsvParserOptions(false, '\t'), new InfMessageMapping());
                    foreach (var f in parser.ReadFromString(new(new[] { Environment.NewLine }), ReadLines(stream)).ToList())
                    {
                        var value = f.Result;
                        InfメッセージMap[value.メッセージID] = value;
                    }
                }
            }
            /// <summary>通知メッセージを取得</summary>
            /// <param name="メッセージID">画面ID_メッセージID</param>
            /// <returns>メッセージ情報</returns>
            public InfMessage? this[string? メッセージID] => メッセージID is not null && InfメッセージMap.TryGetValue(メッセージID, out var info) ? info : null;
        }
        #endregion
        #region BaseMessage
        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public class ErrorMessage
        {
            /// <summary>
            /// エラーメッセージ
            /// </summary>
            public ErrorMessage() { }
            public int No { get; set; }
            public string 処理内容 { get; set; } = string.Empty;
            public string エラー内容 { get; set; } = string.Empty;
            public string エラー項目番号 { get; set; } = string.Empty;
            public string エラー番号 { get; set; } = string.Empty;
            public string エラーコード { get; set; } = string.Empty;
            public string メインメッセージ { get; set; } = string.Empty;
            public string サブメッセージ { get; set; } = string.Empty;
            public string 備考_補足情報 { get; set; } = string.Empty;
        }
        /// <summary>
        /// エラーメッセージのマッピング定義
        /// </summary>
        class ErrorMessageMapping : CsvMapping<ErrorMessage>
        {
            public ErrorMessageMapping()
            {
                // Indexes are zero-based tab-separated column positions, and skipped numbers are
                // columns never read; column 14 supplies the error code used as the dictionary key
                // and column 18 the main message GetMessage returns.
                MapProperty(0, x => x.No);
                MapProperty(1, x => x.処理内容);
                MapProperty(5, x => x.エラー内容);
                MapProperty(9, x => x.エラー項目番号);
                MapProperty(12, x => x.エラー番号);
                MapProperty(14, x => x.エラーコード);
                MapProperty(18, x => x.メインメッセージ);
                MapProperty(24, x => x.サブメッセージ);
                MapProperty(35, x => x.備考_補足情報);
            }
        }
        /// <summary>
        /// 警告メッセージ
        /// </summary>
        public class WarnMessage
        {
            /// <summary>
            /// 警告メッセージ
            /// </summary>
            public WarnMessage() { }
            public int No { get; set; }
            public string 区分 { get; set; } = string.Empty;
            public string 処理内容 { get; set; } = string.Empty;
            public string メッセージ項目番号 { get; set; } = string.Empty;
            public string メッセージ番号 { get; set; } = string.Empty;
            public string メッセージID { get; set; } = string.Empty;
            public string メッセージ { get; set; } = string.Empty;
            public string 画面 { get; set; } = string.Empty;
            public string メッセージ発生条件 { get; set; } = string.Empty;
            public string 備考 { get; set; } = string.Empty;
        }
        /// <summary>
        /// 警告メッセージのマッピング定義
        /// </summary>
        class WarnMessageMapping : CsvMapping<WarnMessage>
        {
            public WarnMessageMapping()
            {
                // Column 21 supplies the message ID used as the dictionary key and column 25 the
                // text GetMessage returns.
                MapProperty(0, x => x.No);
                MapProperty(1, x => x.区分);
                MapProperty(6, x => x.処理内容);
                MapProperty(15, x => x.メッセージ項目番号);
                MapProperty(18, x => x.メッセージ番号);
                MapProperty(21, x => x.メッセージID);
                MapProperty(25, x => x.メッセージ);
                MapProperty(41, x => x.画面);
                MapProperty(46, x => x.メッセージ発生条件);
                MapProperty(59, x => x.備考);
            }
        }
        /// <summary>
        /// 通知メッセージ
        /// </summary>
        public class InfMessage
        {
            /// <summary>
            /// 通知メッセージ
            /// </summary>
            public InfMessage() { }
            public int No { get; set; }
            public string 区分 { get; set; } = string.Empty;
            public string 処理内容 { get; set; } = string.Empty;
            public string メッセージ項目番号 { get; set; } = string.Empty;
            public string メッセージ番号 { get; set; } = string.Empty;
            public string メッセージID { get; set; } = string.Empty;
            public string メッセージ { get; set; } = string.Empty;
            public string 画面 { get; set; } = string.Empty;
            public string メッセージ発生条件 { get; set; } = string.Empty;
            public string 備考 { get; set; } = string.Empty;
        }
        /// <summary>
        /// 通知メッセージのマッピング定義
        /// </summary>
        class InfMessageMapping : CsvMapping<InfMessage>
        {
            public InfMessageMapping()
            {
                // Uses the same column positions as WarnMessageMapping, so both catalogs share one
                // layout.
                MapProperty(0, x => x.No);
                MapProperty(1, x => x.区分);
                MapProperty(6, x => x.処理内容);
                MapProperty(15, x => x.メッセージ項目番号);
                MapProperty(18, x => x.メッセージ番号);
                MapProperty(21, x => x.メッセージID);
                MapProperty(25, x => x.メッセージ);
                MapProperty(41, x => x.画面);
                MapProperty(46, x => x.メッセージ発生条件);
                MapProperty(59, x => x.備考);
            }
        }
        #endregion
        /// <summary>
        /// ストリームからCSVを読む。
        /// ダブルクォーテーションを含んで改行されているかを判定して、安全にCSV文字列を読み取る
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private static string ReadLines(Stream stream)
        {
            // A null stream here comes from a resource name that matched nothing.
            if (stream == null)
            {
                throw new Exception("message define not found.");
            }

            StringBuilder csv = new();
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                var textLine = new StringBuilder();
                while (!reader.EndOfStream)
                {
                    // ReadLine drops the line terminator, so a separator is added back below.
                    string line = reader.ReadLine() ?? string.Empty;
                    textLine.Append(line);
                    if (textLine.ToString().Count(c => c == '\"') % 2 == 1)
                    {
                        textLine.Append("\n");
                    }
                    else
                    {
                        // With an even count the record is complete, so it is written with a line
                        // separator and the buffer starts over.
                        csv.AppendLine(textLine.ToString());
                        textLine.Clear();
                    }
                }
            }
            // A record whose quote is still open at the end of the stream stays in the buffer and
            // is not returned.
            return csv.ToString();
        }
    }
}
