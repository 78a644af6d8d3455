/*
 * Returns the count of SEND_DATA rows that have no RECEIVE_ID, with the mapper query placed
 * between begin and end logging.
 */
using CarePlanAppCommon.batch;

namespace CarePlanApp.batch.B0020;

/// <summary>
/// 10分毎の送信バッチの処理フラグ取得バッチ
/// </summary>
public class B0020Batch : BaseBatch {

    public long 通知バッチ() {

        BeginLog();
        long レコードカウント = mapper.通知バッチ情報取得();
        EndLog();

        return レコードカウント;
    }

    B0020Mapper mapper = new B0020Mapper();
}
