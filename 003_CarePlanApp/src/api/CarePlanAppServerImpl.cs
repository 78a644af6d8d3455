/*
 * Exposes two remote entry points that each wrap a batch object in a using block and turn its
 * result into a Response. Both push the request context on entry and pop it in the outer finally,
 * and both log and rethrow any exception unchanged. B0059 awaits a batch call and so swaps
 * contexts around the await. B0071 runs synchronously and wraps its response in a completed task.
 */
using CarePlanApp.common;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanApp.web.controller;
using CarePlanAppAPI;
using CarePlanAppAPI.client;
using CarePlanAppAPI.model;
using CarePlanAppCommon;
using CarePlanAppCommon.batch;
using NLog;
using System.Data.Common;

namespace CarePlanApp.api
{
    public class CarePlanAppServerImpl : ICarePlanAppServer
    {
        private NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        #region ICarePlanAppServerImplementation

        [RemoteMethod]
        public async Task<Response> B0059(DraftDataInfo 下書き情報, WebRequestContext context)
        {

            context.Push();
            try
            {
                using (var batch = new batch.B0059.B0059Batch())
                {
                    // Before the await, the batch's context is popped and then the request
                    // context. The inner finally pushes them back in reverse order, so the outer
                    // finally's Pop and the batch's disposal each find the state they expect.
                    batch.PopContext();
                    context.Pop();
                    try
                    {
                        string 結果 = await batch.連携データ受信(下書き情報);
                        return new Response() { result_code = 結果 };
                    }
                    finally
                    {
                        context.Push();
                        batch.PushContext();
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e);
                throw;
            }
            finally { context.Pop(); }
        }

        [RemoteMethod]
        public Task<Response> B0071(LinkageReceiveDataInfo 受信データ連携情報, WebRequestContext context)
        {
            context.Push();
            try
            {
                using (var batch = new batch.B0071.B0071Batch())
                {
                    var result = batch.ファイル受信依頼応答(受信データ連携情報);
                    // Category "0" returns the received data as the attachment. Any other value
                    // moves the data into result_message and uses the attachment to report whether
                    // data remains. A null category throws here and is logged and rethrown.
                    if (受信データ連携情報.receive_target_judgement_category.Equals("0"))
                    {
                        return Task.FromResult(new Response
                        {
                            result_code = "0",
                            result_message = "処理完了",
                            attach_datas = new string[] { result.受信データ }
                        });
                    }
                    else
                    {
                        return Task.FromResult(new Response
                        {
                            result_code = "0",
                            result_message = result.受信データ,
                            attach_datas = new string[] { result.残データ有フラグ ? "処理完了。残データ有" : "処理完了" }
                        });
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e);
                throw;
            }
            finally { context.Pop(); }
        }

        #endregion
    }
}
