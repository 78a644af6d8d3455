using System.Security.Cryptography;
using System.Text;

namespace CarePlanApp.common;

/// <summary>
/// <para>AP_FC002 : パスワードハッシュ化</para>
/// <para>
/// [ 概要 ]<br/>
/// パスワードをハッシュ化する
/// </para>
/// <para>
/// [ 備考 ]<br/>
/// －
/// </para>
/// </summary>
public static class AP_FC002
{
    public static string パスワードハッシュ化(string パスワード文字列)
    {
        // Yields 64 lowercase hex characters from the UTF-8 bytes without a BOM, so stored hashes
        // must use the same case.
        return Convert.ToHexString(SHA256.HashData(new UTF8Encoding(false).GetBytes(パスワード文字列))).ToLower();
    }
}
