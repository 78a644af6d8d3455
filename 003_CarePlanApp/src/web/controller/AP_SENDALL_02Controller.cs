using CarePlanApp.util;

namespace CarePlanApp.web.controller
{
  /// <summary>
  /// 一括送信編集
  /// </summary>
  [
    Controller,
    View("AP_SENDALL_02")
  ]
  public class AP_SENDALL_02Controller : BaseController
  {
    /// <summary>
    /// 送信対象ファイルの作業ディレクトリ (B0043 添付ファイル登録)
    /// </summary>
    public static string? WorkDirectory { get => _workDirectory; set => WorkFile.ReplaceDirectory(ref _workDirectory, value); }
    private static string? _workDirectory;

    /// <summary>
    /// 一時ファイルの作業ディレクトリ (B0043 一時ファイル作成)
    /// </summary>
    public static string? TemporaryDirectory { get => _temporaryDirectory; set => WorkFile.ReplaceDirectory(ref _temporaryDirectory, value); }
    private static string? _temporaryDirectory;

    /// <summary>
    /// 一括送信編集
    /// </summary>
    [RequestMapping("AP_SENDALL_02")]
    public ModelAndView index()
    {
      this.ScreenChangeLog("AP-SENDALL-02");
      // Each opening of the screen starts with an empty folder; the setter deletes the one it
      // replaces, and ワークディレクトリ削除 deletes the last.
      WorkDirectory = WorkFile.CreateDirectory();
      WorkFile.Unmanage(WorkDirectory);
      return new ModelAndView();
    }
  }
}
