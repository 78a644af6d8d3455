/*
 * Copies a file into the work directory that AP_SENDALL_01Controller.GetWorkDirectory gives for
 * 送信ID, creating that directory when it is absent, and returns the path of the copy.
 */
using CarePlanApp.util;
using CarePlanApp.web.controller;
using CarePlanApp.web;
using CarePlanAppCommon.batch;
using CarePlanApp.model;

namespace CarePlanApp.batch.B0045
{
    /// <summary>
    /// B0045 添付ファイル登録
    /// </summary>
    public class B0045Batch : BaseBatch
    {
        /// <summary>
        /// 添付ファイル登録
        /// </summary>
        public string 添付ファイル登録(string 送信ID, string ファイルパス)
        {
            BeginLog();

            //Tempディレクトリの送信ID直下に添付ファイルを格納

            string dir = AP_SENDALL_01Controller.GetWorkDirectory(送信ID);
            // Only the source file's name is kept; copying the same name into the same directory a
            // second time makes File.Copy throw.
            var filePath = Path.Combine(dir, Path.GetFileName(ファイルパス));

            //送信IDの直下に送信対象ディレクトリを作成
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            //送信対象ディレクトリに添付データをコピー
            File.Copy(ファイルパス, filePath);

            EndLog();

            return filePath;
        }
    }
}
