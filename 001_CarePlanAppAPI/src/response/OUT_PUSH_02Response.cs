namespace CarePlanAppAPI.response
{
    /// <summary>
    /// Result returned by the send call; property names match the JSON keys the COM caller reads.
    /// </summary>
    public class OUT_PUSH_02Response
    {
        /// <summary> 結果コード </summary>
        public string result_code { get; set; } = string.Empty;
        /// <summary> 結果メッセージ </summary>
        public string result_message { get; set; } = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="resultCode">結果コード</param>
        /// <param name="resultMessage">結果メッセージ</param>
        public OUT_PUSH_02Response(string resultCode, string resultMessage)
        {
            result_code = resultCode;
            result_message = resultMessage;
        }

    }
}
