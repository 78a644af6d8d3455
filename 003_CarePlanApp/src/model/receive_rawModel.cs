/*
 * Holds the receive-side data shapes. Two records are built from database rows by casting each
 * named column straight to string. Three classes map to JSON, and their JsonPropertyName
 * attributes fix the snake_case key names. In ReceiveFileName the FILE_NAME list starts empty
 * because the reader constructor does not fill it, and in ReceiveItemDataInfo the FILES bytes
 * likewise stay null after construction.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Text.Json.Serialization;
using System.Windows.Forms;

namespace CarePlanApp.model
{
    /// <summary>
    /// 受信ファイル
    /// </summary>
    public record ReceiveFileName
    {
        public ReceiveFileName(DbDataReader reader)
        {
            // A direct string cast throws InvalidCastException when the column holds DBNull, so
            // RECEIVE_ID and SEND_FROM_OFFICE_ID must be non-null in the query result.
            this.RECEIVE_ID = (string)reader["RECEIVE_ID"];
            this.SEND_FROM_OFFICE_ID = (string)reader["SEND_FROM_OFFICE_ID"];
        }

        /// <summary>
        /// 受信ID
        /// </summary>
        public string RECEIVE_ID { get; set; }
        /// <summary>
        /// 送信事業所ID
        /// </summary>
        public string SEND_FROM_OFFICE_ID { get; set; }
        /// <summary>
        /// ファイル名
        /// </summary>
        public List<string> FILE_NAME { get; set; } = new List<string>();
    }

    /// <summary>
    /// 受信確認の送信用クラス
    /// </summary>
    public class ReceiveResultJson
    {
        /// <summary>
        /// System.Text.Json uses this parameterless constructor when deserializing; a payload
        /// without a "result" key leaves result null, and receive_id keeps its default null.
        /// </summary>
        [JsonConstructor]
        public ReceiveResultJson()
        {
            result = null;
        }
        /// <summary>
        /// 受信ID
        /// </summary>
        [JsonPropertyName("receive_id")]
        public string receive_id { get; set; }
        /// <summary>
        /// 受信結果 OK/ERROR
        /// </summary>
        [JsonPropertyName("result")]
        public string result { get; set; }
    }

    /// <summary>
    /// 受信アイテム情報
    /// </summary>
    public record ReceiveItemDataInfo
    {
        /// <summary>
        /// Reads only three text columns, each with a direct cast that needs a non-null value;
        /// FILES is not read here.
        /// </summary>
        public ReceiveItemDataInfo(DbDataReader reader)
        {
            this.RECEIVE_ITEM_ID = (string)reader["RECEIVE_ITEM_ID"];
            this.RECEIVE_ID = (string)reader["RECEIVE_ID"];
            this.FILE_NAME = (string)reader["FILE_NAME"];
        }

        /// <summary>
        /// 受信アイテムID
        /// </summary>
        public string RECEIVE_ITEM_ID { get; set; }
        /// <summary>
        /// 受信ID
        /// </summary>
        public string RECEIVE_ID { get; set; }
        /// <summary>
        /// ファイル名
        /// </summary>
        public string FILE_NAME { get; set; }
        /// <summary>
        /// ファイル保存先
        /// </summary>
        public byte[] FILES { get; set; }
    }

    public record ResponseReceiveFileNameJson
    {
        [JsonPropertyName("send_from_office_number")]
        public string send_from_office_number { get; set; }
        [JsonPropertyName("csv_file_name")]
        public List<string> csv_file_name { get; set; }
        [JsonPropertyName("attach_file_name")]
        public List<string> attach_file_name { get; set; }

        /// <summary>
        /// Starting with an empty string and empty lists means that absent JSON keys leave empty
        /// values rather than null, because the deserializer only calls setters for keys it finds.
        /// </summary>
        public ResponseReceiveFileNameJson()
        {
            this.send_from_office_number = string.Empty;
            this.csv_file_name = new List<string>();
            this.attach_file_name = new List<string>();
        }
    }

    public class ReceiveIdJson
    {
        [JsonConstructor]
        public ReceiveIdJson() { }

        /// <summary>
        /// Stores the passed list reference as-is without copying, so later changes to the caller's
        /// list show up when this object is serialized.
        /// </summary>
        public ReceiveIdJson(List<string> 受信ID)
        {
            this.receive_id = 受信ID;
        }

        /// <summary>
        /// 受信ID
        /// </summary>
        [JsonPropertyName("receive_id")]
        public List<string> receive_id { get; set; }
    }
}
