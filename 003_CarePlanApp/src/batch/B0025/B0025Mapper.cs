/*
 * Looks up one INDIVIDUAL_USER row by its ID with a parameterized query and maps it to
 * IndividualUserInfo.
 */
using CarePlanApp.model;
using CarePlanApp.util;
using CarePlanApp.web;
using System.Data.Common;

namespace CarePlanApp.batch.B0025;

/// <summary>
/// B0025バッチ マッパークラス
/// </summary>
public class B0025Mapper : BaseMapper {
    /// <summary>
    /// 個人ユーザ情報取得
    /// </summary>
    /// <param name="個人ユーザID">個人ユーザID</param>
    /// <returns>
    /// 取得結果
    /// </returns>
    public IndividualUserInfo? 個人ユーザ情報取得(string 個人ユーザID) {

        using DbCommand command = GetConnection().CreateCommand();
        command.CommandText = "SELECT * FROM INDIVIDUAL_USER WHERE INDIVIDUAL_USER_ID = @個人ユーザID";

        DAOUtil.AddParameterWithValue(command, "@個人ユーザID", 個人ユーザID);

        using DbDataReader reader = command.ExecuteReader();
        if (reader.Read()) {
            return new IndividualUserInfo(reader);
        }

        // No matching row gives null rather than an empty object, and with duplicate IDs only the
        // first row read is returned.
        return null;
    }
}
