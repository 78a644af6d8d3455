using System.Windows.Forms;
using CarePlanAppCommon.batch;

namespace CarePlanApp.batch.B0054
{
    /// <summary>
    /// B0054 クリップボード設定
    /// </summary>
    public class B0054Batch : BaseBatch
    {
        /// <summary>
        /// クリップボードを設定
        /// </summary>
        /// <param name="メッセージ"></param>
        public void クリップボード設定(string メッセージ)
        {
            BeginLog();

            // Clipboard.SetText throws on a null or empty message and needs an STA thread.
            Clipboard.SetText(メッセージ);

            EndLog();
        }
    }
}
