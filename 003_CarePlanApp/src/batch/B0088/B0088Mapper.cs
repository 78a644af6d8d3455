/*
 * Holds the SQL for B0088Batch. One command deletes every SERVICE_CODE_MASTER row and another
 * inserts one code and name pair, both on the connection from GetConnection.
 */
using System.Data.Common;
using System.Windows.Forms;
using CarePlanApp.model;
using CarePlanApp.web;
using CarePlanAppCommon.batch;
using CarePlanApp.util;

namespace CarePlanApp.batch.B0088
{
    /// <summary>
    /// B0088 - Mapper
    /// </summary>
    public class B0088Mapper : BaseMapper
    {
        /// <summary>
        /// 全データ削除
        /// </summary>
        public void 全データ削除()
        {
            using var cmd = GetConnection().CreateCommand();
            cmd.CommandText = @"DELETE FROM SERVICE_CODE_MASTER";
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 登録
        /// </summary>
        /// <param name="サービスコードマスタ"></param>
        /// <exception cref="BatchError"></exception>
        public void 登録(ServiceCodeMasterJson サービスコードマスタ)
        {
            using var cmd = GetConnection().CreateCommand();
            cmd.CommandText = "INSERT INTO SERVICE_CODE_MASTER (SERVICE_CODE, SERVICE_NAME) VALUES (@サービスコード,@サービス名称)";
            DAOUtil.AddParameterWithValue(cmd, "@サービスコード", サービスコードマスタ.サービスコード);
            DAOUtil.AddParameterWithValue(cmd, "@サービス名称", サービスコードマスタ.サービス名称);
            // The insert must report exactly one affected row. Any other count becomes a
            // BatchError with the same code B0088Batch uses for its other failures.
            if (cmd.ExecuteNonQuery() != 1)
            {
                throw new BatchError("ERR-0009-0001");
            }
        }
    }
}
