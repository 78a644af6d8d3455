/*
 * Read-side queries for receive data. 受信ID取得 finds unopened receive IDs, optionally filtered by
 * sender office and receiving service code, capped at the maximum count, with a flag when more
 * exist. The other two take those IDs and return file names, either as flat ID/name pairs or
 * grouped per receive record together with the sender office. Each list filter is written as an IN
 * clause with one numbered parameter per value.
 */
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;
using System.Data.Common;

namespace CarePlanApp.batch.B0072
{
    /// <summary>
    /// B0072 受信データ取得
    /// </summary>
    public class B0072Mapper : BaseMapper
    {
        // 最大取得可能件数
        const int 最大取得可能件数 = 1000;

        /// <summary>
        /// 受信ID取得
        /// 未開封の受信データから送信元事業所番号、送信先サービスコードに一致する受信IDを取得
        /// </summary>
        public List<string> 受信ID取得(string[] 送信元事業所番号, string[] 送信先サービスコード, out bool 残データ有フラグ)
        {
            using (DbCommand command = this.GetConnection().CreateCommand())
            {
                // Only unopened rows are candidates; each optional filter below appends an AND
                // clause.
                command.CommandText = "SELECT RECEIVE_ID FROM RECEIVE_DATA WHERE OPEN_FLAG = FALSE";

                // A null or empty array skips this filter instead of matching nothing.
                if (送信元事業所番号 != null && 送信元事業所番号.Length >= 1)
                {
                    command.CommandText = command.CommandText + " AND SEND_FROM_OFFICE_ID IN ( ";

                    // SQL条件指定パラメータ埋め込み
                    for (var i = 0; i < 送信元事業所番号.Length; i++)
                    {
                        // Example: two office numbers build "IN ( @送信元事業所番号0,@送信元事業所番号1,"; the
                        // trailing comma is trimmed before ")" is added, and the values travel as
                        // parameters, not as SQL text.
                        command.CommandText = command.CommandText + $"@送信元事業所番号{i},";
                        DAOUtil.AddParameterWithValue(command, $"@送信元事業所番号{i}", 送信元事業所番号[i]);
                    }
                    command.CommandText = command.CommandText.Trim(',') + ")";
                }

                if (送信先サービスコード != null && 送信先サービスコード.Length != 0)
                {
                    command.CommandText = command.CommandText + " AND SEND_TO_SERVICE_CODE IN ( ";

                    // SQL条件指定パラメータ埋め込み
                    for (var i = 0; i < 送信先サービスコード.Length; i++)
                    {
                        command.CommandText = command.CommandText + $"@送信先サービスコード{i},";
                        DAOUtil.AddParameterWithValue(command, $"@送信先サービスコード{i}", 送信先サービスコード[i]);
                    }
                    command.CommandText = command.CommandText.Trim(',') + ")";
                }

                // 取得制限付加(+1して取得することで、取得件数が最大取得可能件数を超えるか判定が可能)
                command.CommandText = command.CommandText + $" LIMIT {(最大取得可能件数 + 1)}";

                using (DbDataReader reader = command.ExecuteReader())
                {
                    List<string> ret = new List<string>();
                    while (reader.Read())
                    {
                        // RECEIVE_ID is cast directly to string, so the column has to hold
                        // non-null text.
                        ret.Add((string)reader["RECEIVE_ID"]);
                    }
                    // When 1001 rows come back, index 1000, the extra row, is removed so at most
                    // 1000 IDs are returned. 1000 or fewer rows leave the flag false.
                    if (ret.Count > 最大取得可能件数)
                    {
                        残データ有フラグ = true;
                        ret.RemoveAt(最大取得可能件数);
                    }
                    else
                    {
                        残データ有フラグ = false;
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// ファイル名一覧取得
        /// 受信データ明細テーブルから受信IDに紐づくファイル名を取得
        /// </summary>
        public List<TargetReceiveId> ファイル名一覧取得(List<string> 受信IDリスト)
        {

            // Callers pass at least one ID, because an empty list would leave the IN clause empty;
            // B0072Batch checks Count >= 1 before calling.
            using (DbCommand command = this.GetConnection().CreateCommand())
            {
                command.CommandText = "SELECT RECEIVE_ID,FILE_NAME FROM RECEIVE_ITEM_DATA WHERE RECEIVE_ID IN ( ";

                // SQL条件指定パラメータ埋め込み
                for (var i = 0; i < 受信IDリスト.Count; i++)
                {
                    command.CommandText = command.CommandText + $"@受信ID{i},";
                    DAOUtil.AddParameterWithValue(command, $"@受信ID{i}", 受信IDリスト[i]);
                }
                command.CommandText = command.CommandText.Trim(',') + ")";

                using (DbDataReader reader = command.ExecuteReader())
                {
                    List<TargetReceiveId> ret = new List<TargetReceiveId>();
                    while (reader.Read())
                    {
                        // Each row becomes one TargetReceiveId, so a receive ID appears once for
                        // every file in its detail rows.
                        ret.Add(new TargetReceiveId(reader));
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// 受信データ情報一覧取得
        /// </summary>
        public List<ReceiveFileName> 受信データ情報一覧取得(List<string> 受信IDリスト)
        {
            var ret = new List<ReceiveFileName>();

            using (DbCommand command = this.GetConnection().CreateCommand())
            {
                // The LEFT OUTER JOIN keeps receive records that have no detail rows.
                command.CommandText = "SELECT r.RECEIVE_ID,SEND_FROM_OFFICE_ID,FILE_NAME FROM RECEIVE_DATA r LEFT OUTER JOIN RECEIVE_ITEM_DATA rm ON rm.RECEIVE_ID = r.RECEIVE_ID WHERE r.RECEIVE_ID IN ( ";

                // SQL条件指定パラメータ埋め込み
                for (var i = 0; i < 受信IDリスト.Count; i++)
                {
                    command.CommandText = command.CommandText + $"@受信ID{i},";
                    DAOUtil.AddParameterWithValue(command, $"@受信ID{i}", 受信IDリスト[i]);
                }
                command.CommandText = command.CommandText.Trim(',') + ")";

                // Newest RECEIVE_DATE comes first. Rows of one receive ID end up next to each
                // other, which the grouping loop below relies on, with files in RECEIVE_ITEM_ID
                // order.
                command.CommandText = command.CommandText + "ORDER BY RECEIVE_DATE DESC, rm.RECEIVE_ID DESC, RECEIVE_ITEM_ID ";

                using (DbDataReader reader = command.ExecuteReader())
                {
                    ReceiveFileName? receiveFileName = null;
                    while (reader.Read())
                    {
                        // A new group starts whenever RECEIVE_ID changes, and the first row always
                        // starts one because receiveFileName is null. Example: rows R2/a, R2/b,
                        // R1/c give R2 holding a and b, then R1 holding c.
                        if (receiveFileName?.RECEIVE_ID != (string)reader["RECEIVE_ID"])
                        {
                            receiveFileName = new ReceiveFileName(reader);
                            ret.Add(receiveFileName);
                        }
                        receiveFileName.FILE_NAME.Add((string)reader["FILE_NAME"]);

                    }

                    return ret;
                }
            }
        }
    }
}
