/*
 * Reads text from the Windows clipboard and returns it. An empty or whitespace-only clipboard is
 * rejected with ERR-0005-0013, and text longer than 1000 characters with ERR-0005-0006.
 */
using System.Windows.Forms;
using CarePlanAppCommon.batch;

namespace CarePlanApp.batch.B0055
{
    /// <summary>
    /// B0055 クリップボード取得
    /// </summary>
    public class B0055Batch : BaseBatch
    {
        /// <summary>
        /// クリップボード取得
        /// </summary>
        public string クリップボード取得()
        {
            BeginLog();

            // GetText returns an empty string when no text is present, so the whitespace test
            // below also covers that case.
            var ret = Clipboard.GetText();

            if (Clipboard.ContainsText() == false || string.IsNullOrWhiteSpace(ret)) // クリップボードにテキストが存在しない場合
            {
                throw new BatchError("ERR-0005-0013");
            }
            else if (1000 < ret.Length) // 取得した文字列が1000文字を超える場合
            {
                // Exactly 1000 characters passes; 1001 fails.
                throw new BatchError("ERR-0005-0006");
            }

            EndLog();
            return ret;
        }

    }
}
