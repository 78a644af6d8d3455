/*
 * Returns the newest server health status through B0026Mapper between the base class's begin and
 * end log calls; the result is null when no row exists.
 */
using CarePlanApp.common;
using CarePlanApp.model;
using CarePlanApp.web;

namespace CarePlanApp.batch.B0026
{
    public class B0026Batch : BaseBatch
    {
        private B0026Mapper mapper = new B0026Mapper();

        /// <summary>
        /// 最新の稼働状況ステータスを１件返す
        /// </summary>
        /// <returns></returns>
        public ServerHealthStatus 稼働状況ステータス取得()
        {
            BeginLog();
            var info = mapper.最新稼働状況ステータス();
            EndLog();
            return info;
        }
    }
}
