using System.Text;
using System.Text.Json.Serialization;

namespace CarePlanApp.model
{
    /// <summary>
    /// サービスコードJSONレコードを格納するレコードを表します。
    /// </summary>
    public record ServiceCodeMasterJson
    {
        /// <summary>
        /// サービスコードを取得・設定します。
        /// </summary>
        [JsonPropertyName("service_code")]
        public string サービスコード { get; set; } = string.Empty;
        /// <summary>
        /// サービス名称を取得・設定します。
        /// </summary>
        [JsonPropertyName("service_name")]
        public string サービス名称 { get; set; } = string.Empty;

        /// <inheritdoc/>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("ServiceCodeMasterJson");
            stringBuilder.Append(" { ");
            // PrintMembers always returns true, giving e.g. "ServiceCodeMasterJson { サービスコード = 11,
            // サービス名称 = X }".
            if (this.PrintMembers(stringBuilder))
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
            // Labels use the C# property names, not the JSON keys service_code and service_name; a
            // null value prints as empty.
            builder.Append("サービスコード = ");
            builder.Append((object?)サービスコード);
            builder.Append(", サービス名称 = ");
            builder.Append((object?)サービス名称);
            return true;
        }
    }
}
