/*
 * Exposes the API to COM under a fixed class ID and ProgID. Each call runs a batch and returns the
 * batch's result object as JSON text.
 */
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using CarePlanAppAPI.batch.B0058;
using CarePlanAppAPI.batch.B0070;
using CarePlanAppAPI.client;
using CarePlanAppAPI.response;

namespace CarePlanAppAPI.com
{
    [Guid(CLSID)]
    [ComVisible(true)]
    [ProgId("CarePlanAppAPI")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CarePlanAppAPIImpl : LocalClient, ICarePlanAppAPI
    {
        private const string CLSID = "F9F4E4B3-CA9D-42D1-B6AE-80A021C41041";

        public string OUT_PUSH_02(int 送信件数, string 送信先事業所番号, string CSVフォルダ, string 添付ファイルフォルダ, string メッセージ)
        {
            B0058Batch batch = new();
            OUT_PUSH_02Response response = batch.連携データ送信(送信件数, 送信先事業所番号, CSVフォルダ, 添付ファイルフォルダ, メッセージ);
            return JsonSerializer.Serialize(response, new JsonSerializerOptions
            {
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
            });
        }

        public string OUT_PULL_02(string 受信対象判定区分, string[] 送信元事業所番号, string 対象年月, string 受信ファイル解凍先パス)
        {
            // Equivalent to OUT_PULL_03 with null destination service codes.
            return OUT_PULL_03(受信対象判定区分, 送信元事業所番号, null, 対象年月, 受信ファイル解凍先パス);
        }

        public string OUT_PULL_03(string 受信対象判定区分, string[] 送信元事業所番号, string[] 送信先サービスコード, string 対象年月, string 受信ファイル解凍先パス)
        {
            // A new batch is created for each call, and its receive result is serialized the same
            // way as in OUT_PUSH_02.
            B0070Batch batch = new();
            OUT_PULL_02Response response = batch.ファイル受信(受信対象判定区分, 送信元事業所番号, 送信先サービスコード, 対象年月, 受信ファイル解凍先パス);
            return JsonSerializer.Serialize(response, new JsonSerializerOptions
            {
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
            });
        }

    }
}
