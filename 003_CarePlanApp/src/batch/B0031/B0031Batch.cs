/*
 * Returns one SEND_DATA record with its items through B0031Mapper, logged at begin and end; the ID
 * is matched against DRAFT_ID, and an unknown ID gives null.
 */
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.web;
using CarePlanAppCommon;

namespace CarePlanApp.batch.B0031
{
    public class B0031Batch : BaseBatch
    {
        private B0031Mapper mapper = new B0031Mapper();

        /// <summary>
        /// 送信データ詳細取得
        /// </summary>
        /// <param name="送信ID"></param>
        /// <returns></returns>
        public SendDataInfo 送信データ詳細取得(string 送信ID)
        {
            BeginLog();
            var data = mapper.送信データ詳細取得(送信ID);
            EndLog();
            return data;
        }
    }
}
