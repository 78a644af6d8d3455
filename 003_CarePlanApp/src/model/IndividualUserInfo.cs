/*
 * Builds a user record from a database row, passing its ID column to the base with an empty second
 * argument, then reading the password column.
 */
using System.Data.Common;

namespace CarePlanApp.model;

/// <summary>
/// 利用者情報
/// </summary>
public record IndividualUserInfo : web.UserInfo
{
    /// <summary>
    /// Alias of the inherited Id; reading or writing either name changes the same value.
    /// </summary>
    public string INDIVIDUAL_USER_ID
    {
        get => Id;
        set => Id = value;
    }

    /// <summary>
    /// 利用者パスワード
    /// </summary>
    public string INDIVIDUAL_USER_PASSWORD { get; set; } = null!;

    public IndividualUserInfo(DbDataReader reader)
        : base((string)reader["INDIVIDUAL_USER_ID"], string.Empty)
    {
        INDIVIDUAL_USER_PASSWORD = (string)reader["INDIVIDUAL_USER_PASSWORD"];
    }
}
