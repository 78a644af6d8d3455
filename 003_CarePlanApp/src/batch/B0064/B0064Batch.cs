/*
 * Looks up client certificates for an office number through CryptoUtil and uses the first one. The
 * office number is replaced by the 10-character value in that certificate's subject. The result
 * reports the expiry date and whether the current time falls within the last month before expiry.
 * With no certificate, a DigitalCertificatesData with no fields set is returned.
 */
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanAppCommon.batch;
using System.Configuration.Internal;
using System.Text.RegularExpressions;
using System.Xml.Schema;
using model;
using BatchError = CarePlanAppCommon.batch.BatchError;
using DigitalCertificatesData = model.DigitalCertificatesData;

namespace CarePlanApp.batch.B0064
{
    /// <summary>
    /// B0064 証明書情報取得
    /// </summary>
    public class B0064Batch : BaseBatch
    {

        /// <summary>
        /// 証明書情報取得
        /// </summary>
        /// <param name="事業所番号"></param>
        /// <returns>事業所番号、認証対象期間正常フラグ</returns>
        public DigitalCertificatesData 証明書情報取得(string 事業所番号)
        {
            BeginLog();

            DigitalCertificatesData 証明書情報 = new DigitalCertificatesData();

            var certificates = CryptoUtil.FindCertificatesWithoutEffectiveDate(事業所番号);

            // 証明書未登録の場合
            if (certificates.Count == 0)
            {
                EndLog();
                return 証明書情報;
            }

            // Only the first certificate found is used, whatever its expiry.
            var clientCert = certificates[0];

            // 引数で受け取った事業所番号を証明書から取得した事業所番号で上書き
            var regex = new Regex(@"((?:OID\.0\.9\.2342\.19200300\.100\.1\.1|UID)|.+, (?:OID\.0\.9\.2342\.19200300\.100\.1\.1|UID))=([0-9a-zA-Z]{10})(|, .+)");
            // Group 2 holds the 10 alphanumerics after either the OID form or the UID key. A
            // subject "CN=x, UID=AB12345678, O=y" gives AB12345678; with no match, Value is an
            // empty string.
            事業所番号 = regex.Match(clientCert.Subject).Groups[2].Value;
            証明書情報.OFFICE_NUMBER = 事業所番号;

            // 取得対象期間を 1 カ月に設定
            var 証明書有効期限 = DateTime.Parse(clientCert.GetExpirationDateString());
            var 現在日時 = DateTime.Now;
            var 有効期限取得対象期間 = 1;
            // The window starts one month before expiry, plus one day. From then on, including
            // after expiry, the flag is "1"; before that it is "0".
            var 取得対象期間 = 証明書有効期限.AddMonths(-有効期限取得対象期間).AddDays(1);

            // 証明書の有効期限
            証明書情報.EFFECTIVE_DATE = 証明書有効期限.ToString("yyyy/M/d");

            // 認証対象期間正常フラグ
            if (現在日時 < 取得対象期間)
            {
                証明書情報.EFFECTIVE_DATE_DECISION_CD = "0";
            }
            else
            {
                証明書情報.EFFECTIVE_DATE_DECISION_CD = "1";
            }

            EndLog();
            return 証明書情報;
        }
    }
}
