/*
 * Logs in the personal user by delegating to B0025Batch.個人ユーザログイン. Once that call returns, it logs
 * LOGIN SUCCESS and returns "0".
 */
using CarePlanApp.batch.B0025;
using CarePlanAppCommon.batch;

namespace CarePlanApp.batch.B0060
{
    /// <summary>
    /// B0060 個人ユーザ自動ログイン
    /// </summary>
    public class B0060Batch : BaseBatch
    {
        /// <summary>
        /// 個人ユーザ自動ログイン
        /// </summary>
        public string 個人ユーザ自動ログイン(string 個人ユーザID, string 個人ユーザパスワード)
        {
            BeginLog();

            using (B0025Batch batch = new B0025Batch())
            {
                batch.個人ユーザログイン(個人ユーザID, 個人ユーザパスワード);

                log.Info("LOGIN SUCCESS");

                EndLog();
                return "0";
            }
        }
    }
}
