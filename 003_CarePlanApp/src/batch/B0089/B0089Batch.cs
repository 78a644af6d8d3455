/*
 * Looks up the name for a service code through B0089Mapper and returns "不明" when the lookup yields
 * null or an empty string.
 */
using System.Data.Common;
using System.Windows.Forms;
using CarePlanApp.web;
using CarePlanAppCommon.batch;
using CarePlanApp.util;

namespace CarePlanApp.batch.B0089
{
    /// <summary>
    /// B0089 - サービス名称取得
    /// </summary>
    public class B0089Batch : BaseBatch
    {
        /// <summary>
        /// サービス名称取得
        /// </summary>
        /// <param name="サービスコード"></param>
        /// <returns></returns>
        public virtual string サービス名称取得(string サービスコード)
        {
            BeginLog();

            var mapper = new B0089Mapper();
            try
            {
                var サービス名称 = mapper.サービス名称取得(サービスコード);
                if(string.IsNullOrEmpty(サービス名称)){
                    サービス名称 = "不明";
                }
                return サービス名称;
            }
            finally
            {
                // This is in finally so the END log is written even when the mapper throws.
                EndLog();
            }
        }
    }
}
