using CarePlanApp.batch.B0031;
using CarePlanApp.batch.B0032;
using CarePlanApp.util;

namespace CarePlanApp.web.controller
{
  /// <summary>
  /// 送信
  /// </summary>
  [
    Controller,
    View("AP_SEND_01")
  ]
  public class AP_SEND_01Controller : BaseController
  {
    /// <summary>
    /// 添付ファイルの作業ディレクトリ (B0048 で作り直す)
    /// </summary>
    public static string? WorkDirectory { get => _workDirectory; set => WorkFile.ReplaceDirectory(ref _workDirectory, value); }
    private static string? _workDirectory;

    /// <summary>
    /// 送信
    /// </summary>
    [RequestMapping("AP_SEND_01")]
    public ModelAndView index(WebRequest request)
    {
      this.ScreenChangeLog("AP-SEND-01");

      // The folder outlives the request, so attachments stay until B0048 replaces the folder or
      // ワークディレクトリ削除 deletes it.
      if (WorkDirectory == null)
      {
        WorkDirectory = WorkFile.CreateDirectory();
        WorkFile.Unmanage(WorkDirectory);
      }

      ModelAndView ret = new();
      try
      {
        using (var batch = new B0032Batch())
        {
          ret.addObject("SendDataInfoList", batch.送信一覧データ取得());
        }
        var 送信ID = request?.Parameters["送信ID"];
        if (!string.IsNullOrEmpty(送信ID))
        {
          using (var batch = new B0031Batch())
          {
            ret.addObject("SendDataInfo", batch.送信データ詳細取得(送信ID));
          }
        }
      }
      catch (Exception ex)
      {
        ret.setException(ex, "ERR-0006-0002");
      }

      return ret;
    }
  }
}
