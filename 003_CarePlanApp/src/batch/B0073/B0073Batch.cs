/*
 * Clears and recreates a static work directory, then has a B0029Batch load a draft by its ID into
 * that directory and returns the draft serialized as JSON. 添付ファイル出力先変更 sets the directory from a
 * send ID through AP_SENDALL_01Controller, and 添付ファイル出力先復元 sets it back to null. A caller that
 * wants output redirected calls the first before B0029実行 and the second afterwards.
 */
using CarePlanApp.common;
using CarePlanApp.util;
using CarePlanApp.web.controller;
using CarePlanApp.web;
using System.Text.Json;

namespace CarePlanApp.batch.B0073
{
    /// <summary>
    /// B0073 - 登録バッチ
    /// </summary>
    public class B0073Batch : BaseBatch
    {
        /// <summary>
        /// Static, so one value is shared by every instance; while it is null B0029実行 skips the
        /// directory reset and passes null on to 下書きデータ取得.
        /// </summary>
        private static string? _workDirectory;

        /// <summary>
        /// B0029実行
        /// </summary>
        public virtual string B0029実行(string 下書きID)
        {
            BeginLog();

            // 作業用ディレクトリ再生成
            AP_SENDALL_01Controller.PrepareWorkDirectoryIfNeeded();
            if (_workDirectory != null)
            {
                // The recursive delete before recreating removes files left from an earlier run,
                // so the directory holds only this run's output.
                if (Directory.Exists(_workDirectory))
                {
                    Directory.Delete(_workDirectory, true);
                }
                Directory.CreateDirectory(_workDirectory);
            }

            using (var batch = new CarePlanApp.batch.B0029.B0029Batch())
            {
                var 下書きデータ = batch.下書きデータ取得(下書きID, _workDirectory);
                var 下書きデータJson = JsonSerializer.Serialize(下書きデータ);
                // EndLog is inside the using block, so it is skipped if retrieval or serialization
                // throws.
                EndLog();
                return 下書きデータJson;
            }
        }

        /// <summary>
        /// 添付ファイル出力先変更
        /// </summary>
        /// <param name="送信ID"></param>
        public virtual string 添付ファイル出力先変更(string 送信ID)
        {
            BeginLog();
            _workDirectory = AP_SENDALL_01Controller.GetWorkDirectory(送信ID);
            EndLog();

            return _workDirectory;
        }

        /// <summary>
        /// 添付ファイル出力先復元
        /// </summary>
        public virtual void 添付ファイル出力先復元()
        {
            BeginLog();
            _workDirectory = null;
            EndLog();
        }
    }
}
