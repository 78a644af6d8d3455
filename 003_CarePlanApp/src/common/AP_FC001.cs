namespace CarePlanApp.common;

/// <summary>
/// <para>AP_FC001 : メニュー表示</para>
/// <para>
/// [ 概要 ]<br/>
/// 表示対象のメニューの決定
/// </para>
/// <para>
/// [ 備考 ]<br/>
/// －
/// </para>
/// </summary>
public static class AP_FC001
{
    /// <summary>
    /// Returns true for any ユーザID, including null or empty; the argument is never read.
    /// </summary>
    public static bool メニュー表示(string ユーザID)
    {
        return true;
    }
}
