/*
 * Returns the version of the running assembly as text.
 */
using CarePlanApp.util;
using CarePlanAppCommon.batch;
using Microsoft.VisualBasic;
using System.Web;

namespace CarePlanApp.batch.B0061
{
    /// <summary>
    /// B0061 クライアントアプリバージョン取得
    /// </summary>
    public class B0061Batch : BaseBatch
    {
        /// <summary>
        /// クライアントアプリバージョン取得
        /// </summary>
        public string クライアントアプリバージョン取得()
        {
            BeginLog();

            // クライアントアプリバージョン取得
            var clientAppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString(3);

            EndLog();
            return clientAppVersion;

        }
    }
}
