using System.Data.Common;

namespace CarePlanApp.model
{
    /// <summary>
    /// リモートへデータ送信すべき受信ID情報を格納するレコードを表します。
    /// </summary>
    public record TargetReceiveId
    {
        /// <summary>
        /// 受信IDを取得・設定します。
        /// </summary>
        public string? RECEIVE_ID { get; set; }
        /// <summary>
        /// 送信用ファイル名を取得・設定します。
        /// </summary>
        public string? FILE_NAME { get; set; }

        /// <summary>
        /// <see cref="TargetReceiveId"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="reader">
        /// データリーダー
        /// </param>
        public TargetReceiveId(DbDataReader reader)
        {
            // This is the only public constructor; both columns must be present and non-NULL,
            // since a DBNull value fails these casts.
            this.RECEIVE_ID = (string?)reader["RECEIVE_ID"];
            this.FILE_NAME = (string?)reader["FILE_NAME"];
        }
    }
}
