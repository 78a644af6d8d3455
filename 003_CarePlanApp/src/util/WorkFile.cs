/*
 * Tracks temporary files and directories per WebRequestContext so they can be deleted together.
 * Create and CreateDirectory make a path and append it to the current context's WorkFiles list,
 * creating the list on first use. Unmanage takes a path off that list so it outlives the request,
 * and DeleteAll removes whatever is still listed. Create, CreateDirectory and Unmanage need
 * WebRequestContext.Current and throw without it.
 */
using CarePlanApp.web;

namespace CarePlanApp.util;

public static class WorkFile
{
    static NLog.ILogger log = NLogAdapter.GetCurrentClassLogger();

    /// <summary>
    /// The list is set to null after deletion, so a later Create on this context starts a fresh
    /// list.
    /// </summary>
    public static void Dispose(WebRequestContext context)
    {
        DeleteAll(context);
        context.WorkFiles = null;
    }

    /// <summary>
    /// 作業用のファイルを作成
    /// WebRequestContext.Current.WorkFilesに登録して一とき最後に
    /// 削除する
    /// </summary>
    public static string Create()
    {
        var context = WebRequestContext.Current;
        if (context == null)
        {
            throw new Exception("no context");
        }
        context.WorkFiles ??= new();
        // GetTempFileName creates a zero-byte file on disk, so the registered path already exists.
        var file = Path.GetTempFileName();
        context.WorkFiles.Add(file);
        return file;
    }
    public static string CreateDirectory()
    {
        var context = WebRequestContext.Current;
        if (context == null)
        {
            throw new Exception("no context");
        }
        context.WorkFiles ??= new();
        Exception? error = null;
        // Up to 10 tries with new GUID names, 100 ms apart; after the last one the thrown
        // exception wraps the most recent creation error, which stays null if every name already
        // existed.
        for (var i = 0; i < 10; i++)
        {
            var tmpDirName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            if (!Directory.Exists(tmpDirName))
            {
                try
                {
                    Directory.CreateDirectory(tmpDirName);
                    context.WorkFiles.Add(tmpDirName);
                    return tmpDirName;
                }
                catch (Exception e)
                {
                    error = e;
                }
            }
            Thread.Sleep(100); // Wait a little for the next guid generation in case of failure.

        }
        throw new Exception("failed to create temporary directory.", error);

    }

    /// <summary>
    /// ワークファイルを解除する
    /// 帳票出力結果のファイルとか解除して使用する
    /// WebRequestContext経由で削除しない
    /// </summary>
    public static void Unmanage(string file)
    {
        var context = WebRequestContext.Current;
        if (context == null)
        {
            throw new Exception("no context");
        }
        var workFiles = context.WorkFiles;
        if (workFiles == null)
        {
            return;
        }
        // Both sides are resolved to full paths, so a relative and an absolute form of the same
        // path match; the comparison is case-sensitive and removes every matching entry.
        var targetFile = Path.GetFullPath(file);
        // Only the registration is removed; the file stays on disk and the caller becomes
        // responsible for it.
        workFiles.RemoveAll((workFile) =>
        {
            return Path.GetFullPath(workFile) == targetFile;
        });
    }
    /// <summary>
    /// 作業ディレクトリを差し替え、置き換えたディレクトリを削除する
    /// (Unmanage したディレクトリを持つプロパティの setter から呼ぶ)
    /// </summary>
    public static void ReplaceDirectory(ref string? directory, string? value)
    {
        // Deletion happens only when the new value differs and the old directory exists; a failed
        // delete is logged and the new value is still assigned.
        if (directory != value && !string.IsNullOrEmpty(directory) && Directory.Exists(directory))
        {
            try
            {
                Directory.Delete(directory, true);
            }
            catch (Exception ex)
            {
                log.Warn("failed to delete work directory. " + directory + " " + ex.Message);
            }
        }
        directory = value;
    }

    /// <summary>
    /// 登録したワークファイルを削除
    /// </summary>
    public static void DeleteAll(WebRequestContext context)
    {
        var workFiles = context.WorkFiles;

        if (workFiles == null)
        {
            return;
        }
        List<string>? directories = null;

        // Files are deleted at once, directories are collected for later, and paths that no longer
        // exist are skipped.
        foreach (var file in workFiles)
        {
            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    log.Warn("failed to delete work file. " + file + " " + ex.Message);
                }
            }
            else if (Directory.Exists(file))
            {
                directories ??= new();
                directories.Add(file);
            }
        }
        if (directories != null)
        {
            foreach (var directory in directories)
            {
                // Exists is checked again because an earlier recursive delete may already have
                // removed a nested registered directory.
                if (Directory.Exists(directory))
                {
                    try
                    {
                        Directory.Delete(directory, true);
                    }
                    catch (Exception ex)
                    {
                        log.Warn("failed to delete work directory. " + directory + " " + ex.Message);
                    }
                }                    
            }

        }
        // The list is cleared even when some deletions failed, so those paths are not retried.
        workFiles.Clear();

    }

}
