/*
 * Counts SEND_DATA rows whose RECEIVE_ID is NULL. COUNT always yields one row, and the value is
 * unboxed straight to long, so any other boxed numeric type would throw InvalidCastException.
 */
using CarePlanApp.web;
using System.Data.Common;

namespace CarePlanApp.batch.B0020;

/// <summary>
/// 10分毎の送信バッチの処理フラグ取得バッチ  マッパー
/// </summary>
public class B0020Mapper : BaseMapper {

    /// <summary>
    /// 10分毎の送信バッチの処理フラグ取得バッチ  マッパー
    /// </summary>
    /// <returns>送信データ連携管理情報</returns>
    public long 通知バッチ情報取得() {

        using DbCommand command = GetConnection().CreateCommand();
        command.CommandText = "SELECT COUNT(0) FROM SEND_DATA WHERE RECEIVE_ID IS NULL";

        using DbDataReader reader = command.ExecuteReader();
        reader.Read();
        return (long)reader.GetValue(0);
    }
}
