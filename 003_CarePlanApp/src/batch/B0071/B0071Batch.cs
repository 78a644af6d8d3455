/*
 * Answers a file-receive request. It first logs in the personal user configured in AppConfig. It
 * then asks B0072Batch.受信データ取得 for data matching the request's category, sender office numbers,
 * receiving service codes and target year-month. Its data and remaining-data flag are copied into
 * this class's own Result.
 */
using CarePlanApp.batch.B0025;
using CarePlanApp.batch.B0060;
using CarePlanApp.batch.B0072;
using CarePlanApp.util;
using CarePlanAppCommon.batch;
using CarePlanAppAPI.model;

namespace CarePlanApp.batch.B0071
{
    /// <summary>
    /// B0071 ファイル受信依頼応答
    /// </summary>
    public class B0071Batch : BaseBatch
    {


        /// <summary>
        /// 個人ユーザID
        /// </summary>
        private string 個人ユーザID = CarePlanApp.util.AppConfig.Get("user_id");

        /// <summary>
        /// 個人ユーザパスワード
        /// </summary>
        private string 個人ユーザパスワード = CarePlanApp.util.AppConfig.Get("user_password");

        /// <summary>
        /// ファイル受信依頼応答
        /// </summary>
        public Result ファイル受信依頼応答(LinkageReceiveDataInfo 受信データ連携情報)
        {
            BeginLog();

            // 個人ユーザ自動ログイン
            using (B0060Batch batch = new B0060Batch())
            {
                // Login completes, and B0060Batch is disposed, before the receive query starts.
                batch.個人ユーザ自動ログイン(個人ユーザID, 個人ユーザパスワード);
            }

            using (B0072Batch batch = new B0072Batch())
            {
                B0072Batch.Result ret = batch.受信データ取得(受信データ連携情報.receive_target_judgement_category,
                    受信データ連携情報.send_from_office_number,
                    受信データ連携情報.send_to_service_code,
                    受信データ連携情報.target_year_month);

                EndLog();

                return new Result
                {
                    受信データ = ret.受信データ,
                    残データ有フラグ = ret.残データ有フラグ
                };
            }
        }

        /// <summary>
        /// Same shape as B0072Batch.Result; 受信データ starts as an empty string until it is set.
        /// </summary>
        public class Result
        {
            /// <summary>
            /// True when more matching receive records existed than one call returns.
            /// </summary>
            public bool 残データ有フラグ { get; set; }
            public string 受信データ { get; set; } = string.Empty;
        }
    }
}
