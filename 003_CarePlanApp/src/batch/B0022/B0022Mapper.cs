/*
 * Database access for the attached-file export. It reads one RECEIVE_DATA header and its
 * RECEIVE_ITEM_DATA details by receive ID, sets the FILES column of the given details to NULL, and
 * sets OPEN_FLAG on the header. Every statement is parameterized, and the two updates return
 * affected-row counts that the batch logs or checks.
 */
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;

using System.Data.Common;

namespace CarePlanApp.batch.B0022;

/// <summary>
/// B0022バッチ マッパークラス
/// </summary>
public class B0022Mapper : BaseMapper {

    /// <summary>
    /// 受信データ取得
    /// </summary>
    /// <param name="受信ID">受信ID</param>
    /// <returns>受信データ情報</returns>
    public ReceiveDataInfo 受信データ取得(string 受信ID) {

        using DbCommand command = GetConnection().CreateCommand();
        command.CommandText = "SELECT RECEIVE_ID,SEND_FROM_OFFICE_ID, RECEIVE_DATE, RESEND_RECEIVE_NOTIFICATION_FLAG, OPEN_FLAG, "
                            + "OPEN_RE_NOTIFICATION_FLAG, MESSAGES, CSV_VERSION, SEND_FROM_OFFICE_NAME,SEND_TO_SERVICE_CODE,SEND_TO_SERVICE_NAME FROM RECEIVE_DATA WHERE RECEIVE_ID = @受信ID ORDER BY RECEIVE_ID ";

        DAOUtil.AddParameterWithValue(command, "@受信ID", 受信ID);

        using DbDataReader reader = command.ExecuteReader();
        reader.Read();
        return new ReceiveDataInfo(reader);
    }

    /// <summary>
    /// 受信データ明細取得
    /// </summary>
    /// <param name="受信ID">受信ID</param>
    /// <returns>受信データ明細情報</returns>
    public List<ReceiveItemDataInfo> 受信データ明細取得(string 受信ID) {

        using DbCommand command = GetConnection().CreateCommand();
        // Ordering by RECEIVE_ITEM_ID fixes the order in which the batch writes the files.
        command.CommandText = "SELECT RECEIVE_ID,RECEIVE_ITEM_ID, FILE_NAME, FILES FROM RECEIVE_ITEM_DATA WHERE RECEIVE_ID = @受信ID ORDER BY RECEIVE_ID, RECEIVE_ITEM_ID";

        DAOUtil.AddParameterWithValue(command, "@受信ID", 受信ID);

        using DbDataReader reader = command.ExecuteReader();
        List<ReceiveItemDataInfo> 受信データ明細情報List = new List<ReceiveItemDataInfo>();

        while (reader.Read()) {
            var 添付ファイル情報 = new ReceiveItemDataInfo(reader);
            // FILES is copied only when it is not NULL, so details whose binary was already
            // cleared keep whatever the ReceiveItemDataInfo constructor set.
            if (DBNull.Value != reader["FILES"]) {
                添付ファイル情報.FILES = (byte[])reader["FILES"];
            }

            受信データ明細情報List.Add(添付ファイル情報);
        }

        return 受信データ明細情報List;
    }

    /// <summary>
    /// バイナリデータ削除
    /// </summary>
    /// <param name="受信ID">受信ID</param>
    /// <param name="受信明細IDリスト">受信明細IDリスト</param>
    /// <returns>バイナリデータ削除件数</returns>
    public int バイナリデータ削除(string 受信ID, List<string> 受信明細IDリスト) {

        using DbCommand command = GetConnection().CreateCommand();

        // An empty list returns 0 without running SQL, because an empty IN list would not be valid
        // SQL.
        if (受信明細IDリスト.Count == 0) {
            return 0;
        }

        string sql = "UPDATE RECEIVE_ITEM_DATA SET FILES = NULL WHERE RECEIVE_ID = @受信ID AND RECEIVE_ITEM_ID IN ( ";

        int index = 1;
        DAOUtil.AddParameterWithValue(command, "@受信ID", 受信ID);
        // All detail IDs go into one statement, with @受信ID bound once; e.g. two IDs give "... IN (
        // @受信明細ID1,@受信明細ID2)". There is no 100-ID chunking here.
        foreach (string item in 受信明細IDリスト) {
            sql += $"@受信明細ID{index},";
            DAOUtil.AddParameterWithValue(command, $"@受信明細ID{index}", item);
            index++;
        }

        sql = sql.Trim(',') + ")";

        command.CommandText = sql;

        return command.ExecuteNonQuery();
    }

    /// <summary>
    /// 開封フラグ更新
    /// </summary>
    /// <param name="受信ID">受信ID</param>
    /// <returns>開封フラグ更新件数</returns>
    public int 開封フラグ更新(string 受信ID) {

        using DbCommand command = GetConnection().CreateCommand();
        command.CommandText = "UPDATE RECEIVE_DATA SET OPEN_FLAG = 1 WHERE RECEIVE_ID = @受信ID";

        DAOUtil.AddParameterWithValue(command, "@受信ID", 受信ID);

        // Returns the number of RECEIVE_DATA rows set, and the batch treats 0 as a failure.
        return command.ExecuteNonQuery();
    }
}
