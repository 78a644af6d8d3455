/*
 * Stores the device name in REGIST_DEVICE_NAME on the SEND_DATA row that has the given DRAFT_ID.
 */
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanAppCommon.batch;
using System.Data.Common;

namespace CarePlanApp.batch.B0059
{
    /// <summary>
    /// B0059 下書き情報登録
    /// </summary>
    public class B0059Mapper : BaseMapper
    {
        /// <summary>
        /// 端末名登録
        /// </summary>
        public int 端末名登録(string 下書きID, string 端末名)
        {
            using (DbCommand command = this.GetConnection().CreateCommand())
            {
                command.CommandText = "UPDATE SEND_DATA SET REGIST_DEVICE_NAME = @端末名 WHERE DRAFT_ID = @下書きID";
                DAOUtil.AddParameterWithValue(command, "@端末名", 端末名);
                DAOUtil.AddParameterWithValue(command, "@下書きID", 下書きID);
                // The UPDATE runs through ExecuteReader. Read finds no rows, and RecordsAffected
                // gives the number of rows updated: 0 when no row has that DRAFT_ID, which
                // B0059Batch logs as a warning.
                using (DbDataReader reader = command.ExecuteReader())
                {
                    reader.Read();
                    return reader.RecordsAffected;
                }
            }
        }

    }

}
