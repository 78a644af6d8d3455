/*
 * Manages attachment files in AP_SENDALL_01Controller's temporary directory and per-send work
 * directories. 一時ファイル作成 writes bytes into the temporary directory under the file-name part of the
 * given name. 添付ファイル登録 puts a file into the work directory for a send ID: it moves the file when
 * it sits directly in the temporary directory and copies it otherwise. 一時ファイル削除 points
 * TemporaryDirectory at a newly created directory.
 */
using CarePlanApp.common;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanApp.web.controller;
using System.IO;

namespace CarePlanApp.batch.B0042
{
    public class B0042Batch : BaseBatch
    {
        /// <summary>
        /// 一時ファイル作成
        /// </summary>
        /// <param name="ファイル名"></param>
        /// <param name="ファイル"></param>
        /// <returns>ファイルパス</returns>
        public string 一時ファイル作成(string ファイル名, byte[] ファイル)
        {
            BeginLog();
            //ファイルパスを作成
            string filePath = Path.Combine(AP_SENDALL_01Controller.TemporaryDirectory ?? string.Empty, Path.GetFileName(ファイル名));

            //ファイル登録
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                // FileMode.Create overwrites a temporary file of the same name, and a null byte
                // array throws at this line.
                stream.Write(ファイル, 0, ファイル.Length);
            }

            EndLog();
            return filePath;
        }

        /// <summary>
        /// 添付ファイル登録
        /// </summary>
        /// <param name="送信ID"></param>
        /// <param name="ファイルパス"></param>
        /// <exception cref="Exception"></exception>
        public string 添付ファイル登録(string 送信ID, string ファイルパス)
        {
            BeginLog();

            //ディレクトリ作成
            string dir = AP_SENDALL_01Controller.GetWorkDirectory(送信ID);

            //ファイルパス作成
            string newFilePath = Path.Combine(dir, Path.GetFileName(ファイルパス));

            // The target directory is created on demand so that the first file for a send ID can
            // be placed.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            //ファイル移動
            string workDir = AP_SENDALL_01Controller.TemporaryDirectory ?? string.Empty;
            // This is a plain string comparison on the parent directory, so a differently written
            // form of the same path counts as outside and the file is copied.
            if (Path.GetDirectoryName(ファイルパス) != workDir)
            {
                // Copying keeps the source file; File.Copy throws if the target name already
                // exists in the work directory.
                File.Copy(ファイルパス, newFilePath);
            }
            else
            {
                //ワークディレクトリ内の一時ファイルはそのまま移動
                File.Move(ファイルパス, newFilePath);
                // Directory.CreateDirectory does nothing when the directory already exists, so
                // this only restores the directory if it is gone.
                Directory.CreateDirectory(workDir); //ワークディレクトリを再作成
            }
                
            EndLog();
            return newFilePath;
        }

        /// <summary>
        /// 一時ファイル削除
        /// </summary>
        public virtual void 一時ファイル削除()
        {
            BeginLog();
            // Later 一時ファイル作成 calls write into this new directory.
            AP_SENDALL_01Controller.TemporaryDirectory = WorkFile.CreateDirectory();

            WorkFile.Unmanage(AP_SENDALL_01Controller.TemporaryDirectory);

            EndLog();
        }
    }
}
