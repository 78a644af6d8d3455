/*
 * Handles RECEIVE_DATA for resend notifications. One query lists rows whose
 * RESEND_RECEIVE_NOTIFICATION_FLAG is 1, oldest RECEIVE_DATE first. One update sets that flag back
 * to 0 for the given IDs, in parameterized statements of at most 100 IDs, and returns the summed
 * affected-row count.
 */
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;
using System.Data.Common;

namespace CarePlanApp.batch.B0018;

/// <summary>
/// 受信再送バッチのマッパークラス
/// </summary>
public class B0018Mapper : BaseMapper {

    /// <summary>
    /// 受信再送対象受信IDリスト取得
    /// </summary>
    /// <returns>受信再送対象受信IDリスト</returns>
    public List<ReceiveDataInfo> 受信再送対象受信IDリスト取得() {

        using DbCommand command = GetConnection().CreateCommand();
        command.CommandText = "SELECT RECEIVE_ID, SEND_FROM_OFFICE_ID, RECEIVE_DATE, RESEND_RECEIVE_NOTIFICATION_FLAG, OPEN_FLAG, OPEN_RE_NOTIFICATION_FLAG, MESSAGES, CSV_VERSION, SEND_FROM_OFFICE_NAME,SEND_TO_SERVICE_CODE,SEND_TO_SERVICE_NAME "
            + "FROM RECEIVE_DATA WHERE RESEND_RECEIVE_NOTIFICATION_FLAG = 1 ORDER BY RECEIVE_DATE ";

        using DbDataReader reader = command.ExecuteReader();
        List<ReceiveDataInfo> 受信再送対象受信IDList = new List<ReceiveDataInfo>();
        while (reader.Read()) {
            受信再送対象受信IDList.Add(new ReceiveDataInfo(reader));
        }

        return 受信再送対象受信IDList;
    }

    /// <summary>
    /// 受信再送対象受信IDリスト更新
    /// </summary>
    /// <param name="受信結果情報正常リスト">受信結果情報正常リスト</param>
    /// <returns>更新件数</returns>
    public int 受信再送対象受信IDリスト更新(List<string>? 受信結果情報正常リスト) {

        using DbCommand command = GetConnection().CreateCommand();
        int 更新件数 = 0;

        if (受信結果情報正常リスト?.Count > 0) {
            // paramIndex runs on across chunks, so 150 IDs bind @受信ID1–100 in the first statement
            // and @受信ID101–150 in the second. Clearing Parameters after each run keeps only the
            // current chunk bound.
            int paramIndex = 1;
            // SQLインジェクション緩和のためのパラメータ付きの処理
            foreach (string[] array in 受信結果情報正常リスト.Chunk(100)) {
                string sql = "UPDATE RECEIVE_DATA SET RESEND_RECEIVE_NOTIFICATION_FLAG = 0 WHERE RECEIVE_ID IN ( ";
                foreach (string 受信ID in array) {
                    sql += "@受信ID" + paramIndex + ",";
                    // A null ID is bound as an empty string rather than as a database null.
                    DAOUtil.AddParameterWithValue(command, "@受信ID" + paramIndex, 受信ID ?? String.Empty);
                    paramIndex++;
                }
                // Trim removes the comma after the last placeholder, e.g. "( @受信ID1,@受信ID2,"
                // becomes "( @受信ID1,@受信ID2)".
                sql = sql.Trim(',') + ")";

                // コマンドにセットとUPDATE文の実行
                command.CommandText = sql;
                更新件数 += command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        return 更新件数;
    }
}
