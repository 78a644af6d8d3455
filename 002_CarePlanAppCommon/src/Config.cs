/*
 * Reads and writes string values in an INI-format settings file kept under the machine-wide
 * application data folder, by calling the Win32 private-profile functions. Every path derives from
 * DataPath, so Get and Set always act on ConfigPath, and each call goes to the file with nothing
 * cached.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace CarePlanAppCommon
{
    /// <summary>
    /// Iniファイル関連
    /// </summary>
    public static class Config
    {
        [DllImport("kernel32")]
        private static extern uint GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedString,
            uint nSize,
            string lpFileName);

        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(
            string lpApplicationName,
            string lpKeyName,
            string lpstring,
            string lpFileName
        );

        //デフォルトの保存先
        public static string DataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CarePlanApp");

        /// <summary>ログ出力先パス</summary>
        public static string LogPath => Path.Combine(DataPath, "log");

        //一時ファイルの保存先
        public static string SaveFolderPath => Path.Combine(DataPath, "FileSaveArea");

        //設定ファイルの作成場所
        public static string ConfigPath => Path.Combine(DataPath, "CarePlanApp.config");

        // Iniファイルから文字列を取得します
        public static string Get(string section, string key, string defaultValue = "")
        {
            // The buffer holds 1024 characters and the returned length is not checked, so a longer
            // stored value comes back cut short; defaultValue is what comes back when the section
            // or key is missing.
            var sb = new StringBuilder(1024);
            GetPrivateProfileString(section, key, defaultValue, sb, (uint)sb.Capacity, ConfigPath);
            return sb.ToString();
        }

        // Iniファイルに文字列を書き込みます
        public static void Set(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, ConfigPath);
        }
    }
}
