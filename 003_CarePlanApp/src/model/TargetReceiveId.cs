using System.Data.Common;
using System.Text;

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

        /// <inheritdoc/>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("TargetReceiveId");
            stringBuilder.Append(" { ");
            // PrintMembers always returns true, so a space always precedes the closing brace.
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <inheritdoc/>
        protected virtual bool PrintMembers(StringBuilder builder)
        {
            // Throws instead of overflowing the stack on deep recursion.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("RECEIVE_ID = ");
            builder.Append((object?)RECEIVE_ID);

            builder.Append(", FILE_NAME = ");
            builder.Append((object?)FILE_NAME);
            return true;
        }
    }
}
