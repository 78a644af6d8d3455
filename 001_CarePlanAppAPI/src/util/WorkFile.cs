/*
 * Creates uniquely named folders under the system temp path and records each one in a shared
 * static list, so DeleteAll can remove them together later.
 */
namespace CarePlanAppAPI.util
{
    /// <summary>
    /// 一時ファイル、作業用フォルダに関する共通処理
    /// </summary>
    public static class WorkFile
    {
        /// <summary>ログ</summary>
        private static NLog.ILogger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>作業用フォルダのパスリスト</summary>
        public static List<string> CurrentWorkFileList = new List<string>();

        /// <summary>
        /// ユニークな名前を持つ作業用フォルダを作成する
        /// </summary>
        /// <returns>作業用フォルダのパス</returns>
        public static string CreateDirectory()
        {
            // すでに存在するフォルダ名になったら再試行する。
            for (int i = 0; i < 10; i++)
            {
                // Each of up to ten attempts uses a new GUID. If the name exists or the create
                // throws, the loop waits 100 ms and tries again, so it waits at most one second in
                // total before throwing.
                var directoryPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                if (!Directory.Exists(directoryPath))
                {
                    try
                    {
                        Directory.CreateDirectory(directoryPath);
                        CurrentWorkFileList.Add(directoryPath);
                        return directoryPath;
                    }
                    catch (Exception) { }
                }
                Thread.Sleep(100);
            }
            throw new Exception("failed to create temporary directory.");
        }

        /// <summary>
        /// すべての作業用フォルダを削除する
        /// </summary>
        public static void DeleteAll()
        {
            // Entries stay in the list, so a later call revisits the same paths. Folders already
            // gone are skipped, and a failed delete is only logged.
            foreach (var directoryPath in CurrentWorkFileList)
            {
                if (Directory.Exists(directoryPath))
                {
                    try    { Directory.Delete(directoryPath, true); }
                    catch (Exception ex) { log.Warn("failed to delete work directory. " + directoryPath + " " + ex.Message); }
                }
            }
        }
    }
}
