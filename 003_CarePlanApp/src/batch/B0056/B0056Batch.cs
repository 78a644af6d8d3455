/*
 * Empties the Windows clipboard with Clipboard.Clear, between the BaseBatch BeginLog and EndLog
 * calls.
 */
using System.Windows.Forms;
using CarePlanAppCommon.batch;

namespace CarePlanApp.batch.B0056
{
    /// <summary>
    /// B0056 クリップボード初期化
    /// </summary>
    public class B0056Batch : BaseBatch
    {
        /// <summary>
        /// クリップボード初期化
        /// </summary>
        public void クリップボード初期化()
        {
            BeginLog();

            Clipboard.Clear();

            EndLog();
        }

    }
}
