/*
 * Logs users in and out by setting or clearing UserInfo.Current, and serves the login screen. ログイン
 * first clears any current user, then checks the credentials through B0025Batch. The user is
 * stored only when that check returns 0.
 */
using CarePlanApp.batch.B0025;
using CarePlanAppCommon.batch;
using NLog;

namespace CarePlanApp.web.controller
{
  /// <summary>
  /// ログイン
  /// </summary>
  [
    Controller,
    View("AP_LOGIN_02")
  ]
  public class AP_LOGIN_02Controller : BaseController
  {
    /// <summary>
    /// ログイン
    /// </summary>
    /// <param name="個人ユーザID"></param>
    /// <param name="パスワード"></param>
    public static void ログイン(String 個人ユーザID, String パスワード)
    {
      ILogger log = util.NLogAdapter.GetCurrentClassLogger();
      try
      {
        // Clearing first means a failed attempt never leaves an earlier user logged in.
        ログアウト();
        using (B0025Batch batch = new B0025Batch())
        {
          //個人ユーザログイン
          if (batch.個人ユーザログイン(個人ユーザID, パスワード) != 0)
          {
            throw new BatchError("ERR-0001-0001");
          }

          UserInfo.Current = batch.個人ユーザ情報;
          log.Info("LOGIN SUCCESS");
        }
      }
      catch
      {
        //失敗したら3秒待機し、元のエラーを送りなおす
        System.Threading.Thread.Sleep(3000);
        throw;
      }
    }

    /// <summary>
    /// ログアウト
    /// </summary>
    public static void ログアウト()
    {
      ILogger log = util.NLogAdapter.GetCurrentClassLogger();
      // The log line is written only when a user was actually set, so calling this with no one
      // logged in does nothing.
      if (UserInfo.Current != null)
      {
        UserInfo.Current = null;

        log.Info("LOGOUT SUCCESS");
      }
    }


    [
    RequestMapping,
    ShowLogin
    ]
    public ModelAndView index()
    {
      // API requests get a view named "API". All other requests get a ModelAndView with no view
      // name.
      if (WebRequestContext.Current.IsAPI == true)
      {
        this.ScreenChangeLog("API");
        return new ModelAndView("API");
      }
      else
      {
        this.ScreenChangeLog("AP-LOGIN-02");
        return new ModelAndView();
      }
    }
  }
}
