using System;

namespace CarePlanApp.web
{
  /// <summary>
  /// リクエストパスを記述する属性
  /// </summary>
  public class RequestMappingAttribute : Attribute
  {
    /// <summary>
    /// リクエストパス
    /// </summary>
    public String Path { get; private set; }

    /// <summary>
    /// 初期化
    /// </summary>
    public RequestMappingAttribute()
    {
      // The parameterless form, used on the login index, leaves the path empty rather than null.
      Path = string.Empty;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="path">リクエストマッピングパス</param>
    public RequestMappingAttribute(String path)
    {
      Path = path;
    }
  }
}
