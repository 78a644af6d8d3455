/*
 * Declares the two remote operations; each takes its payload plus the shared request context and
 * asynchronously returns a Response.
 */
using CarePlanApp.web;
using CarePlanAppAPI.client;
using CarePlanAppAPI.model;

namespace CarePlanApp.api {
    /// <summary>
    /// ローカルAPI連携処理のインタフェース。
    /// </summary>
    public interface ICarePlanAppServer {
        Task<Response> B0059(DraftDataInfo 下書き情報, WebRequestContext context);

        Task<Response> B0071(LinkageReceiveDataInfo 受信データ連携情報, WebRequestContext context);
    }
}
