/*
 * Serves AP_RECEIVE_01 by adding the local list from B0027Batch to the model. When a 受信ID
 * parameter is given, it also adds that entry's detail from B0028Batch.
 */
using CarePlanApp.batch.B0027;
using CarePlanApp.batch.B0028;
using NLog;

namespace CarePlanApp.web.controller
{
  /// <summary>
  /// 受信
  /// </summary>
  [
    Controller,
    View("AP_RECEIVE_01")
  ]
  public class AP_RECEIVE_01Controller : BaseController
  {
    /// <summary>
    /// 受信
    /// </summary>
    [RequestMapping("AP_RECEIVE_01")]
    public ModelAndView index(WebRequest request)
    {
      this.ScreenChangeLog("AP-RECEIVE-01");

      using (var batch = new B0027Batch())
      {
        ModelAndView ret = new();
        try
        {
          //最終受信日※ローカルより取得
          var dataList = batch.ローカル受信データ一覧取得();
          ret.addObject("ReceiveDataInfoList", dataList);
          // A null request or a missing parameter leaves 受信ID null, so only the list is loaded.
          var 受信ID = request?.Parameters["受信ID"];
          if (!string.IsNullOrEmpty(受信ID))
          {
            using (var detail = new B0028Batch())
            {
              ret.addObject("ReceiveDataInfo", detail.ローカル受信データ詳細取得(受信ID));
            }
          }
        }
        catch (Exception ex)
        {
          // A failure in either batch is stored on the model under ERR-0006-0002 instead of being
          // thrown.
          ret.setException(ex, "ERR-0006-0002");
        }

        return ret;
      }
    }
  }
}
