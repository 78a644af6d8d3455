/*
 * Keeps a static office master shared by every caller in the process. Zipファイル解凍 writes the given
 * zip bytes into a new work directory and extracts them. It then parses office_master.json as an
 * array of OfficeMasterData and indexes the entries by office number, and GetOfficeMasterData
 * looks entries up in that index. Setting WorkDirectory deletes the previous directory when the
 * path changes and always clears the map, so each extraction replaces, rather than merges with,
 * the last one. A null zip gives an empty master. Any failure leaves an empty JSON file and throws
 * ERR-0011-0001.
 */
using System.IO.Compression;
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanAppCommon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace CarePlanApp.batch.B0040
{
    public class B0040Batch : BaseBatch
    {
        /// <summary>
        /// 作業ディレクトリを指定します。
        /// 
        /// 値を指定すると、以下の処理が行われます。
        /// * 既存のディレクトリは削除されます。
        /// * 内部状態をクリアします。
        /// </summary>
        public static string? WorkDirectory
        {
            get => _workDirectory; set
            {
                // The old directory is deleted only if the value changes and the old path is
                // non-empty and still exists. Setting the same path again keeps the directory, but
                // the map is still cleared.
                if (_workDirectory != value && !string.IsNullOrEmpty(_workDirectory) && Directory.Exists(_workDirectory))
                {
                    try
                    {
                        Directory.Delete(_workDirectory, true);
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is only logged as a warning; the new value is set
                        // anyway.
                        CarePlanApp.util.NLogAdapter.GetCurrentClassLogger().Warn($"failed to delete work directory. {_workDirectory} {ex.Message}");
                    }
                }

                _workDirectory = value;
                _masterMap.Clear();
            }
        }
        private static string? _workDirectory;

        /// <summary>
        /// 事業所マスタを取得する。
        /// </summary>
        /// <param name="officeNumber">事業所番号。</param>
        /// <returns></returns>
        internal static OfficeMasterData? GetOfficeMasterData(string officeNumber)
        {
            // A null or empty number, or a number not in the map, gives null, so an entry stored
            // under the empty key is never returned.
            if (string.IsNullOrEmpty(officeNumber) || !_masterMap.TryGetValue(officeNumber, out OfficeMasterData? result))
            {
                return null;
            }
            return result;
        }
        /// <summary>
        /// Office master entries keyed by office number; filled by Zipファイル解凍 and emptied by the
        /// WorkDirectory setter.
        /// </summary>
        private static Dictionary<string, OfficeMasterData> _masterMap = new();

        /// <summary>
        /// 事業所マスタのZipファイルを解凍し、事業所マスタを読み込みます。
        /// </summary>
        public static void Zipファイル解凍(byte[] Zipファイル)
        {
            //ワーキングディレクトリ作成
            WorkDirectory = util.WorkFile.CreateDirectory();
            util.WorkFile.Unmanage(WorkDirectory);

            //解凍ファイルパス
            var unzipFilePath = Path.Combine(WorkDirectory, "office_master.json");
            // Extraction goes into the work directory itself, so the read below finds
            // office_master.json only if it is at the archive's root.
            var unzipDirectory = WorkDirectory;

            try
            {
                //事業所マスタ初期化
                _masterMap.Clear();

                // A null zip writes an empty JSON array, so the map ends up empty without an
                // error.
                if (Zipファイル == null)
                {
                    //Zipファイルがnullなら空ファイル生成
                    File.WriteAllText(unzipFilePath, "[]");
                }
                else
                {
                    //Zipファイル保存
                    var zipFilePath = Path.Combine(WorkDirectory, "office_master.zip");
                    File.WriteAllBytes(zipFilePath, Zipファイル);

                    //Zipファイル解凍
                    System.IO.Compression.ZipFile.ExtractToDirectory(zipFilePath, unzipDirectory);

                    //Zipファイル削除
                    if (File.Exists(zipFilePath))
                    {
                        // The zip is removed after extraction, so only the extracted files remain.
                        File.Delete(zipFilePath);
                    }
                }
            
                //事業所マスタセット
                foreach (var item in JsonSerializer.Deserialize<OfficeMasterData[]>(File.ReadAllText(unzipFilePath)) ?? Array.Empty<OfficeMasterData>())
                {
                    // A later entry with the same office number overwrites an earlier one, and a
                    // null number is stored under the empty key.
                    _masterMap[item.office_number ?? string.Empty] = item;
                }     
            }
            catch
            {
                // A bad zip, missing JSON or unparsable content all end here, leaving an empty
                // array file before ERR-0011-0001 is thrown.
                File.WriteAllText(unzipFilePath, "[]");
                throw new CarePlanAppCommon.batch.BatchError("ERR-0011-0001");
            }
        }

        static B0040Batch()
        {
            // Setting null at process exit runs the setter, which deletes the current work
            // directory.
            AppDomain.CurrentDomain.ProcessExit += (o, e) => WorkDirectory = null;
        }
    }
}
