/*
 * Writes drafts to SQLite inside a transaction that BeginTransaction opens and a finally block
 * closes with EndTransaction. An insert adds a SEND_DATA header with null DRAFT_ID and RECEIVE_ID,
 * then takes the connection's last insert row ID as the draft ID. It then adds one SEND_DATA_ITEM
 * row per attachment, numbered from 1. An update rewrites the header fields and replaces all items
 * by deleting and reinserting them. Exceptions inside the try are logged and turned into a null or
 * false result. Commit is called only after every statement has run.
 */
using CarePlanApp.common;
using CarePlanApp.util;
using CarePlanApp.web;
using System.Collections.Generic;
using System.IO;

namespace CarePlanApp.batch.B0035
{
    /// <summary>
    /// B0035下書き保存ダイアログ Mapper
    /// </summary>
    public class B0035Mapper : BaseMapper
    {
        /// <summary>
        /// データベース登録
        /// </summary>
        /// <param name="送信先事業所番号">送信先事業所番号</param>
        /// <param name="送信先サービスコード">送信先サービスコード</param>
        /// <param name="添付ファイル">添付ファイルの内容</param>
        /// <param name="添付ファイル名">添付ファイルの名前</param>
        /// <param name="メッセージ">メッセージ</param>
        /// <returns></returns>
        public string? DB登録(
            string 送信先事業所番号,
            string? 送信先サービスコード,
            List<Stream> 添付ファイル,
            List<string> 添付ファイル名,
            string メッセージ)
        {
            // Called before the try, so a failure here propagates to the caller instead of
            // becoming null.
            BeginTransaction();

            try
            {
                using (var cmd = GetConnection().CreateCommand())
                {
                    // DRAFT_ID is inserted as NULL, and the draft ID is taken afterward from
                    // LastInsertRowId. OPEN_FLAG starts at 0 and SEND_DATE stays NULL.
                    string insertマスタ =
                        "INSERT INTO SEND_DATA (DRAFT_ID, RECEIVE_ID, SEND_TO_OFFICE_ID, SEND_DATE, DRAFT_TIME, OPEN_FLAG, MESSAGES, SEND_TO_SERVICE_CODE ) VALUES (NULL, NULL, @送信先事業所番号, NULL, @保存日時, 0, @メッセージ, @送信先サービスコード )";
                    string insert明細 = @"INSERT INTO SEND_DATA_ITEM (SEND_ITEM_ID, DRAFT_ID, RECEIVE_ID, FILE_NAME, FILES ) VALUES (@送信明細ID, @下書きID, NULL, @ファイル名, @ファイル )";

                    //下書きデータ登録
                    cmd.CommandText = insertマスタ;
                    DAOUtil.AddParameterWithValue(cmd, "@送信先事業所番号", 送信先事業所番号);
                    // Null or empty service codes are stored as DBNull.
                    DAOUtil.AddParameterWithValue(cmd, "@送信先サービスコード", !string.IsNullOrEmpty(送信先サービスコード) ? 送信先サービスコード : System.DBNull.Value);
                    // The local current time is stored as the save time.
                    DAOUtil.AddParameterWithValue(cmd, "@保存日時", System.DateTime.Now);
                    DAOUtil.AddParameterWithValue(cmd, "@メッセージ", メッセージ);
                    // LastInsertRowId is read right after this statement on the same connection,
                    // before any item insert changes it.
                    cmd.ExecuteNonQuery();

                    //下書きデータID取得
                    var draftID = ((System.Data.SQLite.SQLiteConnection)GetConnection()).LastInsertRowId.ToString();

                    //下書きデータ明細登録
                    cmd.CommandText = insert明細;
                    // Item IDs run from 1 to Count and the two lists are indexed together. A name
                    // list shorter than the stream list throws here, and the catch turns that into
                    // a null result.
                    for (int no = 1; no <= 添付ファイル.Count; no++)
                    {
                        // The header parameters are still on the command after the first
                        // statement, so they are cleared each round before the item values are
                        // bound.
                        cmd.Parameters.Clear();
                        DAOUtil.AddParameterWithValue(cmd, "@送信明細ID", no);
                        DAOUtil.AddParameterWithValue(cmd, "@下書きID", draftID);
                        DAOUtil.AddParameterWithValue(cmd, "@ファイル名", 添付ファイル名[no - 1]);
                        byte[] fileBytes;
                        using (var memoryStream = new MemoryStream())
                        {
                            // Each stream is copied from its current position to the end, so a
                            // stream that was already read to the end stores an empty byte array.
                            添付ファイル[no - 1].CopyTo(memoryStream);
                            fileBytes = memoryStream.ToArray();
                        }
                        DAOUtil.AddParameterWithValue(cmd, "@ファイル", fileBytes);
                        cmd.ExecuteNonQuery();
                    }

                    // Commit is reached only after all items are inserted; an item failure skips
                    // it.
                    Commit();
                    return draftID;
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex);
                // The exception is logged and null is returned, which the caller treats as a
                // failed save.
                return null;
            }
            finally
            {
                EndTransaction();
            }
        }

        /// <summary>
        /// データベース更新
        /// </summary>
        /// <param name="下書きID">送信データの下書きID</param>
        /// <param name="送信先事業所番号">送信先事業所番号</param>
        /// <param name="送信先サービスコード">送信先サービスコード</param>
        /// <param name="添付ファイル">添付ファイルの内容</param>
        /// <param name="添付ファイル名">添付ファイルの名前</param>
        /// <param name="メッセージ">メッセージ</param>
        /// <returns></returns>
        public bool DB更新(
            string 下書きID,
            string 送信先事業所番号, 
            string 送信先サービスコード, 
            List<Stream> 添付ファイル,
            List<string> 添付ファイル名,
            string メッセージ)
        {
            // Called before the try, so a failure here propagates instead of becoming false.
            BeginTransaction();

            try
            {
                using (var cmd = GetConnection().CreateCommand())
                {
                    // DRAFT_TIME is reset to the current time on every update.
                    string updateマスタ = "UPDATE SEND_DATA SET SEND_TO_OFFICE_ID = @送信先事業所番号,DRAFT_TIME = @保存日時,MESSAGES = @メッセージ,SEND_TO_SERVICE_CODE = @送信先サービスコード WHERE DRAFT_ID = @下書きID";
                    string delete明細 = "DELETE FROM SEND_DATA_ITEM WHERE DRAFT_ID = @下書きID";
                    string insert明細 = "INSERT INTO SEND_DATA_ITEM (SEND_ITEM_ID, DRAFT_ID, RECEIVE_ID, FILE_NAME, FILES ) VALUES (@送信明細ID, @下書きID, NULL, @ファイル名, @ファイル )";

                    //下書きデータ更新
                    cmd.CommandText = updateマスタ;
                    DAOUtil.AddParameterWithValue(cmd, "@下書きID", 下書きID);
                    DAOUtil.AddParameterWithValue(cmd, "@送信先事業所番号", 送信先事業所番号);
                    DAOUtil.AddParameterWithValue(cmd, "@送信先サービスコード", !string.IsNullOrEmpty(送信先サービスコード) ? 送信先サービスコード : System.DBNull.Value);
                    DAOUtil.AddParameterWithValue(cmd, "@保存日時", System.DateTime.Now);
                    DAOUtil.AddParameterWithValue(cmd, "@メッセージ", メッセージ);
                    // Any count other than exactly one updated row returns false before items are
                    // touched and before Commit.
                    if (cmd.ExecuteNonQuery() != 1)
                    {
                        return false;
                    }

                    //下書きデータ明細削除
                    cmd.CommandText = delete明細;
                    // Clearing removes the header parameters, so the delete binds only @下書きID.
                    cmd.Parameters.Clear();
                    DAOUtil.AddParameterWithValue(cmd, "@下書きID", 下書きID);
                    // All existing items are deleted, so the new list fully replaces the old one.
                    cmd.ExecuteNonQuery();

                    //下書きデータ明細登録
                    cmd.CommandText = insert明細;
                    // Reinserted items are numbered from 1 again, the same as in DB登録.
                    for (int no = 1; no <= 添付ファイル.Count; no++)
                    {
                        cmd.Parameters.Clear();
                        DAOUtil.AddParameterWithValue(cmd, "@送信明細ID", no);
                        DAOUtil.AddParameterWithValue(cmd, "@下書きID", 下書きID);
                        DAOUtil.AddParameterWithValue(cmd, "@ファイル名", 添付ファイル名[no - 1]);
                        byte[] fileBytes;
                        using (var memoryStream = new MemoryStream())
                        {
                            添付ファイル[no - 1].CopyTo(memoryStream);
                            fileBytes = memoryStream.ToArray();
                        }
                        DAOUtil.AddParameterWithValue(cmd, "@ファイル", fileBytes);
                        cmd.ExecuteNonQuery();
                    }

                    Commit();
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                log.Error(ex);
                // The exception is logged and false is returned.
                return false;
            }
            finally
            {
                EndTransaction();
            }
        }
    }
}
