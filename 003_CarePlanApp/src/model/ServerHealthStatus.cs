/*
 * Holds one health-status row with a maintenance flag, built either with fixed defaults or from
 * the current row of a DbDataReader. Under DataContract serialization only the four DataMember
 * properties are written, so HEALTH_ADD_DATE is left out.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization;

namespace CarePlanApp.model
{
    /// <summary>
    /// サーバー側から返却されるHealthステータス情報を格納するレコードを表します。
    /// </summary>
    [DataContract]
    public record ServerHealthStatus
    {
        /// <summary>
        /// Health情報IDを取得・設定します。
        /// </summary>
        [DataMember]
        public string? HEALTH_ID { get; set; }
        /// <summary>
        /// メンテナンスフラグを取得・設定します。
        /// </summary>
        [DataMember]
        public long MAINTENANCE_FLAG { get; set; }
        /// <summary>
        /// Health情報タイトルを取得・設定します。
        /// </summary>
        [DataMember]
        public string? HEALTH_TITLE { get; set; }
        /// <summary>
        /// Health情報メッセージを取得・設定します。
        /// </summary>
        [DataMember]
        public string? HEALTH_MESSAGE { get; set; }
        /// <summary>
        /// Health情報登録日時を取得・設定します。
        /// </summary>
        public DateTime? HEALTH_ADD_DATE { get; set; }

        /// <summary>
        /// <see cref="ServerHealthStatus"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        public ServerHealthStatus()
        {
            this.HEALTH_ID = null;
            // A new instance starts with the flag at 1 rather than the long default of 0.
            this.MAINTENANCE_FLAG = 1;
            this.HEALTH_TITLE = null;
            this.HEALTH_MESSAGE = null;
            this.HEALTH_ADD_DATE = null;
        }
        /// <summary>
        /// <see cref="ServerHealthStatus"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="reader">
        /// データリーダー
        /// </param>
        public ServerHealthStatus(DbDataReader reader)
        {
            // Reads the reader's current row by column name, so the reader must already be
            // positioned on a row; each value is unboxed by a direct cast, so MAINTENANCE_FLAG
            // must come back as a 64-bit integer.
            this.HEALTH_ID = (string?)reader["HEALTH_ID"];
            this.MAINTENANCE_FLAG = (long)reader["MAINTENANCE_FLAG"];
            this.HEALTH_TITLE = (string?)reader["HEALTH_TITLE"];
            this.HEALTH_MESSAGE = (string?)reader["HEALTH_MESSAGE"];
            this.HEALTH_ADD_DATE = (DateTime?)reader["HEALTH_ADD_DATE"];
        }
    }
}
