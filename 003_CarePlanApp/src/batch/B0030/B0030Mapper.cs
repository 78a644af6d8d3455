/*
 * Returns drafts, meaning SEND_DATA rows with no RECEIVE_ID, with their item rows, newest draft
 * time first. Consecutive rows sharing a DRAFT_ID are folded into one SendDataInfo. The
 * device-name argument picks the filter: "none" keeps drafts whose registering device is null or
 * empty. A value starting with a backslash keeps drafts whose device equals the rest of the
 * string. Any other value applies no device filter. Empty office IDs, messages and file names come
 * back as NULL, and a missing or empty service name comes back as 不明.
 */
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;
using System;
using System.Collections.Generic;

namespace CarePlanApp.batch.B0030
{
    public class B0030Mapper : BaseMapper
    {
        /// <summary>
        /// 下書き一覧データを取得する
        /// </summary>
        /// <returns></returns>
        public List<SendDataInfo> 下書き一覧データ取得(string 端末名)
        {
            var result = new List<SendDataInfo>();

            using (var cmd = GetConnection().CreateCommand())
            {
                // For example, the argument \PC01 filters on REGIST_DEVICE_NAME = PC01.
                bool isNetworkDevice = 端末名.StartsWith('\\');

                //データ取得
                cmd.CommandText =
                    "SELECT s.DRAFT_ID, s.RECEIVE_ID, NULLIF(s.SEND_TO_OFFICE_ID, '') SEND_TO_OFFICE_ID, NULL SEND_TO_OFFICE_NAME, " +
                    "s.SEND_DATE, s.DRAFT_TIME, s.OPEN_FLAG, NULLIF(s.MESSAGES, '') MESSAGES, s.REGIST_DEVICE_NAME, " +
                    "s.SEND_TO_SERVICE_CODE, IFNULL(NULLIF(scm.SERVICE_NAME, ''), '不明') SEND_TO_SERVICE_NAME, sd.SEND_ITEM_ID, NULLIF(sd.FILE_NAME, '') FILE_NAME " +
                    "FROM SEND_DATA s " +
                    "LEFT OUTER JOIN SEND_DATA_ITEM sd ON s.DRAFT_ID = sd.DRAFT_ID " +
                    "LEFT OUTER JOIN SERVICE_CODE_MASTER scm ON scm.SERVICE_CODE = s.SEND_TO_SERVICE_CODE " +
                    "WHERE s.RECEIVE_ID IS NULL " +
                    (端末名 == "none" ? "AND IFNULL(s.REGIST_DEVICE_NAME, '') = '' " : (isNetworkDevice ? "AND s.REGIST_DEVICE_NAME = @REGIST_DEVICE_NAME " : string.Empty)) +
                    "ORDER BY s.DRAFT_TIME DESC, s.DRAFT_ID DESC, sd.SEND_ITEM_ID ";
                
                // The parameter is bound only in the backslash case, the only case whose SQL text
                // contains @REGIST_DEVICE_NAME.
                if (isNetworkDevice)
                {
                    // Substring(1, Length - 1) drops just the leading backslash.
                    DAOUtil.AddParameterWithValue(cmd, "@REGIST_DEVICE_NAME", 端末名.Substring(1, 端末名.Length - 1));
                }

                using (var reader = cmd.ExecuteReader())
                {
                    SendDataInfo? sendDataInfo = null;
                    while (reader.Read())
                    {
                        // DRAFT_ID is read as a long and compared as text with the current entry's
                        // ID; the ORDER BY keeps each draft's rows adjacent, so one comparison is
                        // enough.
                        if (sendDataInfo?.DRAFT_ID != ((long)reader["DRAFT_ID"]).ToString())
                        {
                            //前の送信ID、下書きID判定
                            sendDataInfo = new SendDataInfo(reader);
                            result.Add(sendDataInfo);
                        }
                        // A null SEND_ITEM_ID comes from a draft with no item rows in the outer
                        // join, which then keeps an empty item list.
                        if (DbDataReaderEx.GetStringNullable(reader, "SEND_ITEM_ID") != null)
                        {
                            sendDataInfo.SendDataItemInfoList.Add(new SendDataItemInfo(reader));
                        }
                    }
                    return result;
                }
            }
        }
    }
}
