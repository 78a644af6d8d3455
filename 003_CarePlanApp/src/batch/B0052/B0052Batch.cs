/*
 * Deletes a draft by removing its SEND_DATA rows and its SEND_DATA_ITEM rows inside one
 * transaction, through B0052Mapper.
 */
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanAppCommon;
using CarePlanAppCommon.batch;
using System.Data.Common;

namespace CarePlanApp.batch.B0052
{
    /// <summary>
    /// B0052 下書き削除
    /// </summary>
    public class B0052Batch : BaseBatch
    {
        private B0052Mapper mapper = new B0052Mapper();

        /// <summary>
        /// 下書き削除
        /// </summary>
        public void 下書き削除(string 下書きID)
        {
            BeginLog();

            // Both deletes commit together. Any exception skips Commit, is logged and is rethrown
            // as ERR-0009-0001, and EndTransaction in the finally runs on both paths.
            BeginTransaction();
            try
            {
                // 送信データ削除
                mapper.送信データ削除(下書きID);

                // 送信データ明細削除
                mapper.送信データ明細削除(下書きID);

                Commit();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw new BatchError("ERR-0009-0001");
            }
            finally
            {
                EndTransaction();
            }

            EndLog();
        }

    }
}
