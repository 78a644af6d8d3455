/*
 * Serves the bulk-send screen and keeps two folders in static fields, so all requests share them
 * and they outlive each request: a work folder that holds one subfolder per 送信ID, and a temporary
 * folder. PrepareWorkDirectoryIfNeeded creates either folder again when it is unset or gone from
 * disk, and passes each new folder to WorkFile.Unmanage. GetWorkDirectory and DeleteWorkDirectory
 * call it first, so they also work before the screen has been opened.
 */
using CarePlanApp.util;

namespace CarePlanApp.web.controller
{
  /// <summary>
  /// 一括送信
  /// </summary>
  [
    Controller,
    View("AP_SENDALL_01")
  ]
  public class AP_SENDALL_01Controller : BaseController
  {
    /// <summary>
    /// 送信ID単位の作業ディレクトリを置く一括送信の作業ディレクトリ
    /// </summary>
    public static string? WorkDirectory { get => _workDirectory; set => WorkFile.ReplaceDirectory(ref _workDirectory, value); }
    private static string? _workDirectory;

    /// <summary>
    /// 一時ファイルの作業ディレクトリ (B0042)
    /// </summary>
    public static string? TemporaryDirectory { get => _temporaryDirectory; set => WorkFile.ReplaceDirectory(ref _temporaryDirectory, value); }
    private static string? _temporaryDirectory;

    /// <summary>
    /// 送信IDの作業ディレクトリ (作成はしない)
    /// </summary>
    public static string GetWorkDirectory(string 送信ID)
    {
      PrepareWorkDirectoryIfNeeded();
      // WorkDirectory cannot be null here because the call above sets it. The subfolder for the
      // 送信ID is only named, not created.
      return Path.Combine(WorkDirectory!, 送信ID);
    }

    /// <summary>
    /// 送信IDの作業ディレクトリを削除する
    /// </summary>
    public static void DeleteWorkDirectory(string 送信ID)
    {
      var dir = GetWorkDirectory(送信ID);
      if (Directory.Exists(dir))
      {
        // The delete is recursive, so files left in the 送信ID folder go with it. A folder that does
        // not exist is skipped.
        Directory.Delete(dir, true);
      }
    }

    /// <summary>
    /// 作業ディレクトリがなければ作成する (置き換えるか ワークディレクトリ削除 まで残す)
    /// </summary>
    public static void PrepareWorkDirectoryIfNeeded()
    {
      if (WorkDirectory == null || !Directory.Exists(WorkDirectory))
      {
        WorkDirectory = WorkFile.CreateDirectory();
        WorkFile.Unmanage(WorkDirectory);
      }
      if (TemporaryDirectory == null || !Directory.Exists(TemporaryDirectory))
      {
        TemporaryDirectory = WorkFile.CreateDirectory();
        WorkFile.Unmanage(TemporaryDirectory);
      }
    }

    /// <summary>
    /// 一括送信
    /// </summary>
    [RequestMapping("AP_SENDALL_01")]
    public ModelAndView index()
    {
      this.ScreenChangeLog("AP-SENDALL-01");
      PrepareWorkDirectoryIfNeeded();
      return new ModelAndView();
    }
  }
}
