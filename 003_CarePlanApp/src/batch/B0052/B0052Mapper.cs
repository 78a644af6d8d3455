/*
 * Two parameterised DELETE statements keyed on DRAFT_ID. Each runs on a command from
 * BaseMapper.GetConnection and returns the ExecuteNonQuery count of deleted rows.
 */
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;
using System.Data.Common;

namespace CarePlanApp.batch.B0052
{
    /// <summary>
    /// B0052 送信データ削除
    /// </summary>
    public class B0052Mapper : BaseMapper
    {
        /// <summary>
        /// 送信データ削除
        /// </summary>
        public int 送信データ削除(string 下書きID)
        {
            using (DbCommand command = this.GetConnection().CreateCommand())
            {
                command.CommandText = "DELETE FROM SEND_DATA WHERE DRAFT_ID = @DRAFT_ID";
                DAOUtil.AddParameterWithValue(command, "@DRAFT_ID", 下書きID);
                // Zero means no row had that DRAFT_ID; B0052Batch does not check the count.
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Counterpart of 送信データ削除 for the detail table, called second by B0052Batch.
        /// </summary>
        public int 送信データ明細削除(string 下書きID)
        {
            using (DbCommand command = this.GetConnection().CreateCommand())
            {
                command.CommandText = "DELETE FROM SEND_DATA_ITEM WHERE DRAFT_ID = @DRAFT_ID";
                DAOUtil.AddParameterWithValue(command, "@DRAFT_ID", 下書きID);
                return command.ExecuteNonQuery();
            }
        }
    }
}
