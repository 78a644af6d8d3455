using CarePlanApp.util;

namespace CarePlanApp
{
    /// <summary>
    /// 画面を表示するサーバー
    /// </summary>
    public static class CarePlanServer
    {
        /// <summary>
        /// Base URL that both views load. Every request under it is answered by
        /// MainForm.Dispatch, so nothing is fetched from the network.
        /// </summary>
        public static readonly string SERVER_URL = AppConfig.Get("server_url");
    }
}
