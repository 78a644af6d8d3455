/*
 * Packs a directory tree into a new zip work file and returns that file's path. Folders are walked
 * depth-first with an explicit stack. Each subfolder becomes an empty entry ending in "/", and
 * each file's bytes are copied into an entry named by its path relative to the root.
 */
using System.IO.Compression;
using System.Text;
using CarePlanApp.util;

namespace CarePlanApp.common;

/// <summary>
/// <para>AP_FC003 : Zip圧縮</para>
/// <para>
/// [ 概要 ]<br/>
/// フォルダ下にあるファイルをZipに圧縮する
/// </para>
/// <para>
/// [ 備考 ]<br/>
/// －
/// </para>
/// </summary>
public static class AP_FC003
{
    /// <summary>
    /// Entry names drop the root plus one separator: with root "C:\t", file "C:\t\a\b.txt" becomes
    /// "a/b.txt".
    /// </summary>
    public static string Zip圧縮(string temp)
    {
        // ディレクトリが存在しない場合はエラーにする
        if (!Directory.Exists(temp))
        {
            // A path naming a file rather than a folder also fails here.
            throw new FileNotFoundException("directory not found. temp=" + temp);
        }

        // Zipファイルを作業ファイルとして作成
        string zipFile = WorkFile.Create();
        using var fs = new FileStream(zipFile, FileMode.Create);
        // The archive's central directory is written only when it is disposed, on method exit, so
        // the zip is complete once the path is returned.
        using var zip = new ZipArchive(fs, ZipArchiveMode.Create, false, Encoding.UTF8);

        // 対象ディレクトリの完全パス (末尾の区切り文字を除く)
        string root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(temp));

        // 再帰呼び出しをスタックで実装
        Stack<string> dirStack = new Stack<string>();
        dirStack.Push(temp);

        while (dirStack.Count > 0)
        {
            string dir = dirStack.Pop();

            // 配下のディレクトリ処理
            foreach (string subDir in Directory.GetDirectories(dir))
            {
                // 圧縮パスの作成
                string path = Path.GetFullPath(subDir).Substring(root.Length + 1).Replace('\\', '/');

                // ZIPにエントリ追加
                zip.CreateEntry(path + "/", CompressionLevel.Optimal);

                // スタックに追加
                dirStack.Push(subDir);
            }

            // 配下のファイル処理
            foreach (string subFile in Directory.GetFiles(dir))
            {
                // 圧縮パスの作成
                string path = Path.GetFullPath(subFile).Substring(root.Length + 1).Replace('\\', '/');

                // ZIPにエントリ追加
                var zipEntry = zip.CreateEntry(path, CompressionLevel.Optimal);

                // ZIPエントリストリーム作成
                using Stream zs = zipEntry.Open();

                // 圧縮もとファイル
                using var ss = new FileStream(subFile, FileMode.Open, FileAccess.Read);

                // Zipエントリストリームに圧縮もとファイルを書き込み
                ss.CopyTo(zs);
            }
        }
        return zipFile;
    }
}
