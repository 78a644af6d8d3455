/*
 * Base for batches. Each instance gets a logger for its runtime type and a duplicate of the
 * current WebRequestContext, and only Dispose cleans that duplicate up. PushContext and PopContext
 * hand the duplicate to another thread or task and back. The log helpers write Debug-level START
 * and END events with the caller's info. The transaction helpers forward to static
 * WebRequestContext methods, so a subclass pairs BeginTransaction with EndTransaction in a finally
 * and calls Commit on success.
 */
using System.Data.Common;
using System.Transactions;
using NLog;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanAppCommon.util;

namespace CarePlanApp.batch
{
    /// <summary>
    /// ベースとなるバッチ
    /// </summary>
    /// <remarks>
    /// コンテキストを複製もしくは新規作成する。
    /// このクラスのインスタンスを破棄するときにコンテキストを破棄する。
    /// </remarks>
    public abstract class BaseBatch : IDisposable
    {
        /// <summary>
        /// Created for GetType(), so each subclass logs under its own type name rather than
        /// BaseBatch.
        /// </summary>
        protected ILogger log;
        protected WebRequestContext context;

        protected BaseBatch()
        {
            log = NLogAdapter.GetLogger(GetType());
            // The duplicate is taken at construction, so it reflects the context that is current
            // when the batch is created.
            context = WebRequestContext.Current.Duplicate(true);
        }

        /// <summary>
        /// コンテキストを破棄する
        /// </summary>
        public virtual void Dispose()
        {
            context.Cleanup(log, log.GetCallerInfo());
        }

        /// <summary>
        /// コンテキストをスレッドやタスクに渡すときに呼び出す
        /// </summary>
        public void PushContext()
        {
            context.Push();
        }

        /// <summary>
        /// 渡されたコンテキストを破棄して元に戻す
        /// </summary>
        public void PopContext()
        {
            context.Pop();
        }

        /// <summary>
        /// 開始ログ出力
        /// </summary>
        protected void BeginLog()
        {
            var logEvent = new LogEventInfo(LogLevel.Debug, log.Name, "START");
            logEvent.SetCallerInfo(log.GetCallerInfo());
            log.Log(GetType(), logEvent);
        }

        /// <summary>
        /// 終了ログ出力
        /// </summary>
        protected void EndLog()
        {
            var logEvent = new LogEventInfo(LogLevel.Debug, log.Name, "END");
            logEvent.SetCallerInfo(log.GetCallerInfo());
            log.Log(GetType(), logEvent);
        }

        /// <summary>
        /// トランザクション開始
        /// </summary>
        protected void BeginTransaction()
        {
            // These helpers call static WebRequestContext members rather than the context field,
            // so WebRequestContext decides which context the transaction belongs to.
            WebRequestContext.BeginTransaction(log, log.GetCallerInfo());
        }

        /// <summary>
        /// トランザクションを破棄する
        /// </summary>
        protected void EndTransaction()
        {
            WebRequestContext.EndTransaction(log, log.GetCallerInfo());
        }

        /// <summary>
        /// コミット
        /// </summary>
        protected void Commit()
        {
            WebRequestContext.Commit(log, log.GetCallerInfo());
        }

        /// <summary>
        /// ロールバック
        /// </summary>
        protected void Rollback()
        {
            WebRequestContext.Rollback(log, log.GetCallerInfo());
        }
    }
}
