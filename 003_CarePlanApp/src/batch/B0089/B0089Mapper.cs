/*
 * Reads SERVICE_NAME for one SERVICE_CODE from SERVICE_CODE_MASTER with a parameterized query.
 */
using System.Data.Common;
using System.Windows.Forms;
using CarePlanApp.web;
using CarePlanApp.util;

namespace CarePlanApp.batch.B0089
{
    /// <summary>
    /// B0089 - Mapper
    /// </summary>
    public class B0089Mapper : BaseMapper
    {
        /// <summary>
        /// サービス名称取得
        /// </summary>
        /// <param name="サービスコード"></param>
        /// <returns></returns>
        public string サービス名称取得(string サービスコード)
        {
            using var cmd = GetConnection().CreateCommand();
            cmd.CommandText = @"SELECT SERVICE_NAME FROM SERVICE_CODE_MASTER WHERE SERVICE_CODE = @サービスコード";
            DAOUtil.AddParameterWithValue(cmd, "@サービスコード", サービスコード);

            using var reader = cmd.ExecuteReader();
            // It starts as empty, so a code with no row returns an empty string. If several rows
            // match, only the first one read is used.
            var サービス名称 = string.Empty;
            if (reader.Read())
            {
                サービス名称 = (string)reader["SERVICE_NAME"];
            }
            return サービス名称;
        }
    }
}
