/*
 * Takes a draft sent in as DraftDataInfo and writes its base64 CSV and attachment files into a
 * temporary folder. It then logs in the configured personal user and has the page script
 * attachFileCheck vet the files. After the message-length and CSV-combination checks, the files
 * are opened as streams in CSV-first order and passed to B0035Batch.下書き保存, and the device name is
 * stored on the new draft. Failures surface as BatchError codes. The temporary folder is deleted
 * and the context popped on every path after validation.
 */
using CarePlanApp.batch.B0060;
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanApp.web.controller;
using CarePlanAppAPI.model;
using CarePlanAppCommon;
using CarePlanAppCommon.batch;
using System.Configuration.Internal;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static CarePlanApp.batch.B0059.B0059Mapper;
using static CarePlanApp.common.AP_FC003;
using static CarePlanApp.common.AP_FC007;
using BatchError = CarePlanAppCommon.batch.BatchError;
using File = System.IO.File;

namespace CarePlanApp.batch.B0059
{
    /// <summary>
    /// B0059 下書き情報登録
    /// </summary>
    public class B0059Batch : BaseBatch
    {
        /// <summary>
        /// 個人ユーザID
        /// </summary>
        private string 個人ユーザID = CarePlanApp.util.AppConfig.Get("user_id");

        /// <summary>
        /// 個人ユーザパスワード
        /// </summary>
        private string 個人ユーザパスワード = CarePlanApp.util.AppConfig.Get("user_password");

        /// <summary>
        /// Used only for the device-name update after the draft is saved.
        /// </summary>
        private B0059Mapper mapper = new B0059Mapper();

        /// <summary>
        /// 一時フォルダ直下のファイルパス取得
        /// </summary>
        private static string 一時ファイルパス取得(string 一時フォルダ, string ファイル名)
        {
            // Trailing separators are trimmed because Path.GetDirectoryName returns the parent
            // without one; otherwise "w\" would never equal "w".
            string baseFull = Path.GetFullPath(一時フォルダ).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(Path.Combine(baseFull, ファイル名));
            // Example: with folder w, "a.csv" resolves to w\a.csv and passes. "..\a.csv" or
            // "sub\a.csv" resolve to another parent and raise IOException, which the callers
            // report as ERR-0006-0010.
            if (!string.Equals(Path.GetDirectoryName(full), baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("ファイル名が不正です。");
            }
            return full;
        }

        /// <summary>
        /// 下書き情報登録
        /// </summary>
        public async Task<string> 連携データ受信(DraftDataInfo 下書き情報)
        {
            // 送信先事業所番号のチェック
            if (string.IsNullOrEmpty(下書き情報.send_to_office_number))
            {
                throw new BatchError("ERR-0012-0001");
            }

            // CSVファイル指定のチェック
            if (下書き情報.csv_files == null || 下書き情報.csv_files.Count == 0)
            {
                throw new BatchError("ERR-0012-0002");
            }

            // The context is pushed only past the checks, as only the finally below pops it.
            context.Push();
            BeginLog();

            // The folder is created before the try so the outer finally can always delete it.
            // 添付ファイル名List records names in arrival order, CSVs first, and later drives the stream
            // ordering.
            string 一時フォルダ = WorkFile.CreateDirectory();
            List<string> 添付ファイル名List = new List<string>();
            try
            {
                foreach (var f in 下書き情報.csv_files)
                {
                    byte[] content;
                    try
                    {
                        // Invalid base64 becomes ERR-0006-0012; files already written stay in the
                        // folder until the outer finally removes it.
                        content = Convert.FromBase64String(f.contents);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                        throw new BatchError("ERR-0006-0012");
                    }
                    try
                    {
                        // A repeated file name overwrites the earlier file, but the name is still
                        // added to the list a second time.
                        File.WriteAllBytes(一時ファイルパス取得(一時フォルダ, f.file_name), content);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                        throw new BatchError("ERR-0006-0010");
                    }
                    添付ファイル名List.Add(f.file_name);
                }

                // Attachments are optional; a null or empty list skips this loop.
                if (下書き情報.attach_files != null && 下書き情報.attach_files.Count != 0)
                {
                    foreach (var f in 下書き情報.attach_files)
                    {
                        byte[] content;
                        try
                        {
                            content = Convert.FromBase64String(f.contents);
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                            throw new BatchError("ERR-0006-0012");
                        }
                        try
                        {
                            File.WriteAllBytes(一時ファイルパス取得(一時フォルダ, f.file_name), content);
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                            throw new BatchError("ERR-0006-0010");
                        }
                        添付ファイル名List.Add(f.file_name);
                    }
                }

                // 個人ユーザ自動ログイン
                using (B0060Batch batch = new B0060Batch())
                {
                    // Logs in with user_id and user_password, which AppConfig supplied when this
                    // batch was constructed.
                    batch.個人ユーザ自動ログイン(個人ユーザID, 個人ユーザパスワード);
                }

                // 送信ファイル名、CSVバージョンリスト作成
                List<string> ファイル名リスト = new List<string>();
                List<string> CSVバージョンリスト = new List<string>();

                var csvFileInfo = string.Empty;
                long 送信ファイルのサイズ合計 = 0;

                var 一時フォルダ情報 = new DirectoryInfo(一時フォルダ);
                foreach (var file in 一時フォルダ情報.GetFiles())
                {
                    送信ファイルのサイズ合計 += file.Length;
                    // The byte total is checked after each file is added, so the error is raised
                    // as soon as the sum passes 10485760, before any script call.
                    if (送信ファイルのサイズ合計 > 10485760)
                    {
                        throw new BatchError("ERR-0004-0003");
                    }

                    ファイル名リスト.Add(file.Name);
                    // A null version is stored as an empty string so the version list stays
                    // index-aligned with ファイル名リスト.
                    string CSVバージョン = AP_FC007.CSVバージョン取得(file.FullName) ?? string.Empty;
                    CSVバージョンリスト.Add(CSVバージョン);
                    // Each file becomes one {name, size, CSVバージョン} fragment followed by |, and the
                    // last separator is trimmed afterwards, so two files yield "{...}|{...}".
                    csvFileInfo += $"{{\"name\": \"{file.Name}\", \"size\": {file.Length}, \"CSVバージョン\": \"{CSVバージョン}\"}}|";
                }
                csvFileInfo = csvFileInfo.TrimEnd('|');

                try
                {
                    string? スクリプト実行結果Json = null;

                    // The stopwatch bounds both polling loops below; Stop in the finally runs
                    // whether the check passes, fails or times out.
                    CarePlanApp.api.StopWatchToJs.Start();
                    // The context is popped around each script call and pushed back in a finally,
                    // so it is pushed again before the next step and the single Pop in the outer
                    // finally stays balanced.
                    context.Pop();
                    try
                    {
                        // Both values are JSON-serialized, so the script receives them as quoted
                        // string literals.
                        await MainForm.Current.ApiNativeAPI.ExecuteScriptAsync($"attachFileCheck({{send_to_office_number: {JsonSerializer.Serialize(下書き情報.send_to_office_number)}, files: {JsonSerializer.Serialize(csvFileInfo)}}})");

                        // ExecuteScriptAsync returns the JSON text of the value, so an unset
                        // variable reads as the string "null". Polling continues until the script
                        // stores a result or StopWatchToJs.Compare returns false.
                        while (スクリプト実行結果Json == null || スクリプト実行結果Json.Equals("null"))
                        {
                            if (!CarePlanApp.api.StopWatchToJs.Compare())
                            {
                                throw new Exception("スクリプトの実行に失敗しました。");
                            }
                            スクリプト実行結果Json = await MainForm.Current.ApiNativeAPI.ExecuteScriptAsync("attachFileCheckResult");
                        }
                    }
                    finally
                    {
                        context.Push();
                    }

                    // The result variable is cleared so a later call cannot read this result, and
                    // the loop waits for the cleared value to show, under the same stopwatch
                    // limit.
                    context.Pop();
                    try
                    {
                        // attachFileCheckの戻り値を保存した変数を初期化する(取得されても取得されなくても<null>が返却される)
                        await MainForm.Current.ApiNativeAPI.ExecuteScriptAsync("attachFileCheckResult = null;");

                        // attachFileCheckの戻り値を保存した変数が初期化されるのを待つ
                        while (!(await MainForm.Current.ApiNativeAPI.ExecuteScriptAsync("attachFileCheckResult")).Equals("null"))
                        {
                            if (!CarePlanApp.api.StopWatchToJs.Compare())
                            {
                                throw new Exception("スクリプトの実行に失敗しました。");
                            }
                        }
                    }
                    finally
                    {
                        context.Push();
                    }

                    // The stored result arrives as a JSON string literal, so deserializing to
                    // string removes the quotes; "\"0\"" becomes 0.
                    var ret = JsonSerializer.Deserialize<string>(スクリプト実行結果Json) ?? String.Empty;

                    // 戻り値がエラーコードの場合は連携元に戻すためにエラーコードをスロー
                    if (Regex.IsMatch(ret, @"^ERR-\d{4}-\d{4}$"))
                    {
                        // A value of the form ERR-nnnn-nnnn is passed on unchanged as that
                        // BatchError code.
                        throw new BatchError(ret);
                    }

                    // 戻り値が異常終了コードの場合は例外処理開始時に実施しているローカルDBのロールバックのためにそのままスロー
                    if (!ret.Equals("0"))
                    {
                        throw new Exception(ret);
                    }
                }
                finally
                {
                    CarePlanApp.api.StopWatchToJs.Stop();
                }

                // 送付メッセージの文字数チェック
                AP_FC008.文字数チェック(下書き情報.messages);

                // 送付ファイル組み合わせチェック
                AP_FC007.送信データ組み合わせチェック(ファイル名リスト.ToArray(), CSVバージョンリスト.ToArray());

                //送信ファイル取得
                //Stream リスト
                var streamList = new List<Stream>();
                //送信データ(添付ファイル含む)
                var fileNameList = new List<string>();

                try
                {
                    var folderInfo = new DirectoryInfo(一時フォルダ);
                    // OrderBy is stable, so after the CSVs are moved to the front, request order
                    // holds within each group. Example: received b.csv, x.pdf, a.csv becomes
                    // b.csv, a.csv, x.pdf.
                    var files = folderInfo.GetFiles()
                        .OrderBy(f => 添付ファイル名List.IndexOf(f.Name))
                        .ToList();
                    var fileList = files
                        .Where(f => Path.GetExtension(f.Name).Equals(".CSV", StringComparison.InvariantCultureIgnoreCase))
                        .ToList();
                    fileList.AddRange(files.Where(f => !Path.GetExtension(f.Name).Equals(".CSV", StringComparison.InvariantCultureIgnoreCase)));
                    foreach (var f in fileList)
                    {
                        // Streams opened here are closed only in the finally below, after
                        // B0035Batch has used them.
                        var fileStream = new System.IO.FileStream(f.FullName, System.IO.FileMode.Open);
                        streamList.Add(fileStream);
                        fileNameList.Add(f.Name);
                    }

                    using (B0035.B0035Batch batch = new B0035.B0035Batch())
                    {
                        batch.下書き保存("", 下書き情報.send_to_office_number, streamList, fileNameList, 下書き情報.messages);

                        // Names longer than 10 characters keep their first 10. A null device_name
                        // throws inside this try and is reported as ERR-0009-0001.
                        var device_name = 下書き情報.device_name;

                        try
                        {
                            // 端末名は先頭10文字まで
                            if (下書き情報.device_name.Length > 10)
                            {
                                device_name = 下書き情報.device_name.Substring(0, 10);
                            }

                            // 端末名登録を行う
                            if (mapper.端末名登録(batch.下書きID, device_name) == 0)
                            {
                                // An update that touches no row is only logged as a warning, and
                                // the method still returns "0".
                                log.Warn("端末名の登録が行われませんでした。");
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                            throw new BatchError("ERR-0009-0001");
                        }
                    }

                    EndLog();
                    return "0";
                }
                finally
                {
                    //ファイルクローズ
                    foreach (var f in streamList)
                    {
                        // Disposing every stream here releases the file handles before the outer
                        // finally deletes the folder recursively.
                        f.Dispose();
                    }
                }
            }
            finally
            {
                //作成したディレクトリの削除
                if (Directory.Exists(一時フォルダ))
                {
                    // Runs on success and on every error after the folder was created, removing
                    // all files written to it.
                    Directory.Delete(一時フォルダ, true);
                }

                // Matches the Push made after validation.
                context.Pop();
            }
        }
    }
}
