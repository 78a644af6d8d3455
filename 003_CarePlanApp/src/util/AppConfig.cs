using System.Configuration;

namespace CarePlanApp.util;

/// <summary>
/// アプリケーション設定 (App.config の appSettings)
/// </summary>
public static class AppConfig
{
    /// <summary>
    /// A key that is not set gives an empty string.
    /// </summary>
    public static string Get(string key)
    {
        return ConfigurationManager.AppSettings[key] ?? string.Empty;
    }
}
