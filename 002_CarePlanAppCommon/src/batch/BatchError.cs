/*
 * Exception whose Message is the fixed text "BatchError:" followed by a JSON object, so the
 * receiving side can read the error back out of the message string. The code constructor fills
 * ErrorMessage from MessageSource, and Message chooses which of the two private shapes to
 * serialize.
 */
using System.Text.Json;

using CarePlanAppCommon.util;

namespace CarePlanAppCommon.batch
{
    /// <summary>
    /// Batch側、エラー時の特定のフォーマットの例外
    ///
    /// 要求メッセージに、jsonにして特定のフォーマットで無ければならない。"BatchError:{"Code":"ERR-XXXX"}"
    /// </summary>
    public class BatchError : Exception
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BatchError()
        {
        }

        /// <summary>
        /// エラーコードを指定して作成する。
        /// 
        /// エラーコードからエラーメッセージを設定する。
        /// </summary>
        /// <param name="code"></param>
        public BatchError(string code)
        {
            Code = code;
            // An unknown code gives an empty ErrorMessage rather than an exception.
            ErrorMessage = MessageSource.GetMessage(code);
        }

        /// <summary>エラーコードあり</summary>
        private class ErrorWithCode
        {
            public string Code { get; set; } = string.Empty;
        }

        /// <summary>エラーコードなし</summary>
        private class ErrorWithoutCode
        {
            public string ErrorMessage { get; set; } = string.Empty;
        }

        /// <summary>メッセージ</summary>
        public override string Message
        {
            get
            {
                // A set Code wins: Code "ERR-0001" gives BatchError:{"Code":"ERR-0001"}, while the
                // parameterless constructor leaves Code null and gives
                // BatchError:{"ErrorMessage":""}.
                if (Code != null)
                {
                    return $"{nameof(BatchError)}:{JsonSerializer.Serialize(new ErrorWithCode { Code = Code })}";
                }
                else
                {
                    return $"{nameof(BatchError)}:{JsonSerializer.Serialize(new ErrorWithoutCode { ErrorMessage = this.ErrorMessage })}";
                }
            }
        }

        /// <summary>
        /// エラーコード
        /// </summary>
        public string? Code { get; set; }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string ErrorMessage { get; set; } = string.Empty;
    }
}
