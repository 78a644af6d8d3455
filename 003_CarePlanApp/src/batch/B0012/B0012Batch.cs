/*
 * Exchanges open-state data for received items as JSON: 開封済み受信IDリスト取得 returns the mapper's
 * RECEIVE_ID values wrapped in a ReceiveIdJson, and 受信結果情報判定 takes back a list of per-ID results.
 * Only when every result is exactly "OK" does it update the re-notification flags, in a
 * transaction of its own. Failures surface as BatchError.
 */
using System.Text.Json;
using CarePlanAppCommon.batch;
using CarePlanApp.model;

namespace CarePlanApp.batch.B0012;
public class B0012Batch : BaseBatch {

    private B0012Mapper mapper = new B0012Mapper();

    private const string エラーメッセージID = "ERR-0006-0004";

    /// <summary>
    /// 開封済み受信IDリスト取得のget処理
    /// </summary>
    public string 開封済み受信IDリスト取得() {

        BeginLog();
        string 受信結果情報Json文字列;

        try {
            log.Debug("開封済み受信IDリスト取得 開始");

            ReceiveIdJson 受信IdJson = new ReceiveIdJson(
                mapper.開封済み受信IDリスト取得().Select(item => item.RECEIVE_ID).ToList()
            );

            // 結果情報をapiにセット
            受信結果情報Json文字列 = JsonSerializer.Serialize(受信IdJson);
            log.Debug(" 開封済み受信IDリスト取得 終了 受信IDリスト:" + 受信結果情報Json文字列);

        } catch (Exception e) {
            log.Error(e);
            throw new BatchError(エラーメッセージID);
        }

        EndLog();

        return 受信結果情報Json文字列;
    }

    /// <summary>
    /// 受信結果情報判定のpost処理
    /// </summary>
    /// <param name="受信結果情報Json文字列">受信結果情報のJson文字列</param>
    /// <return>判定結果</return>
    public int 受信結果情報判定(string 受信結果情報Json文字列) {

        BeginLog();

        try {
            log.Debug("受信結果情報判定 開始 受信結果情報Json文字列:" + 受信結果情報Json文字列);

            List<ReceiveResultJson>? 受信結果情報Obj = JsonSerializer.Deserialize<List<ReceiveResultJson>>(受信結果情報Json文字列);
            // Matching is exact and case-sensitive, so a null result or "ok" counts as abnormal;
            // e.g. [{A,OK},{B,NG}] yields [B] and the call fails.
            List<string>? 受信結果情報異常List = 受信結果情報Obj?.Where(item => !"OK".Equals(item.result)).Select(item => item.receive_id).ToList();

            // 処理
            if (受信結果情報異常List?.Count > 0) {
                log.Debug("受信結果情報判定 結果 NG");
                throw new BatchError(エラーメッセージID);
            }

            // A JSON null body leaves both lists null, which skips the check above, so the update
            // then runs with an empty list.
            開封情報再通知フラグ更新(受信結果情報Obj ?? new List<ReceiveResultJson>());

            log.Debug("受信結果情報判定 結果 OK");

        } catch (BatchError) {
            throw;
        } catch (Exception e) {
            log.Error(e);
            throw new BatchError(エラーメッセージID);
        }

        EndLog();

        return 0;
    }

    /// <summary>
    /// 開封情報の再通知フラグ更新を行う
    /// </summary>
    /// <param name="受信結果情報Obj">受信結果情報Obj</param>
    private void 開封情報再通知フラグ更新(List<ReceiveResultJson> 受信結果情報Obj) {

        BeginTransaction();
        try {
            // 受信結果情報格納
            int 受信結果情報格納件数 = mapper.開封情報再通知フラグ更新(受信結果情報Obj);
            log.Debug($"開封情報再通知フラグ更新件数:{受信結果情報格納件数}");

            Commit();
        } catch (Exception e) {
            log.Error(e);
            throw new BatchError("ERR-0009-0001");
        } finally {
            EndTransaction();
        }
    }
}
