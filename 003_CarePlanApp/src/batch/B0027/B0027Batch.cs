/*
 * Returns the received-data list, each entry carrying its item rows, by delegating to B0027Mapper
 * between the base class's begin and end log calls.
 */
using System.Collections.Generic;
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.web;

namespace CarePlanApp.batch.B0027
{
    public class B0027Batch : BaseBatch
    {
        /// <summary>
        /// ローカル受信一覧データを取得
        /// </summary>
        /// <returns></returns>
        public List<ReceiveDataInfo> ローカル受信データ一覧取得()
        {
            BeginLog();
            var list = mapper.受信データ一覧取得();
            EndLog();

            return list;
        }

        /// <summary>
        /// Mapper
        /// </summary>
        private B0027Mapper mapper = new B0027Mapper();
    }
}
