using NLog;

namespace CarePlanApp.web
{
  /// <summary>
  /// リクエスト処理結果を保持するクラス
  /// </summary>
  public class WebResult
  {
    /// <summary>
    /// コントローラを取得・設定する
    /// </summary>
    public BaseController Controller { get; set; }

    /// <summary>
    /// リクエスト処理結果を取得・設定する
    /// </summary>
    public object Result { get; set; }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="controller">呼び出し元コントローラ</param>
    /// <param name="result">処理結果</param>
    public WebResult(BaseController controller, object result)
    {
      // Both values are stored as given, keeping each result paired with the controller that
      // produced it.
      Controller = controller;
      Result = result;
    }
  }
}
