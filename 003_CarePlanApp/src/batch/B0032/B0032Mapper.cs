/*
 * Builds the sent list from one query joining SEND_DATA and SEND_DATA_ITEM, restricted to records
 * with a RECEIVE_ID, newest send date first. Consecutive rows with the same DRAFT_ID are folded
 * into one SendDataInfo whose item list collects the joined item rows.
 */
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;
using System.Collections.Generic;

namespace CarePlanApp.batch.B0032
{
    public class B0032Mapper : BaseMapper
    {
        /// <summary>
        /// 送信一覧データを取得する
        /// </summary>
        /// <returns></returns>
        public List<SendDataInfo> 送信一覧データ取得()
        {
            var result = new List<SendDataInfo>();

            using (var cmd = GetConnection().CreateCommand())
            {
                // A null message or file name comes back as '－'. The LEFT OUTER JOIN keeps records
                // with no items, and the sort keeps each record's rows adjacent.
                cmd.CommandText = "SELECT s.DRAFT_ID, s.RECEIVE_ID, s.SEND_TO_OFFICE_ID, s.SEND_TO_OFFICE_NAME, s.SEND_DATE, s.DRAFT_TIME, s.OPEN_FLAG, COALESCE(s.MESSAGES, '－') MESSAGES, s.SEND_TO_OFFICE_ID, sd.SEND_ITEM_ID, COALESCE(sd.FILE_NAME, '－')  FILE_NAME,s.REGIST_DEVICE_NAME,s.SEND_TO_SERVICE_CODE,s.SEND_TO_SERVICE_NAME FROM SEND_DATA s LEFT OUTER JOIN SEND_DATA_ITEM sd ON s.DRAFT_ID = sd.DRAFT_ID WHERE s.RECEIVE_ID IS NOT NULL ORDER BY s.SEND_DATE DESC, s.DRAFT_ID DESC, sd.SEND_ITEM_ID ";

                using (var reader = cmd.ExecuteReader())
                {
                    SendDataInfo? sendDataInfo = null;
                    while (reader.Read())
                    {
                        // For example, rows 7/1, 7/2, 5/1 give two entries: 7 with two items and 5
                        // with one.
                        if (sendDataInfo?.DRAFT_ID != ((long)reader["DRAFT_ID"]).ToString())
                        {
                            //前の送信ID、下書きID判定
                            sendDataInfo = new SendDataInfo(reader);
                            result.Add(sendDataInfo);
                        }
                        // An item-less record has a null SEND_ITEM_ID and keeps an empty item
                        // list, even though its FILE_NAME column reads '－'.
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
