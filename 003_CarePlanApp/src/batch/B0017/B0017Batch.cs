/*
 * Stores an incoming operation status, given as JSON, in SERVER_HEALTH_STATUS. The newest stored
 * row is read first. 稼働状況ステータス処理判定 compares that row's HEALTH_ID with operation_id to choose
 * insert, update or nothing, and only then is a transaction opened for the chosen write. Every
 * failure is logged and rethrown as BatchError ERR-0009-0001.
 */
using System.Text.Json;
using CarePlanAppCommon.batch;
using CarePlanApp.model;

namespace CarePlanApp.batch.B0017;
public class B0017Batch : BaseBatch {

    private B0017Mapper mapper = new B0017Mapper();

    private const string エラーメッセージID = "ERR-0009-0001";

    private enum DB処理判定値 {
        NONE = 0,
        UPDATE = 1,
        INSERT = 2
    }

    /// <summary>
    /// Chooses INSERT when the stored HEALTH_ID is null or empty, UPDATE when it differs from
    /// operation_id as text, and NONE when they match. For example, stored "2" against incoming 3
    /// gives UPDATE, while stored "3" gives NONE.
    /// </summary>
    private DB処理判定値 稼働状況ステータス処理判定(OperationStatusJson 稼働状況ステータス_サーバ情報, ServerHealthStatus 稼働状況ステータス_クライアント情報) {

        BeginLog();
        string 稼働状況ID_サーバ情報 = 稼働状況ステータス_サーバ情報.operation_id.ToString();
        string 稼働状況ID_クライアント情報 = 稼働状況ステータス_クライアント情報.HEALTH_ID ?? string.Empty;

        DB処理判定値 処理判定値 = DB処理判定値.NONE;

        if (string.IsNullOrEmpty(稼働状況ID_クライアント情報)) {
            処理判定値 = DB処理判定値.INSERT;
        } else if (!稼働状況ID_クライアント情報.Equals(稼働状況ID_サーバ情報)) {
            処理判定値 = DB処理判定値.UPDATE;
        }

        EndLog();

        return 処理判定値;
    }

    /// <summary>
    /// 稼働状況ステータス登録のpost処理
    /// </summary>
    /// <param name="稼働状況ステータスJson文字列">稼働状況ステータスJson文字列</param>
    public int 稼働状況ステータス登録(string 稼働状況ステータスJson文字列) {

        BeginLog();

        try {
            log.Debug("稼働状況ステータス登録 稼働状況ステータスJson文字列:" + 稼働状況ステータスJson文字列);
            int 更新件数 = 0;

            // A JSON null body falls back to a default OperationStatusJson, whose values are then
            // compared and, for INSERT or UPDATE, written as they stand.
            OperationStatusJson 稼働状況ステータス_サーバ情報 = JsonSerializer.Deserialize<OperationStatusJson>(稼働状況ステータスJson文字列) ?? new OperationStatusJson();
            ServerHealthStatus 稼働状況ステータス_クライアント情報 = mapper.最新稼働状況ステータス();

            var 処理判定値 = 稼働状況ステータス処理判定(稼働状況ステータス_サーバ情報, 稼働状況ステータス_クライアント情報);
            log.Debug($"DB処理判定値:{処理判定値}");

            BeginTransaction();

            switch (処理判定値) {
                case DB処理判定値.UPDATE:
                    log.Debug($"稼働状況ステータス(クライアント)更新(UPDATE)");
                    更新件数 = mapper.稼働状況ステータス更新(稼働状況ステータス_サーバ情報, 稼働状況ステータス_クライアント情報.HEALTH_ID);
                    break;
                case DB処理判定値.INSERT:
                    log.Debug($"稼働状況ステータス(クライアント)登録(INSERT)");
                    更新件数 = mapper.稼働状況ステータス登録(稼働状況ステータス_サーバ情報);
                    break;
                default:
                    log.Debug($"稼働状況ステータス(クライアント)登録なし");
                    break;
            }
            // Commit runs only after an actual write. For NONE, the finally block still ends the
            // transaction, with no commit.
            if (処理判定値 != DB処理判定値.NONE) {
                log.Debug($"稼働状況ステータス(クライアント)の「更新件数、登録件数」:{更新件数}");
                Commit();
            }
        } catch (Exception e) {
            log.Error(e);
            throw new BatchError(エラーメッセージID);
        } finally {
            EndTransaction();
        }

        EndLog();

        return 0;
    }
}
