/*
 * Fetches one received-data record with its item rows by receive ID through B0028Mapper, logged at
 * begin and end; an unknown ID gives null.
 */
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.web;

namespace CarePlanApp.batch.B0028
{
    public class B0028Batch : BaseBatch
    {
        /// <summary>
        /// ローカル受信データ情報を取得
        /// </summary>
        public ReceiveDataInfo ローカル受信データ詳細取得(string 受信ID)
        {
            BeginLog();
            var data = mapper.受信データ情報取得(受信ID);
            EndLog();
            return data;
        }

        private B0028Mapper mapper = new B0028Mapper();
    }
}
