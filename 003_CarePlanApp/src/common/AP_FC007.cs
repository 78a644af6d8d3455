/*
 * Checks attached or sent files against a definition resource embedded under this class's full
 * name. That resource is a JSON array whose entries list target versions, file definitions (name
 * regex, file type, relation type) and allowed combinations of relation types. ファイル定義取得 maps a
 * file name and an optional CSV version to a definition and its regex match, and both combination
 * checks and ファイル名情報取得 go through it. CSVバージョン取得 validates the bytes of a file's first line,
 * decodes it as Shift-JIS and takes its first field. AP_FC008 rejects messages longer than 1000
 * characters.
 */
using System.CodeDom.Compiler;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Reflection;
using CarePlanApp.web;
using CarePlanAppCommon.batch;
using CarePlanApp.util;
using CarePlanAppAPI;
using static System.Net.WebRequestMethods;
using System.Text;
using System.Data.SQLite;
using System.Configuration.Assemblies;
using System.Web;
using static System.Windows.Forms.DataFormats;
using System.Text.RegularExpressions;
using System.Text.Encodings.Web;
using NLog;
using System.Media;
using static CarePlanAppCommon.util.NLoggerEx;
using TinyCsvParser;
using TinyCsvParser.Mapping;

namespace CarePlanApp.common
{
    /// <summary>
    /// AP_FC007(コンポーネントAPI) - 送信データチェックモジュール
    /// </summary>
    public static class AP_FC007
    {
        // CarePlanApp.common.AP_FC007
        private static readonly ILogger log = NLogAdapter.GetCurrentClassLogger();

        /// <summary>
        /// This is parsed once, when the class is first used, and every lookup and combination
        /// check reads this same document.
        /// </summary>
        private static readonly JsonDocument csvfile_format =
            JsonDocument.Parse(Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(AP_FC007).FullName ?? string.Empty) ?? new MemoryStream());


        /// <summary>
        /// Holds the parts of a file name taken from the named groups of the matching pattern; a
        /// part without a group stays empty.
        /// </summary>
        public class ファイル名情報
        {
            public string 提供年月 { get; set; } = string.Empty;

            public string 送信元事業所番号 { get; set; } = string.Empty;

            public string 送信元サービスコード { get; set; } = string.Empty;

            public string 送信先事業所番号 { get; set; } = string.Empty;

            public string 送信先サービスコード { get; set; } = string.Empty;

            public string 連番 { get; set; } = string.Empty;

            public string リレーション種別 { get; set; } = string.Empty;
        }

        /// <summary>
        /// 添付時組み合わせチェック
        /// </summary>
        /// <param name="ファイル名"></param>
        /// <param name="CSVバージョン"></param>
        /// <returns></returns>
        public static string 添付時組み合わせチェック(string[] ファイル名, string[] CSVバージョン, bool CSVファイルのみチェックフラグ)
        {
            //入力ファイルのリレーション種別  一度でもappendしたら、それ以降は同一組み合わせ定義かチェック
            var 入力ファイルのリレーション種別 = new HashSet<string>();

            // CSVバージョン is indexed in step with ファイル名, so it needs at least as many entries.
            for (var i = 0; i < ファイル名.Length; i++)
            {
                var ファイル = ファイル名[i];
                JsonElement マッチしたファイル定義;
                // A .CSV name with no matching definition fails the whole check with "1". A
                // non-CSV name is skipped when CSVファイルのみチェックフラグ is set or when no definition
                // matches it. Otherwise its relation type is collected just like a CSV's.
                if (ファイル.EndsWith(".CSV", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!ファイル定義取得(ファイル, CSVバージョン[i], out マッチしたファイル定義, out _))
                    {
                        return "1";
                    }
                }
                else if (CSVファイルのみチェックフラグ || !ファイル定義取得(ファイル, CSVバージョン[i], out マッチしたファイル定義, out _))
                {
                    continue;
                }

                var リレーション種別 = マッチしたファイル定義.GetProperty("リレーション種別").ToString();
                入力ファイルのリレーション種別.Add(リレーション種別);
            }

            // Returns "0" as soon as one combination in any entry contains every collected
            // relation type, so the input may be a subset. For example, inputs {A, B} pass against
            // a combination [A, B, C]. With nothing collected, All is true, so the first
            // combination seen gives "0".
            var root = csvfile_format.RootElement;
            var jsonElements = root.EnumerateArray();

            foreach (var ファイル定義 in jsonElements)
            {
                foreach (var 組み合わせ定義 in ファイル定義.GetProperty("組み合わせ定義").EnumerateArray())
                {
                    var 組み合わせ定義上の全リレーション種別 = new HashSet<string>();
                    組み合わせ定義.EnumerateArray().All((リレーション種別) =>
                        組み合わせ定義上の全リレーション種別.Add(リレーション種別.ToString()));
                    if (入力ファイルのリレーション種別.All(入力ファイルのリレーション種別 =>
                             組み合わせ定義上の全リレーション種別.Contains(入力ファイルのリレーション種別)))
                    {
                        return "0";
                    }
                }
            }

            // Reached when no combination covered the collected relation types.
            return "1";
        }

        /// <summary>
        /// 送信データ組み合わせチェック
        /// </summary>
        /// <param name="ファイル名"></param>
        /// <param name="CSVバージョン"></param>
        /// <returns></returns>
        public static string 送信データ組み合わせチェック(string[] ファイル名, string[] CSVバージョン)
        {
            // 入力ファイルのリレーション種別  一度でもappendしたら、それ以降は同一組み合わせ定義かチェック
            var 入力ファイルのリレーション種別集合 = new HashSet<string>();
            var 入力ファイルのファイル種別集合 = new HashSet<string>();

            for (var i = 0; i < ファイル名.Length; i++)
            {
                string ファイル = ファイル名[i];
                // Only .CSV names take part here; other names are ignored entirely.
                if (!ファイル.EndsWith(".CSV", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                // Unlike the attach check, an unmatched CSV or a second file of an already seen
                // file type throws instead of returning a code. Every failure here uses
                // ERR-0005-0011, and the reason appears only in the log.
                if (!ファイル定義取得(ファイル, CSVバージョン[i], out var マッチしたファイル定義, out _))
                {
                    log.Error($"ファイル定義が存在しません。ファイル名={ファイル}, CSVバージョン={CSVバージョン[i]}");
                    throw new BatchError("ERR-0005-0011");
                }

                var リレーション種別 = マッチしたファイル定義.GetProperty("リレーション種別").ToString();
                var ファイル種別 = マッチしたファイル定義.GetProperty("ファイル種別").ToString();
                入力ファイルのリレーション種別集合.Add(リレーション種別);
                if (入力ファイルのファイル種別集合.Contains(ファイル種別))
                {
                    log.Error($"ファイルが重複しています。ファイル名={ファイル}, CSVバージョン={CSVバージョン[i]}, 重複したファイル種別={ファイル種別}");
                    throw new BatchError("ERR-0005-0011");
                }
                入力ファイルのファイル種別集合.Add(ファイル種別);
            }

            // A set with no CSV among the inputs counts as a pass.
            if (入力ファイルのリレーション種別集合.Count == 0)
            {
                return "0";
            }

            // Maps each input relation type to every file type the resource defines for it, across
            // all entries regardless of 対象バージョン. Definitions that lack either property are
            // skipped.
            var リレーション種別毎ファイル種別集合 = new Dictionary<string, HashSet<string>>();
            var root = csvfile_format.RootElement;
            var jsonElements = root.EnumerateArray();
            foreach (var ファイル定義 in jsonElements)
            {
                var jsonElements2 = ファイル定義.GetProperty("ファイル定義").EnumerateArray();
                foreach (var file in jsonElements2)
                {
                    if (file.TryGetProperty("ファイル種別", out var value2))
                    {
                        var ファイル定義上のファイル種別 = value2.ToString();
                        if (file.TryGetProperty("リレーション種別", out var value3))
                        {
                            var ファイル定義上のリレーション種別 = value3.ToString();
                            if (入力ファイルのリレーション種別集合.Contains(ファイル定義上のリレーション種別))
                            {
                                if (!リレーション種別毎ファイル種別集合.TryGetValue(ファイル定義上のリレーション種別, out var ファイル定義上の全ファイル種別))
                                    リレーション種別毎ファイル種別集合[ファイル定義上のリレーション種別] = ファイル定義上の全ファイル種別 = new HashSet<string>();
                                ファイル定義上の全ファイル種別.Add(ファイル定義上のファイル種別);
                            }
                        }
                    }
                }
            }

            foreach (var ファイル定義上の全ファイル種別 in リレーション種別毎ファイル種別集合)
            {
                // Every file type defined for a relation type in the input must also be present.
                // For example, if relation type R defines types X and Y and only X is sent, this
                // throws the "missing file" error.
                if (!ファイル定義上の全ファイル種別.Value.All(ファイル定義上のファイル種別 => 入力ファイルのファイル種別集合.Contains(ファイル定義上のファイル種別)))
                {
                    log.Error($"ファイルが不足しています。リレーション種別={ファイル定義上の全ファイル種別.Key}, 入力ファイルのファイル種別=[{String.Join(", ", 入力ファイルのファイル種別集合)}]");
                    throw new BatchError("ERR-0005-0011");
                }
            }

            foreach (var ファイル定義 in jsonElements)
            {
                var 組み合わせ定義s = ファイル定義.GetProperty("組み合わせ定義").EnumerateArray();
                foreach (var 組み合わせ定義 in 組み合わせ定義s)
                {
                    var 組み合わせ定義上のリレーション種別集合 = new HashSet<string>();
                    組み合わせ定義.EnumerateArray().All((リレーション種別) => 組み合わせ定義上のリレーション種別集合.Add(リレーション種別.ToString()));
                    // This needs an exact match: both sets have the same size and no input type
                    // lies outside the combination. So inputs {A} fail against a combination [A,
                    // B] here, although they pass the attach check.
                    if (入力ファイルのリレーション種別集合.Count == 組み合わせ定義上のリレーション種別集合.Count && !入力ファイルのリレーション種別集合.Except(組み合わせ定義上のリレーション種別集合).Any())
                    {
                        return "0";
                    }
                }
            }

            // Reached when no combination equals the input relation types.
            log.Error($"組み合わせ定義が見つかりません。リレーション種別=[{String.Join(", ", 入力ファイルのリレーション種別集合)}]");

            throw new BatchError("ERR-0005-0011");
        }

        /// <summary>
        /// ファイル名情報取得
        /// </summary>
        /// <param name="ファイル名"></param>
        /// <returns></returns>
        public static ファイル名情報? ファイル名情報取得(string[] ファイル名)
        {
            // Names are matched with no version filter. The last matching name is kept, unless a
            // name matches a pattern that declares a 提供年月 or 対象年月 group, which ends the search at
            // that name.
            JsonElement マッチしたファイル定義 = default;
            Match? マッチしたファイル名情報取得結果 = null;
            foreach (var ファイル in ファイル名)
            {
                if (ファイル定義取得(ファイル, null, out var ファイル定義, out var ファイル名情報取得結果))
                {
                    マッチしたファイル定義 = ファイル定義;
                    マッチしたファイル名情報取得結果 = ファイル名情報取得結果;
                    // ContainsKey tests whether the pattern declares the group, not whether the
                    // group captured anything.
                    if (ファイル名情報取得結果.Groups.ContainsKey("提供年月") ||
                        ファイル名情報取得結果.Groups.ContainsKey("対象年月"))
                    {
                        break;
                    }
                }
            }

            // Reached when no name matched any definition.
            if (マッチしたファイル名情報取得結果 == null)
            {
                return null;
            }

            string リレーション種別 = string.Empty;
            {
                if (マッチしたファイル定義.TryGetProperty("リレーション種別", out var value))
                {
                    リレーション種別 = value.ToString();
                }
            }

            // A group absent from the pattern falls through to the next choice or to an empty
            // string. A declared group that captured nothing yields its empty Value, so 対象年月 is
            // used only when the pattern has no 提供年月 group.
            return new()
            {
                提供年月 = マッチしたファイル名情報取得結果.Groups.GetValueOrDefault("提供年月")?.Value ?? マッチしたファイル名情報取得結果.Groups.GetValueOrDefault("対象年月")?.Value ?? string.Empty,
                送信元事業所番号 = マッチしたファイル名情報取得結果.Groups.GetValueOrDefault("送信元事業所番号")?.Value ?? string.Empty,
                送信元サービスコード = マッチしたファイル名情報取得結果.Groups.GetValueOrDefault("送信元サービスコード")?.Value ?? string.Empty,
                送信先事業所番号 = マッチしたファイル名情報取得結果.Groups.GetValueOrDefault("送信先事業所番号")?.Value ?? string.Empty,
                送信先サービスコード = マッチしたファイル名情報取得結果.Groups.GetValueOrDefault("送信先サービスコード")?.Value ?? string.Empty,
                連番 = マッチしたファイル名情報取得結果.Groups.GetValueOrDefault("連番")?.Value ?? string.Empty,
                リレーション種別 = リレーション種別
            };
        }

        /// <summary>
        /// ファイル定義取得Json情報取得
        /// Matchが見つかったらそのJsonElementを返す
        /// </summary>
        /// <param name="ファイル名"></param>
        /// <returns></returns>
        private static bool ファイル定義取得(string ファイル名, string? CSVバージョン, out JsonElement マッチしたファイル定義, [NotNullWhen(true)] out Match? マッチしたファイル名情報)
        {
            // Patterns are tested against the upper-case name, so letters in a pattern must be
            // upper case to match, and .csv and .CSV are treated alike.
            ファイル名 = ファイル名.ToUpperInvariant();
            {
                var root = csvfile_format.RootElement;
                var jsonElements = root.EnumerateArray();

                // A null or empty version accepts any entry whose 対象バージョン list is non-empty;
                // otherwise one listed version must equal it as a string. An entry with an empty
                // list never matches, because Any over no elements is false.
                foreach (var def in jsonElements.Where(def => def.GetProperty("対象バージョン")
                                                          .EnumerateArray()
                                                          .Any(対象バージョン => string.IsNullOrEmpty(CSVバージョン) ||
                                                                             対象バージョン.ToString() == CSVバージョン)))
                {
                    var root2 = def.GetProperty("ファイル定義");
                    var file_definitions = root2.EnumerateArray();

                    foreach (var file_definition in file_definitions)
                    {
                        var ファイル名パターン = file_definition.GetProperty("ファイル名パターン").ToString();
                        // The pattern is anchored at both ends, so the whole name must match. A
                        // new Regex is built for each definition on each call.
                        var regex = new Regex("^" + ファイル名パターン + "$");
                        var match = regex.Match(ファイル名);

                        // Entries and definitions are tried in resource order and the first match
                        // wins, so overlapping patterns resolve by position.
                        if (match.Success)
                        {
                            マッチしたファイル定義 = file_definition;
                            マッチしたファイル名情報 = match;
                            return true;
                        }
                    }
                }
            }

            マッチしたファイル定義 = default;
            マッチしたファイル名情報 = default;
            return false;
        }

        /// <summary>
        /// CSVに記述されているCSVバージョン番号を取得する
        /// </summary>
        /// <param name="ファイル"></param>
        /// <returns></returns>
        /// <exception cref="BatchError"></exception>
        public static string? CSVバージョン取得(string ファイル)
        {
            // A non-CSV name has no version and returns null rather than throwing.
            if (!ファイル.EndsWith(".CSV", StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }

            string? CSVバージョン = null;
            try
            {
                using var file = new FileStream(ファイル, System.IO.FileMode.Open, FileAccess.Read);

                // There is no header row; fields are split on commas and only field 0 is mapped.
                var csvParserOptions = new CsvParserOptions(false, ',');
                var csv = new CsvParser<CSVRecord>(csvParserOptions, new CSVRecord.Mapping());
                // Only the first line is parsed. FirstOrDefault with ?. turns a missing row or a
                // missing result into null. For example, a first line of "1.0,ABC" gives "1.0".
                CSVバージョン = csv.ReadFromString(new CsvReaderOptions(Array.Empty<string>()),
                        文字コードチェック_一行読み込み(file))
                    .FirstOrDefault()
                    ?.Result
                    ?.CSVバージョン;
            }
            catch (Exception ex)
            {
                // Open, encoding and parse errors are only logged here; the version then stays
                // null and is reported below as ERR-0004-0015.
                log.Error(ex);
            }

            // An empty first field is treated the same as a failure.
            if (string.IsNullOrEmpty(CSVバージョン))
            {
                throw new BatchError("ERR-0004-0015");
            }

            return CSVバージョン;
        }

        /// <summary>
        /// CSV 1レコード分を文字コードのみチェック
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        /// <exception cref="System.InsufficientMemoryException"></exception>
        private static unsafe string 文字コードチェック_一行読み込み(Stream stream)
        {
            // Collects the bytes of the first line, without its line break, checking each byte
            // before the whole line is decoded as Shift-JIS.
            MemoryStream ms = new();

            int value;
            while ((value = stream.ReadByte()) != -1)
            {
                var x = (byte)value;
                // CR followed by LF ends the line. A CR followed by any other byte steps back one
                // byte, so that byte is read next, and the CR itself falls through and is kept as
                // data. Seek needs a seekable stream, which the FileStream from CSVバージョン取得 is.
                if (x == 0x0D) // CR : 改行だったら読み込み終了
                {
                    var y = stream.ReadByte();
                    if (y == 0x0A) // LF : CR+LF
                    {
                        break;
                    }

                    if (y != -1)
                    {
                        stream.Seek(-1, SeekOrigin.Current);
                    }
                }
                else if (x == 0x0A) // LF : 改行だったら読み込み終了
                {
                    break;
                }

                // A byte outside every isleadbyte range, such as 0x80 or 0xFD, throws. A byte in
                // an ismbblead range must be followed by one that passes ismbbtrail, and then both
                // are written.
                if (isleadbyte(x)) // リードバイトだったら
                {
                    if (ismbblead(x))
                    {
                        ms.WriteByte(x);
                        // At end of stream ReadByte gives -1, which this cast turns into 0xFF.
                        // That fails ismbbtrail, so a line cut off after a lead byte throws.
                        x = (byte)stream.ReadByte();
                        if (!ismbbtrail(x))
                        {
                            throw new Exception("invalid encoding.");
                        }
                    }
                }
                else
                {
                    throw new Exception("invalid encoding.");
                }

                ms.WriteByte(x);
            }

            // TryGetBuffer exposes the stream's internal array, which can be longer than the data,
            // so only the first ms.Length bytes are decoded.
            if (!ms.TryGetBuffer(out var segment)) throw new InsufficientMemoryException();
            // Pins the buffer so its address can be passed to the pointer overload of GetString.
            fixed (byte* ptr = &MemoryMarshal.GetReference(segment.AsSpan()))
            {
                return CodePagesEncodingProvider.Instance
                    .GetEncoding("shift-jis")!
                    .GetString(ptr, (int)ms.Length);
            }
        }

        /// <summary>
        /// Bytes from 0x00 to 0x7F and from 0xA1 to 0xDF are kept as single bytes. The other two
        /// ranges also pass ismbblead and begin a two-byte pair.
        /// </summary>
        private static bool isleadbyte(byte b)
        {
            return ('\x00' <= b && b <= '\x7f') ||
                   ('\x81' <= b && b <= '\x9f') ||
                   ('\xa1' <= b && b <= '\xdf') ||
                   ('\xe0' <= b && b <= '\xfc');
        }

        private static bool ismbblead(byte b)
        {
            return ('\x81' <= b && b <= '\x9f') ||
                   ('\xe0' <= b && b <= '\xfc');
        }

        /// <summary>
        /// Checked on the byte after a lead byte; 0x7F and 0xFD to 0xFF are rejected.
        /// </summary>
        private static bool ismbbtrail(byte b)
        {
            return ('\x40' <= b && b <= '\x7e') ||
                   ('\x80' <= b && b <= '\xfc');
        }

        /// <summary>
        /// Maps the first CSV column to CSVバージョン.
        /// </summary>
        private class CSVRecord
        {
            public string? CSVバージョン { get; set; }

            public class Mapping : CsvMapping<CSVRecord>
            {
                public Mapping() : base()
                {
                    MapProperty(0, x => x.CSVバージョン!);
                }
            }
        }
    }

    /// <summary>
    /// AP_FC008(コンポーネントAPI) - 送信データチェックモジュール
    /// </summary>
    public static class AP_FC008
    {
        /// <summary>
        /// 文字数(一連番)チェック処理
        /// </summary>
        /// <param name="message">一連番に設定されるメッセージ内容</param>
        /// <returns></returns>
        public static string 文字数チェック(string message)
        {
            // Length counts UTF-16 code units, so exactly 1000 returns "0" and 1001 throws
            // ERR-0005-0006.
            if (message.Length > 1000)
            {
                throw new BatchError("ERR-0005-0006");
            }

            return "0";
        }
    }
}
