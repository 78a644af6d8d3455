/*
 * Base for batch classes: each subclass gets a logger named after its runtime type, plus helpers
 * that write START and END debug entries with caller information.
 */
using CarePlanAppAPI.client;
using CarePlanAppCommon.util;
using NLog;

namespace CarePlanAppAPI.batch
{
    /// <summary>
    /// バッチのベースクラス
    /// </summary>
    public abstract class BaseBatch : IDisposable
    {
        protected ILogger log;

        protected BaseBatch()
        {
            // The full name of the derived type is used, so each batch logs under its own name
            // through the client's shared log factory.
            log = LocalClient.LogManager.GetLogger(this.GetType().FullName);
        }

        public virtual void Dispose() { }

        /// <summary>
        /// 開始ログ
        /// </summary>
        protected void BeginLog()
        {
            var logEvent = new LogEventInfo(LogLevel.Debug, log.Name, "START");
            NLoggerEx.SetCallerInfo(logEvent, NLoggerEx.GetCallerInfo(log, 1));
            log.Log(GetType(), logEvent);
        }

        /// <summary>
        /// 終了ログ
        /// </summary>
        protected void EndLog()
        {
            var logEvent = new LogEventInfo(LogLevel.Debug, log.Name, "END");
            NLoggerEx.SetCallerInfo(logEvent, NLoggerEx.GetCallerInfo(log, 1));
            log.Log(GetType(), logEvent);
        }
    }
}
