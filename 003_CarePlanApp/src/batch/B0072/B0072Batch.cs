/*
 * Builds the reply to a receive-data request. B0072Mapper supplies the matching unopened receive
 * IDs and their file names. Only IDs holding a CSV whose second underscore-separated name part
 * equals 対象年月 are kept, or any CSV when 対象年月 is empty. Category "0" returns a JSON list of each
 * record's sender office and its CSV and attachment names. Any other category saves the files
 * through B0022Batch, copies them into a temporary folder, zips it with AP_FC003.Zip圧縮 and returns
 * the zip as base64. The mapper's remaining-data flag is passed through either way.
 */
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanAppAPI.model;
using CarePlanAppCommon;
using CarePlanAppCommon.batch;
using Microsoft.VisualBasic.FileIO;
using System.IO.Compression;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using static CarePlanApp.batch.B0072.B0072Batch;
using BatchError = CarePlanAppCommon.batch.BatchError;
using File = System.IO.File;

namespace CarePlanApp.batch.B0072
{
    /// <summary>
    /// B0072 受信データ取得
    /// </summary>
    public class B0072Batch : BaseBatch
    {
        /// <summary>
        ///  受信データ取得
        /// </summary>
        public Result 受信データ取得(string 受信対象区分, string[] 送信元事業所番号,
            string[] 送信先サービスコード, string 対象年月)
        {
            BeginLog();

           var mapper = new B0072Mapper();

            List<TargetReceiveId> ファイル名一覧 = new List<TargetReceiveId>();
            bool 残データ有フラグ;

            // Both queries share this catch, so any database failure becomes ERR-0006-0002.
            try
            {
                // 条件に合致する受信データ情報を取得
                List<string> 受信IDリスト = mapper.受信ID取得(送信元事業所番号,
                    送信先サービスコード, out 残データ有フラグ);

                // 対象の受信ファイル名一覧を取得
                if (受信IDリスト.Count >= 1)
                {
                    // Skipped when no IDs matched, so ファイル名一覧 stays empty and the filter below
                    // keeps nothing.
                    ファイル名一覧 = mapper.ファイル名一覧取得(受信IDリスト);
                }
              
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw new BatchError("ERR-0006-0002");
            }

            // 対象年月に一致するCSVファイルを持つ受信IDを抽出
            List<string> ret = new List<string>();
            foreach (var item in ファイル名一覧)
            {
                // Only CSV names decide which receive IDs are kept; attachment names are picked up
                // with their record later.
                if (Path.GetExtension(item.FILE_NAME).ToUpper().Equals(".CSV"))
                {
                    // Example: with 対象年月 "X", a file named "a_X_b.csv" matches because
                    // Split("_")[1] is "X".
                    if (string.IsNullOrEmpty(対象年月) || item.FILE_NAME.Split("_")[1].Equals(対象年月))
                    {
                        // A receive ID with several matching CSVs is added once, in first-seen
                        // order.
                        if (!ret.Contains(item.RECEIVE_ID))
                        {
                            ret.Add(item.RECEIVE_ID);
                        }
                    }
                }
            }

            // 対象区分0の場合、添付ファイルはZIP化しない。
            if (受信対象区分.Equals("0"))
            {
                List<ResponseReceiveFileNameJson> JSONリスト = new List<ResponseReceiveFileNameJson>();

                // With no kept IDs, the reply is an empty JSON array, "[]".
                if (ret.Count >= 1)
                {
                    // 添付ファイル含む受信データ情報を取得
                    List<ReceiveFileName> 受信データ情報リスト = new List<ReceiveFileName>();

                    try
                    {
                        受信データ情報リスト = mapper.受信データ情報一覧取得(ret);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                        throw new BatchError("ERR-0006-0002");
                    }

                    JSONリスト = ファイル名一覧JSONオブジェクト詰替え(受信データ情報リスト);
                }

                EndLog();
            
                var options = new JsonSerializerOptions
                {
                    Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
                };
                return new Result
                {
                    受信データ = JsonSerializer.Serialize(JSONリスト, options),
                    残データ有フラグ = 残データ有フラグ
                };
            }

            // ZIP化用一時ディレクトリ作成
            string tempFolder = WorkFile.CreateDirectory();
            
            // 添付ファイル退避処理
            if (ret.Count >= 1)
            {
                // The save folder is created if missing before B0022Batch saves files under it.
                string saveFolder = Config.SaveFolderPath;
                if (!Directory.Exists(saveFolder))
                {
                    Directory.CreateDirectory(saveFolder);
                }

                using (var batch = new CarePlanApp.batch.B0022.B0022Batch())
                {
                    List<string> 退避フォルダパス = new();
                    // A true return from 添付データ取得処理 is treated as failure and becomes
                    // ERR-0006-0005; otherwise 退避フォルダパス lists the saved folders.
                    if (batch.添付データ取得処理(ret.ToArray(), saveFolder, out 退避フォルダパス))
                    {
                        throw new BatchError("ERR-0006-0005");
                    }

                    try
                    {
                        // 退避ファイルを一時ディレクトリにコピー
                        一時フォルダ格納(退避フォルダパス, tempFolder);
                    }
                    catch (Exception)
                    {
                        // The temporary folder is removed only when the copy fails, then the
                        // BatchError is rethrown.
                        Directory.Delete(tempFolder, true);
                        throw;
                    }
                }
            }

            // ZIP化処理
            var zipFilePath = string.Empty;

            try
            {
                // Any exception from zipping, reading or encoding is logged and reported as
                // ERR-0006-0013; the zip file itself is deleted in the inner finally once it has
                // been read.
                zipFilePath = AP_FC003.Zip圧縮(tempFolder);

                try
                {
                    // The whole archive is read into memory and returned as a single base64
                    // string.
                    string data = Convert.ToBase64String(File.ReadAllBytes(zipFilePath));

                    EndLog();
            
                    return new Result
                    {
                        受信データ = data,
                        残データ有フラグ = 残データ有フラグ
                    };
                }
                finally
                {
                    // 一時ファイル削除
                    File.Delete(zipFilePath);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw new BatchError("ERR-0006-0013");
            }

        }

        /// <summary>
        /// Copies each ReceiveFileName into a ResponseReceiveFileNameJson in the mapper's order.
        /// Names with a .CSV extension in any case go to csv_file_name, and all others go to
        /// attach_file_name.
        /// </summary>
        private List<ResponseReceiveFileNameJson> ファイル名一覧JSONオブジェクト詰替え(List<ReceiveFileName> ファイル名一覧)
        {
            List<ResponseReceiveFileNameJson> JSONリスト = new List<ResponseReceiveFileNameJson>();
            for (var i = 0; i < ファイル名一覧.Count; i++)
            {
                ResponseReceiveFileNameJson JSONオブジェクト = new ResponseReceiveFileNameJson();
                JSONオブジェクト.send_from_office_number = ファイル名一覧[i].SEND_FROM_OFFICE_ID;
                for (var j = 0; j < ファイル名一覧[i].FILE_NAME.Count; j++)
                {
                    if (!Path.GetExtension(ファイル名一覧[i].FILE_NAME[j]).ToUpper().Equals(".CSV"))
                    {
                        JSONオブジェクト.attach_file_name.Add(ファイル名一覧[i].FILE_NAME[j]);
                    }
                    else
                    {
                        JSONオブジェクト.csv_file_name.Add(ファイル名一覧[i].FILE_NAME[j]);
                    }
                }
                JSONリスト.Add(JSONオブジェクト);
            }
            return JSONリスト;
        }

        /// <summary>
        /// 受信データ（添付ファイル）一時フォルダへ格納
        /// </summary>
        private void 一時フォルダ格納(List<string> 退避フォルダパス, string 一時フォルダパス)
        {
            try
            {
                foreach (string folderPath in 退避フォルダパス)
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
                    // Each saved folder is copied under its own last name, so save\R1 becomes
                    // temp\R1 and each saved folder becomes one subfolder of the archive.
                    string destinationDirectoryPath = Path.Combine(一時フォルダパス, directoryInfo.Name);

                    // ディレクトリをコピー
                    FileSystem.CopyDirectory(folderPath, destinationDirectoryPath);
                }
            }
            catch (Exception ex)
            {
                // Copy errors become ERR-0006-0013; the caller then deletes the temporary folder
                // and rethrows.
                log.Error(ex);
                throw new BatchError("ERR-0006-0013");
            }
        }

        /// <summary>
        /// Carries the payload, either JSON text or a base64 zip, and whether more receive records
        /// remain beyond this call's limit.
        /// </summary>
        public class Result
        {
            public bool 残データ有フラグ { get; set; }
            public string 受信データ { get; set; } = string.Empty;
        }
    }
}
