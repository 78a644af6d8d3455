/*
 * Reads and writes SERVER_HEALTH_STATUS for the operation-status batch. One query returns the
 * newest row by HEALTH_ADD_DATE, and two parameterized commands either rewrite the rows carrying a
 * given HEALTH_ID or append a new row. Both writes bind the same five values from an
 * OperationStatusJson, store operation_id as its string form in HEALTH_ID, and return the
 * affected-row count.
 */
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;
using System.Data.Common;

namespace CarePlanApp.batch.B0017;

/// <summary>
/// 稼働状況ステータスのMapper
/// </summary>
public class B0017Mapper : BaseMapper {

    /// <summary>
    /// 稼働状況ステータスのMapper: 最新稼働状況ステータス
    /// </summary>
    /// <returns>稼働状況ステータス情報</returns>
    public ServerHealthStatus 最新稼働状況ステータス() {

        using DbCommand command = GetConnection().CreateCommand();
        // Descending HEALTH_ADD_DATE with LIMIT 1 picks the most recent entry. When several rows
        // share the newest date, the database decides which one is returned.
        command.CommandText = "SELECT HEALTH_ID, MAINTENANCE_FLAG, HEALTH_TITLE, HEALTH_MESSAGE, HEALTH_ADD_DATE "
            + "FROM SERVER_HEALTH_STATUS ORDER BY HEALTH_ADD_DATE DESC LIMIT 1 ";

        using DbDataReader reader = command.ExecuteReader();

        if (reader.Read()) {
            return new ServerHealthStatus(reader);
        } else {
            // An empty table yields a default ServerHealthStatus, which the batch treats as having
            // no stored ID when its HEALTH_ID is null or empty.
            return new ServerHealthStatus();
        }
    }

    /// <summary>
    /// 稼働状況ステータスのMapper: 稼働状況ステータス更新
    /// </summary>
    /// <param name="稼働状況ステータス_サーバ情報"></param>
    /// <returns>更新件数</returns>
    public int 稼働状況ステータス更新(OperationStatusJson 稼働状況ステータス_サーバ情報, string 稼働状況ID_クライアント情報) {

        using DbCommand command = GetConnection().CreateCommand();

        // A null argument falls back to defaults, so the member access below does not fail.
        var operationStatusJson = 稼働状況ステータス_サーバ情報 ?? new OperationStatusJson();
        var 稼働状況ID = 稼働状況ID_クライアント情報 ?? String.Empty;

        // HEALTH_ID itself is overwritten with the new operation_id, so the WHERE clause must use
        // the old client-side ID. Every row carrying that old ID is changed.
        command.CommandText = "UPDATE SERVER_HEALTH_STATUS SET HEALTH_ID = @稼働状況ステータス, MAINTENANCE_FLAG = @メンテナンスフラグ, HEALTH_TITLE = @稼働状況タイトル, HEALTH_MESSAGE = @稼働状況メッセージ, HEALTH_ADD_DATE = @稼働状況登録日 WHERE HEALTH_ID = @稼働状況ID_クライアント ";

        DAOUtil.AddParameterWithValue(command, "@稼働状況ステータス", operationStatusJson.operation_id.ToString());
        DAOUtil.AddParameterWithValue(command, "@メンテナンスフラグ", operationStatusJson.maintenance_flag);
        DAOUtil.AddParameterWithValue(command, "@稼働状況タイトル", operationStatusJson.operation_title);
        DAOUtil.AddParameterWithValue(command, "@稼働状況メッセージ", operationStatusJson.operation_message);
        DAOUtil.AddParameterWithValue(command, "@稼働状況登録日", operationStatusJson.operation_ADD_DATE_TIME);
        DAOUtil.AddParameterWithValue(command, "@稼働状況ID_クライアント", 稼働状況ID);

        return command.ExecuteNonQuery();
    }

    /// <summary>
    /// 稼働状況ステータスのMapper: 稼働状況ステータス登録
    /// </summary>
    /// <param name="稼働状況ステータス_サーバ情報"></param>
    public int 稼働状況ステータス登録(OperationStatusJson 稼働状況ステータス_サーバ情報) {

        using DbCommand command = GetConnection().CreateCommand();
        var operationStatusJson = 稼働状況ステータス_サーバ情報 ?? new OperationStatusJson();

        command.CommandText = "INSERT INTO SERVER_HEALTH_STATUS( HEALTH_ID, MAINTENANCE_FLAG, HEALTH_TITLE, HEALTH_MESSAGE, "
            + "HEALTH_ADD_DATE ) VALUES( @稼働状況ステータス, @メンテナンスフラグ, @稼働状況タイトル, @稼働状況メッセージ, @稼働状況登録日 ) ";

        DAOUtil.AddParameterWithValue(command, "@稼働状況ステータス", operationStatusJson.operation_id.ToString());
        DAOUtil.AddParameterWithValue(command, "@メンテナンスフラグ", operationStatusJson.maintenance_flag);
        DAOUtil.AddParameterWithValue(command, "@稼働状況タイトル", operationStatusJson.operation_title);
        DAOUtil.AddParameterWithValue(command, "@稼働状況メッセージ", operationStatusJson.operation_message);
        DAOUtil.AddParameterWithValue(command, "@稼働状況登録日", operationStatusJson.operation_ADD_DATE_TIME);

        return command.ExecuteNonQuery();
    }
}
