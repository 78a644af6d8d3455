/*
 * Posts a callback to the current synchronization context while carrying over the posting
 * request's WebRequestContext. A copy is taken at post time, pushed when the callback runs, and
 * cleaned up afterwards, logging under the caller's class found one stack frame up.
 */
using CarePlanAppCommon.util;
using CarePlanApp.web;

namespace CarePlanApp.util
{
    public static class SynchronizationContextUtil
    {
        /// <summary>
        /// 指定したスレッド同期コンテキストでコールバックテリゲートを実行
        /// </summary>
        public static void Post(System.Threading.SendOrPostCallback callback, object? state = null)
        {
            var classLogger = NLogAdapter.GetCurrentClassLogger();
            var callerInfo = NLoggerEx.GetCallerInfo(classLogger, 1);
            var callerLogger = NLogAdapter.GetLogger(callerInfo.ClassName ?? "");
            var context = WebRequestContext.Current.Duplicate(false);
            // The null-forgiving operator means a thread with no synchronization context gets a
            // NullReferenceException here.
            System.Threading.SynchronizationContext.Current!.Post((state2)=>
            {
                _ = WebRequestContext.Current;
                context.Push();
                try
                {
                    callback(state2);
                }
                finally
                {
                    // Runs in finally, so the pushed context is cleaned up even when the callback
                    // throws.
                    context.Cleanup(callerLogger, callerInfo);
                }
            }, state);
        }
    }
}
