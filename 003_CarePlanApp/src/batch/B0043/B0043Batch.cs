/*
 * Two file-staging steps. 一時ファイル作成 creates a new temporary directory, stores its path in
 * AP_SENDALL_02Controller.TemporaryDirectory and unregisters it from WorkFile so it is kept until
 * logout. It then writes the given bytes into that directory, or copies the named file there when
 * the bytes are null. 添付ファイル登録 instead copies a file into AP_SENDALL_02Controller.WorkDirectory,
 * creating that folder first if it is missing. Both return the destination path.
 */
using CarePlanApp.util;
using CarePlanApp.web.controller;
using CarePlanAppCommon.batch;

namespace CarePlanApp.batch.B0043
{
    /// <summary>
    /// B0043 一時ファイル作成、添付ファイル登録
    /// </summary>
    public class B0043Batch : BaseBatch
    {
        /// <summary>
        /// 一時ファイル作成
        /// </summary>
        public string 一時ファイル作成(string ファイル名, byte[] ファイル)
        {
            BeginLog();

            //テンポラリディレクトリ作成
            string work = WorkFile.CreateDirectory();

            //次回以後の業務実行のためにテンポラリディレクトリを記録
            AP_SENDALL_02Controller.TemporaryDirectory = work;

            //作成したテンポラリディレクトリがログアウト時までに削除されないように登録
            WorkFile.Unmanage(work);
            // Only the name part of ファイル名 is kept, so a source path such as dir\a.csv lands as
            // <temp>\a.csv.
            var filePath = Path.Combine(AP_SENDALL_02Controller.TemporaryDirectory ?? string.Empty, Path.GetFileName(ファイル名));
            if (ファイル != null)
            {
                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    stream.Write(ファイル, 0, ファイル.Length);
                }
            }
            else
            {
                // With no bytes, ファイル名 is read as an existing source path; File.Copy without
                // overwrite throws if the destination name already exists.
                File.Copy(ファイル名, filePath);
            }
            EndLog();

            return filePath;
        }

        /// <summary>
        /// 添付ファイル登録
        /// </summary>
        public string 添付ファイル登録(string ファイル名)
        {
            BeginLog();
            //Tempディレクトリ直下に送信対象ディレクトリを作成
            string dir = AP_SENDALL_02Controller.WorkDirectory ?? string.Empty;
            // As above, only the file name is joined to the work directory, so two sources with
            // the same name collide on the second copy.
            var filePath = Path.Combine(dir, Path.GetFileName(ファイル名));

            //送信対象ディレクトリの作成
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            //対象ファイルをコピー
            File.Copy(ファイル名, filePath);

            EndLog();

            return filePath;
        }
    }
}
