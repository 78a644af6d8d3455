namespace CarePlanApp.web
{
  public record UserInfo
  {
    /// <summary>
    /// 現在ログイン中のユーザ情報を取得・設定する
    /// </summary>
    public static UserInfo? Current
    {
      // Kept on the current request context's native API, not in this record; null means no user
      // is logged in.
      get { return WebRequestContext.Current.NativeAPI.CurrentUser; }
      set { WebRequestContext.Current.NativeAPI.CurrentUser = value; }
    }

    /// <summary>
    /// ユーザID
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// ユーザ名
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="id"></param>
    /// <param name="name"></param>
    public UserInfo(string id, string name)
    {
      Id = id;
      Name = name;
    }
  }
}
