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
    }
}
