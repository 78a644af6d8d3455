/*
 * Loads a send record with two queries on one command. The first reads the SEND_DATA row whose
 * DRAFT_ID equals the given ID. The second reads its SEND_DATA_ITEM rows in item-ID order and
 * appends them to the record's item list.
 */
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;

namespace CarePlanApp.batch.B0031
{
    public class B0031Mapper : BaseMapper
    {
        /// <summary>
        /// 送信データ詳細情報を返す
        /// </summary>
        /// <param name="送信ID"></param>
        /// <returns></returns>
        public SendDataInfo? 送信データ詳細取得(string 送信ID)
        {
            SendDataInfo? ret = null;

            using (var cmd = GetConnection().CreateCommand())
            {
                //送信データ情報取得
                cmd.CommandText = "SELECT * FROM SEND_DATA WHERE DRAFT_ID = @送信ID";
                DAOUtil.AddParameterWithValue(cmd, "@送信ID", 送信ID);

                using (var reader = cmd.ExecuteReader())
                {
                    // Only the first matching row is mapped.
                    if (reader.Read())
                    {
                        ret = new SendDataInfo(reader);
                    }
                }

                //送信データ明細情報取得
                cmd.CommandText = "SELECT * FROM SEND_DATA_ITEM WHERE DRAFT_ID = @送信ID ORDER BY SEND_ITEM_ID";
                DAOUtil.AddParameterWithValue(cmd, "@送信ID", 送信ID);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // If no header was found, item rows are read and discarded and null is
                        // returned.
                        ret?.SendDataItemInfoList?.Add(new SendDataItemInfo(reader));
                    }
                }

                return ret;
            }
        }
    }
}
