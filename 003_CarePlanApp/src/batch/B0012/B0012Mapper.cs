/*
 * Supports re-notifying open status. One query lists received rows that are opened and still
 * flagged for re-notification. One update clears that flag for a list of receive IDs and returns
 * how many rows changed.
 */
using CarePlanApp.model;
using CarePlanApp.util;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace CarePlanApp.batch.B0012
{
    public class B0012Mapper : web.BaseMapper
    {
        public List<ReceiveDataInfo> 開封済み受信IDリスト取得()
        {
            using (DbCommand command = GetConnection().CreateCommand())
            {
                command.CommandText =
                    "SELECT " +
                    "RECEIVE_ID, " +
                    "SEND_FROM_OFFICE_ID, " +
                    "RECEIVE_DATE, " +
                    "RESEND_RECEIVE_NOTIFICATION_FLAG, " +
                    "OPEN_FLAG, " +
                    "OPEN_RE_NOTIFICATION_FLAG, " +
                    "MESSAGES, " +
                    "CSV_VERSION, " +
                    "SEND_FROM_OFFICE_NAME," +
                    "SEND_TO_SERVICE_CODE," +
                    "SEND_TO_SERVICE_NAME" +
                    " FROM " +
                    "RECEIVE_DATA " +
                    "WHERE " +
                    "OPEN_FLAG = 1 AND " +
                    "OPEN_RE_NOTIFICATION_FLAG = 1 " +
                    "ORDER BY " +
                    "RECEIVE_DATE ";

                // Rows come back with the oldest receive date first, and each row is mapped by the
                // ReceiveDataInfo reader constructor.
                using (DbDataReader reader = command.ExecuteReader())
                {
                    List<ReceiveDataInfo> result = new List<ReceiveDataInfo>();
                    while (reader.Read())
                    {
                        result.Add(new ReceiveDataInfo(reader));
                    }

                    return result;
                }
            }
        }

        public int 開封情報再通知フラグ更新(List<ReceiveResultJson> 受信IDリストObj)
        {
            int result = 0;
            using (DbCommand command = GetConnection().CreateCommand())
            {

                // IDs are sent in IN lists of at most 100 parameters per statement. The parameter
                // index is not reset between chunks, so 250 IDs produce statements using
                // @受信ID1–100, @受信ID101–200 and @受信ID201–250. Null IDs are bound as empty strings.
                var arrays = 受信IDリストObj.Select(item => item.receive_id).ToList().Chunk(100);

                int index = 1;
                foreach (var array in arrays)
                {
                    string sql =
                        "UPDATE RECEIVE_DATA SET " +
                        " OPEN_RE_NOTIFICATION_FLAG = 0 " +
                        " WHERE " +
                        " RECEIVE_ID IN ( ";

                    foreach (var item in array)
                    {
                        sql += "@受信ID" + index.ToString() + ",";
                        DAOUtil.AddParameterWithValue(command, "@受信ID" + index.ToString(), item ?? string.Empty);
                        index++;
                    }

                    // Trim removes the comma after the last parameter. Clearing the parameters
                    // afterwards keeps the next chunk's statement from carrying the previous ones.
                    // An empty input list runs no statement and returns 0.
                    sql = sql.Trim(',') + ")";
                    command.CommandText = sql;
                    result = result + command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }

                return result;
            }
        }
    }
}
