/*
 * Loads one receipt with two queries on the same command. The first reads the RECEIVE_DATA header
 * by ID. The second reads its RECEIVE_ITEM_DATA rows in item-ID order and appends them to the
 * header's item list.
 */
using CarePlanApp.model;
using CarePlanApp.util;

namespace CarePlanApp.batch.B0028
{
    public class B0028Mapper : web.BaseMapper
    {
        /// <summary>
        /// 受信データを取得する
        /// </summary>
        /// <returns></returns>
        public ReceiveDataInfo? 受信データ情報取得(string 受信ID)
        {
            ReceiveDataInfo? ret = null;

            using (var cmd = GetConnection().CreateCommand())
            {
                //map受信データ情報
                cmd.CommandText = "SELECT * FROM RECEIVE_DATA WHERE RECEIVE_ID = @受信ID";
                DAOUtil.AddParameterWithValue(cmd, "@受信ID", 受信ID);

                using (var reader = cmd.ExecuteReader())
                {
                    // Only the first matching header row is mapped.
                    if (reader.Read())
                    {
                        ret = new ReceiveDataInfo(reader);
                    }
                }
                
                //map受信明細情報
                cmd.CommandText = "SELECT * FROM RECEIVE_ITEM_DATA WHERE RECEIVE_ID = @受信ID ORDER BY RECEIVE_ITEM_ID";
                DAOUtil.AddParameterWithValue(cmd, "@受信ID", 受信ID);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // When no header matched, ret is null, so the item rows are read and
                        // dropped and the method returns null.
                        ret?.ReceiveItemDataInfoList?.Add(new ReceiveItemDataInfo(reader));
                    }
                }

                return ret;
            }
        }
    }
}
