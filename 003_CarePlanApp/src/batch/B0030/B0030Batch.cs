/*
 * Lists unsent drafts for a device name through B0030Mapper and fills each draft's destination
 * office name from NativeAPI.Current. Any exception from the query or from the name lookups is
 * logged and rethrown as ERR-0006-0002.
 */
using System;
using System.Collections.Generic;
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.web;
using CarePlanAppCommon;

namespace CarePlanApp.batch.B0030
{
    public class B0030Batch : BaseBatch
    {
        private B0030Mapper mapper = new B0030Mapper();

        /// <summary>
        /// 下書き一覧データ取得
        /// </summary>
        /// <returns></returns>
        /// <exception cref="CarePlanAppCommon.batch.BatchError"></exception>
        public List<SendDataInfo> 下書き一覧データ取得(string 端末名)
        {
            BeginLog();
            List<SendDataInfo> list;

            try
            {
                //全データ取得
                list = mapper.下書き一覧データ取得(端末名);

                //事業所名称取得
                foreach (var item in list)
                {
                    // The mapper selects the office name column as NULL, so this lookup is the
                    // only source of the name.
                    item.SEND_TO_OFFICE_NAME = NativeAPI.Current.事業所名称取得(item.SEND_TO_OFFICE_ID);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // On this path EndLog is not reached.
                throw new CarePlanAppCommon.batch.BatchError("ERR-0006-0002");
            }

            EndLog();
            return list;
        }
    }
}
