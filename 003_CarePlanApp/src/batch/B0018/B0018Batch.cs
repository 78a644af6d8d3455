/*
 * Drives the resend of receive notifications. The first method lists the RECEIVE_ID values flagged
 * for resend as a JSON object. The second takes back per-ID results and, inside one transaction,
 * clears the flag only for the IDs reported "OK".
 */
using System.Text.Json;
using CarePlanAppCommon.batch;
using CarePlanApp.model;

namespace CarePlanApp.batch.B0018;

/// <summary>
/// 受信再送バッチの処理を行うバッチクラス
/// </summary>
public class B0018Batch : BaseBatch {

    private B0018Mapper mapper = new B0018Mapper();

    private const string エラーメッセージID = "ERR-0009-0001";

    /// <summary>
    /// 受信再送バッチを処理する、public メソッド
    /// </summary>
    /// <returns>再実行するIDリスト</returns>
    public string 受信再送対象受信IDリスト取得() {

        BeginLog();
        log.Debug("受信再送受信IDリスト取得");

        ReceiveIdJson 受信再送対象受信IDリストJSON = new ReceiveIdJson(
            mapper.受信再送対象受信IDリスト取得().Select(item => item.RECEIVE_ID).ToList()
        );

        // 結果情報をapiにセット
        string 受信結果情報Json文字列 = JsonSerializer.Serialize(受信再送対象受信IDリストJSON);

        log.Debug("受信再送受信IDリスト取得 受信IDリスト:" + 受信結果情報Json文字列);
        EndLog();

        return 受信結果情報Json文字列;
    }

    /// <summary>
    /// 受信再送対象受信IDリスト更新処理を行う、postメソッド
    /// </summary>
    /// <param name="受信結果情報Json文字列">受信結果情報のJson文字列</param>
    public void 受信再送対象受信IDリスト更新(string 受信結果情報Json文字列) {

        BeginLog();

        try {
            log.Debug("受信再送対象受信IDリスト更新 開始 受信結果情報Json文字列:" + 受信結果情報Json文字列);
            BeginTransaction();
            List<ReceiveResultJson>? 受信結果情報List = JsonSerializer.Deserialize<List<ReceiveResultJson>>(受信結果情報Json文字列);
            List<string>? 受信結果情報正常List = 受信結果情報List?.Where(item => "OK".Equals(item.result)).Select(item => item.receive_id).ToList();

            // 新規追加のAPIに対して受信IDが１件も渡されない場合は処理を行わない
            if (受信結果情報正常List?.Count == 0) {
                return;
            }

            // 受信結果情報更新
            int 更新件数 = mapper.受信再送対象受信IDリスト更新(受信結果情報正常List);
            log.Debug($"受信再送対象受信IDリスト更新 終了 更新件数:{更新件数}");
            Commit();
        } catch (Exception e) {
            log.Error(e);
            throw new BatchError(エラーメッセージID);
        } finally {
            EndTransaction();
        }

        EndLog();
    }
}
