/*
 * Holds the SQL for editing drafts in SEND_DATA and their attachment rows in SEND_DATA_ITEM. Each
 * method opens its own command on the connection from GetConnection, so all of them run under
 * whatever transaction the caller has begun. The insert returns the new draft ID, the update
 * requires exactly one matching row, and the attachment methods delete or re-create a draft's
 * rows.
 */
using CarePlanApp.util;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;

namespace CarePlanApp.batch.B0008
{
    public class B0008Mapper : web.BaseMapper
    {

        /// <summary>
        /// DRAFT_ID is inserted as NULL and read back through the SQLite connection's
        /// LastInsertRowId. That value is this insert's rowid as long as no other insert runs on
        /// the connection in between. New drafts start with DRAFT_TIME NULL and OPEN_FLAG 0.
        /// </summary>
        public string 下書きデータ編集_登録(string 受信ID, string 送信先事業所番号, string 送信先事業所名称, DateTime 送信日時,
            string メッセージ, string 送信先サービスコード, string 送信先サービス名称)
        {
            using (DbCommand command = GetConnection().CreateCommand())
            {
                command.CommandText =
                    "INSERT INTO SEND_DATA (DRAFT_ID, RECEIVE_ID, SEND_TO_OFFICE_ID, SEND_TO_OFFICE_NAME, SEND_DATE, DRAFT_TIME, OPEN_FLAG, MESSAGES, SEND_TO_SERVICE_CODE, SEND_TO_SERVICE_NAME ) " +
                    "VALUES (NULL, @受信ID, @送信先事業所番号, @送信先事業所名称, @送信日時, NULL, 0, @メッセージ,@送信先サービスコード,@送信先サービス名称 )";

                DAOUtil.AddParameterWithValue(command, "@受信ID", 受信ID);
                DAOUtil.AddParameterWithValue(command, "@送信先事業所番号", 送信先事業所番号);
                DAOUtil.AddParameterWithValue(command, "@送信先事業所名称", 送信先事業所名称);
                DAOUtil.AddParameterWithValue(command, "@送信日時", 送信日時);
                DAOUtil.AddParameterWithValue(command, "@メッセージ", メッセージ);
                DAOUtil.AddParameterWithValue(command, "@送信先サービスコード", 送信先サービスコード);
                DAOUtil.AddParameterWithValue(command, "@送信先サービス名称", 送信先サービス名称);

                command.ExecuteNonQuery();

                return ((SQLiteConnection)GetConnection()).LastInsertRowId.ToString();
            }
        }
        /// <summary>
        /// DRAFT_TIME is cleared on every edit. A result of zero or more than one changed row
        /// throws, which the caller reports as ERR-0006-0004 without committing.
        /// </summary>
        public void 下書きデータ編集_更新(string 下書きID, string 受信ID, string 送信先事業所番号, string 送信先事業所名称, DateTime 送信日時,
            string メッセージ, string 送信先サービスコード, string 送信先サービス名称)
        {
            using (DbCommand command = GetConnection().CreateCommand())
            {
                command.CommandText =
                    "UPDATE SEND_DATA SET RECEIVE_ID = @受信ID,SEND_TO_OFFICE_ID = @送信先事業所番号,SEND_TO_OFFICE_NAME = @送信先事業所名称,SEND_DATE = @送信日時,DRAFT_TIME = NULL,MESSAGES = @メッセージ,SEND_TO_SERVICE_CODE = @送信先サービスコード,SEND_TO_SERVICE_NAME = @送信先サービス名称 WHERE DRAFT_ID = @下書きID";

                DAOUtil.AddParameterWithValue(command, "@下書きID", 下書きID);
                DAOUtil.AddParameterWithValue(command, "@受信ID", 受信ID);
                DAOUtil.AddParameterWithValue(command, "@送信先事業所番号", 送信先事業所番号);
                DAOUtil.AddParameterWithValue(command, "@送信先事業所名称", 送信先事業所名称);
                DAOUtil.AddParameterWithValue(command, "@送信日時", 送信日時);
                DAOUtil.AddParameterWithValue(command, "@メッセージ", メッセージ);
                DAOUtil.AddParameterWithValue(command, "@送信先サービスコード", 送信先サービスコード);
                DAOUtil.AddParameterWithValue(command, "@送信先サービス名称", 送信先サービス名称);

                if (command.ExecuteNonQuery() != 1)
                {
                    throw new Exception("更新に失敗しました。下書きID=" + 下書きID);
                }
            }
        }

        /// <summary>
        /// One command is reused, and its parameters are cleared on each pass. Item IDs are the
        /// 1-based positions in the list, so [x, y] stores (1, x) and (2, y). An empty list inserts
        /// nothing, and FILES is left NULL.
        /// </summary>
        public void 添付ファイル削除_登録(string 下書きID, string 受信ID, List<string> 添付ファイル名)
        {
            using (DbCommand command = GetConnection().CreateCommand())
            {
                command.CommandText =
                    "INSERT INTO SEND_DATA_ITEM (SEND_ITEM_ID, DRAFT_ID, RECEIVE_ID, FILE_NAME, FILES ) " +
                    "VALUES (@送信明細ID, @下書きID, @受信ID, @ファイル名, NULL )";

                for (int idx = 1; idx <= 添付ファイル名.Count; idx++)
                {
                    command.Parameters.Clear();
                    DAOUtil.AddParameterWithValue(command, "@送信明細ID", idx);
                    DAOUtil.AddParameterWithValue(command, "@下書きID", 下書きID);
                    DAOUtil.AddParameterWithValue(command, "@受信ID", 受信ID);
                    DAOUtil.AddParameterWithValue(command, "@ファイル名", 添付ファイル名[idx - 1]);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes every attachment row of the draft. Matching no rows is not an error.
        /// </summary>
        public void 添付ファイル削除(string 下書きID)
        {
            using (DbCommand command = GetConnection().CreateCommand())
            {
                command.CommandText =
                    "DELETE FROM SEND_DATA_ITEM WHERE DRAFT_ID = @下書きID";

                DAOUtil.AddParameterWithValue(command, "@下書きID", 下書きID);

                command.ExecuteNonQuery();
            }
        }
    }
}
