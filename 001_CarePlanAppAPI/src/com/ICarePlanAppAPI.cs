using System.Runtime.InteropServices;

namespace CarePlanAppAPI.com
{
    /// <summary>
    /// This GUID is the COM interface identity. Changing it breaks clients already bound to it.
    /// </summary>
    [Guid("9C326B84-D735-44C3-97E1-AB71CE003872")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICarePlanAppAPI
    {
        // private const string IID = "9C326B84-D735-44C3-97E1-AB71CE003872"; (net48 では interface に定数を置けない)

        /// <summary>
        /// データ送信機能
        /// </summary>
        /// <param name="送信件数"></param>
        /// <param name="送信先事業所番号"></param>
        /// <param name="CSVフォルダ"></param>
        /// <param name="添付ファイルフォルダ"></param>
        /// <param name="メッセージ"></param>
        /// <returns></returns>
        [DispId(0)]
        public string OUT_PUSH_02(int 送信件数, string 送信先事業所番号, string CSVフォルダ, string 添付ファイルフォルダ, string メッセージ);

        /// <summary>
        /// ファイル受信機能(ケアプラン)
        /// </summary>
        /// <param name="受信対象判定区分"></param>
        /// <param name="送信元事業所番号"></param>
        /// <param name="対象年月"></param>
        /// <param name="受信ファイル解凍先パス"></param>
        /// <returns></returns>
        [DispId(1)]
        public string OUT_PULL_02(string 受信対象判定区分, string[] 送信元事業所番号, string 対象年月, string 受信ファイル解凍先パス);

        /// <summary>
        /// ファイル受信機能(総合事業)
        /// </summary>
        /// <param name="受信対象判定区分"></param>
        /// <param name="送信元事業所番号"></param>
        /// <param name="送信先サービスコード"></param>
        /// <param name="対象年月"></param>
        /// <param name="受信ファイル解凍先パス"></param>
        /// <returns></returns>
        [DispId(2)]
        public string OUT_PULL_03(string 受信対象判定区分, string[] 送信元事業所番号, string[] 送信先サービスコード, string 対象年月, string 受信ファイル解凍先パス);
    }
}
