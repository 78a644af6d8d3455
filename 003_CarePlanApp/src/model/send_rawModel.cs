/*
 * Models outgoing drafts. SendDataInfo is one draft header loaded from a database row, and it owns
 * a list of SendDataItemInfo file entries; that list starts empty because each entry comes from
 * its own reader constructor. GetFileName and GetFileType look into the list by index to produce
 * display labels, and give an empty string for positions past its end. Nullable columns go through
 * the GetStringNullable and GetDateTimeNullable helpers. Id and flag columns are unboxed directly
 * as long, so they must be non-null 64-bit integers.
 */
using CarePlanApp.util;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Security.Policy;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace CarePlanApp.model
{
    /// <summary>
    /// 送信データのサーバー送信用クラス
    /// </summary>
    public record SendDataInfo
    {
        public SendDataInfo()
        {
        }
        /// <summary>
        /// 下書きID
        /// </summary>
        public string DRAFT_ID { get; set; }
        /// <summary>
        /// 受取ID
        /// </summary>
        public string RECEIVE_ID { get; set; }
        /// <summary>
        /// 送信ID
        /// </summary>
        public string SEND_ID { get; set; }
        /// <summary>
        /// 送信先事業所ID
        /// </summary>
        public string SEND_TO_OFFICE_ID { get; set; }
        /// <summary>
        /// 送信先事業所名
        /// </summary>
        public string SEND_TO_OFFICE_NAME { get; set; } = string.Empty;
        /// <summary>
        /// 送信日時
        /// </summary>
        public DateTime? SEND_DATE { get; set; }
        /// <summary>
        /// 作成日時
        /// </summary>
        public DateTime? DRAFT_TIME { get; set; }
        /// <summary>
        /// 開封フラグ
        /// </summary>
        public int OPEN_FLAG { get; set; }
        /// <summary>
        /// 電文
        /// </summary>
        public string? MESSAGES { get; set; }
        /// <summary>
        /// 登録端末名
        /// </summary>
        public string? REGIST_DEVICE_NAME { get; set; }
        /// <summary>
        /// 送信先サービス事業所番号
        /// </summary>
        public string? SEND_TO_SERVICE_CODE { get; set; }
        /// <summary>
        /// 送信先サービス事業所名
        /// </summary>
        public string? SEND_TO_SERVICE_NAME { get; set; }

        /// <summary>
        /// 画面表示用装飾付き名称
        /// </summary>
        public string Menu { get; set; }

        /// <summary>
        /// 送信電文アイテム情報
        /// </summary>
        public List<SendDataItemInfo> SendDataItemInfoList { get; set; } = new List<SendDataItemInfo>();

        /// <summary>
        /// Gives an empty string both for an index at or past Count and for an item whose FILE_NAME
        /// is null; idx must be non-negative, since a negative value passes the Count test and
        /// reaches the list indexer.
        /// </summary>
        public string GetFileName(int idx)
        {
            if (idx < this.SendDataItemInfoList.Count)
            {
                return this.SendDataItemInfoList[idx].FILE_NAME ?? string.Empty;
            }
            return string.Empty;
        }
        /// <summary>
        /// Maps a file name to a label. An empty name gives an empty string, a name without a .csv
        /// ending gives "PDF等", a CSV starting with "DLT" gives "削除", and any other CSV gives "登録".
        /// </summary>
        public string GetFileType(int idx)
        {
            var filename = GetFileName(idx);
            if (string.IsNullOrEmpty(filename))
            {
                return string.Empty;
            }
            // The extension test runs first and ignores case, so "DLT_01.pdf" becomes "PDF等" even
            // with the DLT prefix, while "plan.CSV" still counts as a CSV.
            if (!filename.EndsWith(".csv", StringComparison.CurrentCultureIgnoreCase))
            {
                return "PDF等";
            }
            else if (filename.StartsWith("DLT"))
            {
                // Only CSV names get here; the single-argument StartsWith is case-sensitive, so
                // "dlt_01.csv" falls through to "登録".
                return "削除";
            }
            else
            {
                return "登録";
            }
        }

        /// <summary>
        /// SEND_ID and Menu are not read here and stay null, and SendDataItemInfoList stays empty
        /// until items are added.
        /// </summary>
        public SendDataInfo(DbDataReader reader)
        {
            // The column arrives boxed as long and is kept as text, so a stored 42 becomes "42".
            this.DRAFT_ID = ((long)reader["DRAFT_ID"]).ToString();
            this.RECEIVE_ID = reader.GetStringNullable("RECEIVE_ID");
            this.SEND_TO_OFFICE_ID = reader.GetStringNullable("SEND_TO_OFFICE_ID");
            // The null-coalescing keeps the name non-null, the same as the property initializer.
            this.SEND_TO_OFFICE_NAME = reader.GetStringNullable("SEND_TO_OFFICE_NAME") ?? string.Empty;
            this.SEND_DATE = reader.GetDateTimeNullable("SEND_DATE");
            this.DRAFT_TIME = reader.GetDateTimeNullable("DRAFT_TIME");
            // A boxed long can only be unboxed to long, so the value is unboxed first and then
            // explicitly narrowed to int.
            this.OPEN_FLAG = (int)(long)reader["OPEN_FLAG"];
            this.MESSAGES = reader.GetStringNullable("MESSAGES");
            this.REGIST_DEVICE_NAME = reader.GetStringNullable("REGIST_DEVICE_NAME");
            this.SEND_TO_SERVICE_CODE = reader.GetStringNullable("SEND_TO_SERVICE_CODE");
            this.SEND_TO_SERVICE_NAME = reader.GetStringNullable("SEND_TO_SERVICE_NAME");
        }
    }

    /// <summary>
    /// 送信アイテム情報
    /// </summary>
    public record SendDataItemInfo
    {
        /// <summary>
        /// 送信アイテムID
        /// </summary>
        public int SEND_ITEM_ID { get; set; }
        /// <summary>
        /// 下書きID
        /// </summary>
        public string DRAFT_ID { get; set; }
        /// <summary>
        /// 受授ID
        /// </summary>
        public string RECEIVE_ID { get; set; }
        /// <summary>
        /// ファイル名
        /// </summary>
        public string FILE_NAME { get; set; }
        /// <summary>
        /// バージョン
        /// </summary>
        public string CSVバージョン { get; set; }
        /// <summary>
        /// ファイルサイズ
        /// </summary>
        public long ファイルサイズ { get; set; }

        public SendDataItemInfo() { }

        /// <summary>
        /// Reads only four columns; CSVバージョン stays null and ファイルサイズ stays 0.
        /// </summary>
        public SendDataItemInfo(DbDataReader reader)
        {
            // Uses the same two-step unbox and narrowing as OPEN_FLAG, so SEND_ITEM_ID must be a
            // non-null integer column.
            this.SEND_ITEM_ID = (int)(long)reader["SEND_ITEM_ID"];
            this.DRAFT_ID = reader.GetStringNullable("DRAFT_ID");
            this.RECEIVE_ID = reader.GetStringNullable("RECEIVE_ID");
            this.FILE_NAME = reader.GetStringNullable("FILE_NAME");
        }
    }
}
