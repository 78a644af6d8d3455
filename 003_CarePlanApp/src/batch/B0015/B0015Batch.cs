/*
 * Takes a JSON object holding receive IDs and, inside one transaction, marks the SEND_DATA rows
 * with those IDs as opened, reporting any failure as BatchError ERR-0009-0001.
 */
using System.Text.Json;
using CarePlanAppCommon.batch;
using CarePlanApp.model;

namespace CarePlanApp.batch.B0015;
public class B0015Batch : BaseBatch {

    private B0015Mapper mapper = new B0015Mapper();

    private const string エラーメッセージID = "ERR-0009-0001";

    /// <summary>
    /// 開封情報受信連携のpost処理
    /// </summary>
    /// <param name="開封結果情報Json文字列">開封結果情報のJson文字列</param>
    public int 開封情報受信連携(string 開封結果情報Json文字列) {

        BeginLog();

        try {
            BeginTransaction();
            log.Debug("開封情報受信連携 開始 開封結果情報Json文字列:" + 開封結果情報Json文字列);
            List<string>? 受信IDリスト = JsonSerializer.Deserialize<ReceiveIdJson>(開封結果情報Json文字列)?.receive_id;

            // An empty list skips the update and Commit. A null list, from a missing property or
            // JSON null, passes this test, and the mapper then updates nothing.
            if (受信IDリスト?.Count != 0) {
                int 更新件数 = mapper.開封情報受信連携開封フラグ更新(受信IDリスト);
                log.Debug($"送信データ(クライアント)更新件数:{更新件数}");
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
