/*
 * Gives AP_SEND_01Controller a new temporary work directory: creates it through WorkFile, stores
 * its path in WorkDirectory and unregisters it so it stays until logout.
 */
using CarePlanApp.util;
using CarePlanApp.web.controller;
using CarePlanAppCommon.batch;

namespace CarePlanApp.batch.B0048
{
    /// <summary>
    /// B0048 添付ファイルクリア
    /// </summary>
    public class B0048Batch : BaseBatch
    {

        /// <summary>
        /// 添付ファイルクリア
        /// </summary>
        public void 添付ファイルクリア()
        {
            BeginLog();

            // テンポラリディレクトリ作成
            string workDir = WorkFile.CreateDirectory();

            // 次回以後の業務実行のためにテンポラリディレクトリを記録
            AP_SEND_01Controller.WorkDirectory = workDir;

            // 作成したテンポラリディレクトリがログアウト時まで削除されないように登録
            WorkFile.Unmanage(workDir);

            EndLog();
        }
    }
}
