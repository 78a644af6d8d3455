/*
 * Returns the sent-data list, records that have a RECEIVE_ID, each with its item rows, by
 * delegating to B0032Mapper between the base class's begin and end log calls.
 */
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanAppCommon;
using System.Collections.Generic;

namespace CarePlanApp.batch.B0032
{
    public class B0032Batch : BaseBatch
    {
        /// <summary>
        /// Mapper
        /// </summary>
        private B0032Mapper mapper = new B0032Mapper();

        /// <summary>
        /// 送信一覧データ取得
        /// </summary>
        /// <returns></returns>
        public List<SendDataInfo> 送信一覧データ取得()
        {
            BeginLog();
            var list = mapper.送信一覧データ取得();
            EndLog();
            return list;
        }
    }
}
