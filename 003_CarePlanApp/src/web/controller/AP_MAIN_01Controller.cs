/*
 * Handles the AP_MAIN_01 request path by logging the screen change and returning an empty
 * ModelAndView.
 */
using NLog;

namespace CarePlanApp.web.controller
{
  /// <summary>
  /// ワークスペース
  /// </summary>
  [
    Controller,
    View("AP_MAIN_01")
  ]
  public class AP_MAIN_01Controller : BaseController
  {
    /// <summary>
    /// ワークスペース
    /// </summary>
    [RequestMapping("AP_MAIN_01")]
    public ModelAndView index()
    {
      this.ScreenChangeLog("AP-MAIN-01");

      return new ModelAndView();
    }
  }
}
