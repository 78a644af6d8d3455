/*
 * Writes one received header row to RECEIVE_DATA and one row per attached file to
 * RECEIVE_ITEM_DATA. Each insert uses its own command on the connection from GetConnection, so
 * both join the caller's open transaction.
 */
using CarePlanApp.util;
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace CarePlanApp.batch.B0010
{
    public class B0010Mapper : web.BaseMapper
    {
        public void 受信データ_登録(string 受信ID, string 送信元事業所番号, DateTime 受信日時, string メッセージ, string CSVバージョン, string 送信元事業所名称, string 送信先サービスコード, string 送信先サービス名称)
        {
            using (DbCommand command = GetConnection().CreateCommand())
            {
                command.CommandText =
                    "INSERT INTO RECEIVE_DATA (" +
                    "RECEIVE_ID, " +
                    "SEND_FROM_OFFICE_ID, " +
                    "RECEIVE_DATE, " +
                    "RESEND_RECEIVE_NOTIFICATION_FLAG, " +
                    "OPEN_FLAG, " +
                    "OPEN_RE_NOTIFICATION_FLAG, " +
                    "MESSAGES, " +
                    "CSV_VERSION, " +
                    "SEND_FROM_OFFICE_NAME, " +
                    "SEND_TO_SERVICE_CODE, " +
                    "SEND_TO_SERVICE_NAME " +
                    ") " +
                    "VALUES (@受信ID, @送信元事業所番号, @受信日時, @受信再送フラグ, @開封フラグ, @開封再送フラグ, @メッセージ, @CSVバージョン, @送信元事業所名称, @送信先サービスコード, @送信先サービス名称 " +
                    ")";

                DAOUtil.AddParameterWithValue(command, "@受信ID", 受信ID);
                DAOUtil.AddParameterWithValue(command, "@送信元事業所番号", 送信元事業所番号);
                DAOUtil.AddParameterWithValue(command, "@受信日時", 受信日時);
                // New receipts start unopened, with both the receive and the open re-notification
                // flags set to 1. B0012Mapper later selects rows where OPEN_FLAG and
                // OPEN_RE_NOTIFICATION_FLAG are both 1 and clears the latter.
                DAOUtil.AddParameterWithValue(command, "@受信再送フラグ", 1);
                DAOUtil.AddParameterWithValue(command, "@開封フラグ", 0);
                DAOUtil.AddParameterWithValue(command, "@開封再送フラグ", 1);
                DAOUtil.AddParameterWithValue(command, "@メッセージ", メッセージ);
                DAOUtil.AddParameterWithValue(command, "@CSVバージョン", CSVバージョン);
                DAOUtil.AddParameterWithValue(command, "@送信元事業所名称", 送信元事業所名称);
                DAOUtil.AddParameterWithValue(command, "@送信先サービスコード", 送信先サービスコード);
                DAOUtil.AddParameterWithValue(command, "@送信先サービス名称", 送信先サービス名称);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// ファイル is a path, not content. The whole file is read into memory and bound as a byte
        /// array for FILES, so a missing or unreadable file throws before the insert runs, and the
        /// caller reports it as ERR-0009-0001.
        /// </summary>
        public void 受信データ明細_登録(string 受信明細ID, string 受信ID, string ファイル名, string ファイル)
        {
            using (DbCommand command = GetConnection().CreateCommand())
            {
                command.CommandText =
                    "INSERT INTO RECEIVE_ITEM_DATA (RECEIVE_ITEM_ID, RECEIVE_ID, FILE_NAME, FILES ) " +
                    "VALUES (@受信明細ID, @受信ID, @ファイル名, @ファイル )";

                DAOUtil.AddParameterWithValue(command, "@受信明細ID", 受信明細ID);
                DAOUtil.AddParameterWithValue(command, "@受信ID", 受信ID);
                DAOUtil.AddParameterWithValue(command, "@ファイル名", ファイル名);
                DAOUtil.AddParameterWithValue(command, "@ファイル", File.ReadAllBytes(ファイル));
                command.ExecuteNonQuery();
            }
        }
    }
}
