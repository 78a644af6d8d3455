/*
 * Extracts a zip into a new temporary folder from WorkFile, reading entry names as UTF-8, and
 * returns that folder's path. WorkFile.DeleteAll can later remove the folder.
 */
using System.IO.Compression;
using System.Text;
using CarePlanAppAPI.util;

namespace CarePlanAppAPI.common
{
    /// <summary>
    ///　ファイル出力処理
    /// </summary>
    public static class AP_FC004
    {
        /// <summary>
        /// Zip形式のファイルを解凍する
        /// </summary>
        public static string Zip解凍(string zipFile)
        {
            if (!File.Exists(zipFile)) throw new FileNotFoundException("file not found. zipFile=" + zipFile);
            string 作業フォルダ = WorkFile.CreateDirectory();
            ZipFile.ExtractToDirectory(zipFile, 作業フォルダ, Encoding.UTF8);
            return 作業フォルダ;
        }

    }
}
