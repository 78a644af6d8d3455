using System.IO.Compression;
using System.Text;
using CarePlanApp.util;

namespace CarePlanApp.common;

/// <summary>
/// <para>AP_FC004 : Zip解凍</para>
/// <para>
/// [ 概要 ]<br/>
/// 圧縮ファイルを解凍する
/// </para>
/// <para>
/// [ 備考 ]<br/>
/// －
/// </para>
/// </summary>
public static class AP_FC004
{
    /// <summary>
    /// Entry names are read as UTF-8, matching Zip圧縮; existing files are not overwritten, so a
    /// clash in the target throws.
    /// </summary>
    public static string Zip解凍(string zipFile)
    {
        // zipFileが存在しない場合はエラーにする
        if (!File.Exists(zipFile))
        {
            throw new FileNotFoundException("file not found. zipFile=" + zipFile);
        }

        // 解凍先のディレクトリ
        string directory = WorkFile.CreateDirectory();

        // Zip解凍
        ZipFile.ExtractToDirectory(zipFile, directory, Encoding.UTF8);
        return directory;
    }
}
