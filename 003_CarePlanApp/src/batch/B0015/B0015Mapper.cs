/*
 * Sets OPEN_FLAG to 1 on SEND_DATA rows whose RECEIVE_ID is in the list, using parameterized
 * UPDATE statements of at most 100 IDs each, and returns the summed affected-row count.
 */
using CarePlanApp.util;
using CarePlanApp.web;
using System.Data.Common;

namespace CarePlanApp.batch.B0015;
public class B0015Mapper : BaseMapper {

    /// <summary>
    /// 開封情報受信連携の開封フラグ更新
    /// </summary>
    /// <param name="受信IDリスト">受信IDリスト</param>
    /// <returns>更新件数</returns>
    public int 開封情報受信連携開封フラグ更新(List<string>? 受信IDリスト) {

        using DbCommand command = GetConnection().CreateCommand();
        int 更新件数 = 0;

        if (受信IDリスト?.Count > 0) {
            // paramIndex is not reset per chunk, so 250 IDs run as chunks of 100, 100 and 50,
            // bound as @受信ID1–100, @受信ID101–200 and @受信ID201–250. Parameters.Clear keeps each
            // statement bound to its own chunk only.
            int paramIndex = 1;
            // SQLインジェクション緩和のためのパラメータ付きの処理
            foreach (string[] array in 受信IDリスト.Chunk(100)) {
                string sql = "UPDATE SEND_DATA SET OPEN_FLAG = 1 WHERE RECEIVE_ID IN ( ";
                foreach (string 受信ID in array) {
                    sql += "@受信ID" + paramIndex + ",";
                    DAOUtil.AddParameterWithValue(command, "@受信ID" + paramIndex, 受信ID ?? String.Empty);
                    paramIndex++;
                }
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
