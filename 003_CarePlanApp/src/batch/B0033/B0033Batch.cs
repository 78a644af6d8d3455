/*
 * Stages attachments in the directory held by AP_SEND_01Controller.WorkDirectory and sums their
 * sizes. Registration keeps only the file-name part of the given name. It writes the bytes when
 * they are given, and otherwise copies the named source file.
 */
using CarePlanApp.common;
using CarePlanApp.web;
using CarePlanApp.web.controller;
using System.IO;

namespace CarePlanApp.batch.B0033
{
    public class B0033Batch : BaseBatch
    {
        public void 添付ファイル登録(string ファイル名, byte[] ファイル)
        {
            BeginLog();
            //ファイルパスを作成
            string filePath = Path.Combine(AP_SEND_01Controller.WorkDirectory ?? string.Empty, Path.GetFileName(ファイル名));

            //ファイル登録
            if (ファイル != null)
            {
                // FileMode.Create replaces an already staged file of the same name.
                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    stream.Write(ファイル, 0, ファイル.Length);
                }
            }
            else
            {
                // With no bytes, the name is used as the source path; File.Copy throws if the
                // target already exists.
                File.Copy(ファイル名, filePath);
            }

            EndLog();
        }

        /// <summary>
        /// 添付ファイルを合計したファイルサイズを取得
        /// </summary>
        /// <returns></returns>
        public long 合計ファイルサイズ取得()
        {
            //ファイルパスの取得
            var filePaths = Directory.GetFiles(AP_SEND_01Controller.WorkDirectory ?? string.Empty);
            long totalSize = 0;
            for (int i = 0; i < filePaths.Length; i++)
            {
                // Directory.GetFiles returns only top-level files, so files in subdirectories are
                // not counted.
                totalSize += (new FileInfo(filePaths[i])).Length;
            }

            return totalSize;
        }
    }
}
