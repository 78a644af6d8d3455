/*
 * Builds the received-data list from one joined query of RECEIVE_DATA and RECEIVE_ITEM_DATA.
 * Consecutive rows sharing a RECEIVE_ID are folded into one ReceiveDataInfo, and each joined item
 * row is added to that entry's item list.
 */
using CarePlanApp.model;
using CarePlanApp.util;
using System.Collections.Generic;

namespace CarePlanApp.batch.B0027
{
    public class B0027Mapper : web.BaseMapper
    {
        /// <summary>
        /// 受信データを取得する
        /// </summary>
        /// <returns></returns>
        public List<ReceiveDataInfo> 受信データ一覧取得()
        {
            var result = new List<ReceiveDataInfo>();

            using (var cmd = GetConnection().CreateCommand())
            {
                // The LEFT OUTER JOIN keeps receipts with no items, and the sort keeps all rows of
                // one receipt adjacent, which the grouping loop below depends on.
                cmd.CommandText = "SELECT r.*,rm.RECEIVE_ITEM_ID,rm.FILE_NAME FROM RECEIVE_DATA r LEFT OUTER JOIN RECEIVE_ITEM_DATA rm ON rm.RECEIVE_ID = r.RECEIVE_ID ORDER BY r.RECEIVE_DATE DESC,rm.RECEIVE_ID DESC,rm.RECEIVE_ITEM_ID";

                using (var reader = cmd.ExecuteReader())
                {
                    ReceiveDataInfo? receiveDataInfo = null;
                    while (reader.Read())
                    {
                        //前の受信IDと判定
                        if (receiveDataInfo?.RECEIVE_ID != (string)reader["RECEIVE_ID"])
                        {
                            // A changed ID starts a new entry; for example, rows A/1, A/2, B/null
                            // give two entries: A with two items and B with none.
                            receiveDataInfo = new ReceiveDataInfo(reader);
                            result.Add(receiveDataInfo);
                        }
                        // A null item ID comes from a receipt with no joined item row, so nothing
                        // is added to its list.
                        if (DbDataReaderEx.GetStringNullable(reader, "RECEIVE_ITEM_ID") != null)
                        {
                            receiveDataInfo.ReceiveItemDataInfoList.Add(new ReceiveItemDataInfo(reader));
                        }
                    }
                    return result;
                }
            }
        }
    }
}
