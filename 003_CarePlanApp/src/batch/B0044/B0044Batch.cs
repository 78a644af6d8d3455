/*
 * Deletes the named file from AP_SENDALL_02Controller.WorkDirectory and returns "0"; any exception
 * from the delete is reported as BatchError ERR-0004-0005.
 */
using CarePlanAppCommon;
using CarePlanAppCommon.batch;
using CarePlanApp.util;

namespace CarePlanApp.batch.B0044
{
    /// <summary>
    /// B0044 一括送信編集ファイル削除
    /// </summary>
    public class B0044Batch : BaseBatch
    {
        /// <summary>
        /// 一括送信編集ファイル削除
        /// </summary>
        public string 一括送信編集ファイル削除(string 添付ファイル名)
        {
            BeginLog();

            try
            {
                // Only the name part of 添付ファイル名 is used, and File.Delete treats a missing file as
                // success.
                File.Delete(Path.Combine(CarePlanApp.web.controller.AP_SENDALL_02Controller.WorkDirectory ?? string.Empty, Path.GetFileName(添付ファイル名)));
            }
            //参照中で削除できなかった時
            catch (Exception)
            {
                throw new BatchError("ERR-0004-0005");
            }

            EndLog();
            return "0";
        }
    }
}
