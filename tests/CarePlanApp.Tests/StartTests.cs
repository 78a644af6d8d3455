using CarePlanApp.common;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanAppCommon.batch;

namespace CarePlanApp.Tests;

public class StartTests
{
    [Fact]
    public void StartUpPatchesTheShippedSchemaTo005AndLeavesItThere()
    {
        using var db = new TestDatabase(patch: false);
        DAOUtil.VersionCheckAndPatch();
        Assert.Equal("0.0.5", db.Scalar("SELECT VERSION FROM VERSION"));
        // DBPatch002-005 added their columns and the service code master.
        Assert.Equal(0L, db.Scalar("SELECT COUNT(SEND_TO_OFFICE_NAME) + COUNT(REGIST_DEVICE_NAME) + COUNT(SEND_TO_SERVICE_CODE) FROM SEND_DATA"));
        Assert.Equal(0L, db.Scalar("SELECT COUNT(*) FROM SERVICE_CODE_MASTER"));

        // A second start finds 0.0.5 and runs no patch (a patch would fail on its existing column).
        DAOUtil.VersionCheckAndPatch();
        Assert.Equal("0.0.5", db.Scalar("SELECT VERSION FROM VERSION"));

        // a database file that is not there yet is created and handed over open
        DAOUtil.DatabaseFile = db.File + ".new";
        using (var connection = DAOUtil.GetConnection())
        {
            Assert.Equal(System.Data.ConnectionState.Open, connection.State);
        }
        File.Delete(db.File + ".new");
    }

    [Fact]
    public void PasswordHashIsLowerCaseSha256()
    {
        Assert.Equal("5e884898da28047151d0e56f8dc6292773603d0d6aabbdd62a11ef721d1542d8", AP_FC002.パスワードハッシュ化("password"));
    }

    [Fact]
    public void LoginAcceptsTheRegisteredPasswordAndRefusesAnother()
    {
        using var db = new TestDatabase();
        db.Scalar("INSERT INTO INDIVIDUAL_USER VALUES ('user01', @hash)", ("@hash", AP_FC002.パスワードハッシュ化("password")));

        db.NativeAPI.個人ユーザログイン("user01", "password");
        Assert.Equal("user01", UserInfo.Current?.Id);

        db.NativeAPI.個人ユーザログアウト();
        Assert.Null(UserInfo.Current);

        var error = Assert.Throws<BatchError>(() => db.NativeAPI.個人ユーザログイン("user01", "wrong"));
        Assert.Equal("ERR-0001-0001", error.Code);
        Assert.Null(UserInfo.Current);
    }
}
