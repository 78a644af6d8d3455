/*
 * Replaces the whole service code master table with the given records inside one transaction.
 * Every existing row is deleted first, each record is then inserted through B0088Mapper, and the
 * work is committed only after all inserts succeed.
 */
using System.Data.Common;
using System.Windows.Forms;
using CarePlanApp.model;
using CarePlanApp.web;
using CarePlanAppCommon.batch;
using CarePlanAppAPI;
using System.Data.SQLite;

namespace CarePlanApp.batch.B0088
{
    /// <summary>
    /// B0088 - 登録バッチ
    /// </summary>
    public class B0088Batch : BaseBatch
    {
        private B0088Mapper mapper = new B0088Mapper();

        /// <summary>
        /// サービスコードマスタ情報登録
        /// </summary>
        /// <param name="サービスコードマスタ情報"></param>
        public virtual void サービスコードマスタ情報登録(ServiceCodeMasterJson[] サービスコードマスタ情報)
        {
            BeginLog();

            // A BatchError passes through unchanged, and any other exception is logged and turned
            // into ERR-0009-0001. EndTransaction runs in every case. An empty array leaves the
            // table empty after commit.
            BeginTransaction();
            try
            {
                mapper.全データ削除();

                foreach (var サービスコードマスタ in サービスコードマスタ情報)
                {
                    mapper.登録(サービスコードマスタ);
                }

                Commit();
            }
            catch (BatchError)
            {
                throw;
            }
            catch (Exception exception)
            {
                log.Error(exception);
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
