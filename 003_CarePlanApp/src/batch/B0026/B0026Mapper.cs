/*
 * Reads the single newest SERVER_HEALTH_STATUS row, ordered by its add date, and maps it into a
 * ServerHealthStatus, or returns null when the table is empty.
 */
using CarePlanApp.model;
using CarePlanApp.util;

namespace CarePlanApp.batch.B0026
{
    public class B0026Mapper : web.BaseMapper
    {
        /// <summary>
        /// 最新の稼働状況ステータスを取得
        /// </summary>
        /// <returns></returns>
        public ServerHealthStatus? 最新稼働状況ステータス()
        {
            using (var cmd = GetConnection().CreateCommand())
            {
                // Sorting by HEALTH_ADD_DATE descending with LIMIT 1 keeps only the latest row.
                cmd.CommandText = @"SELECT HEALTH_ID, MAINTENANCE_FLAG, HEALTH_TITLE, HEALTH_MESSAGE, HEALTH_ADD_DATE FROM SERVER_HEALTH_STATUS ORDER BY HEALTH_ADD_DATE DESC LIMIT 1 ";
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return new ServerHealthStatus(reader);
                    }
                    else
                    {
                        // An empty table gives null, not an exception, so callers must check the
                        // result.
                        return null;
                    }
                }
            }
        }
    }
}
