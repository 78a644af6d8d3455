/*
 * Schema upgrade steps for the application's database, each a BaseDBPatch subclass tagged with a
 * DBPatch attribute naming the version it upgrades from and to. The pairs chain 0.0.0 to 0.0.5,
 * each VersionTo matching the next patch's VersionFrom. Each Execute runs its statements on the
 * connection it is given, reusing one command by replacing CommandText. Nothing here catches
 * errors, so a failing statement throws to the caller.
 */
using System.Data.Common;

namespace CarePlanApp.patch;

/// <summary>
/// Dispose is a virtual no-op, so a patch can be used in a using block and subclasses override it
/// only if they hold resources.
/// </summary>
public abstract class BaseDBPatch : IDisposable
{
    /// <summary>
    /// Receives a connection that is already open; patches neither open nor close it.
    /// </summary>
    public abstract void Execute(DbConnection connection);
    public virtual void Dispose()
    {
    }
}

/// <summary>
/// DatabaseVersion:0.0.0のパッチ
/// （version列を格納してない初期状態～0.0.1まで）
/// </summary>
[DBPatch(VersionFrom = "0.0.0", VersionTo = "0.0.1")]
public class DBPatch001 : BaseDBPatch
{
    /// <summary>
    /// Runs no statement; moving from 0.0.0 to 0.0.1 makes no schema change here.
    /// </summary>
    public override void Execute(DbConnection connection)
    {
    }
}
/// <summary>
/// DatabaseVersion:0.0.1のパッチ
/// （version列を格納　0.0.1～0.0.2まで）
/// </summary>
[DBPatch(VersionFrom = "0.0.1", VersionTo = "0.0.2")]
public class DBPatch002 : BaseDBPatch
{
    static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

    public override void Execute(DbConnection connection)
    {

        using (var command = connection.CreateCommand())
        {
            // Existing rows get NULL in the new nullable TEXT column, and running this again on a
            // table that already has the column makes the statement fail.
            command.CommandText = "ALTER TABLE RECEIVE_DATA ADD COLUMN SEND_FROM_OFFICE_NAME TEXT;";
            command.ExecuteNonQuery();
        }
    }
}
/// <summary>
/// DatabaseVersion:0.0.2のパッチ
/// （version列を格納　0.0.2～0.0.3まで）
/// </summary>
[DBPatch(VersionFrom = "0.0.2", VersionTo = "0.0.3")]
public class DBPatch003 : BaseDBPatch
{
    static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

    public override void Execute(DbConnection connection)
    {

        using (var command = connection.CreateCommand())
        {
            command.CommandText = "ALTER TABLE SEND_DATA ADD REGIST_DEVICE_NAME TEXT;";
            command.ExecuteNonQuery();
        }
    }
}

/// <summary>
/// DatabaseVersion:0.0.3のパッチ
/// （version列を格納　0.0.3～0.0.4まで）
/// </summary>
[DBPatch(VersionFrom = "0.0.3", VersionTo = "0.0.4")]
public class DBPatch004 : BaseDBPatch
{
    static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

    public override void Execute(DbConnection connection)
    {

        using (var command = connection.CreateCommand())
        {
            // Each statement executes before the next CommandText is set, so if a later one
            // throws, the earlier columns have already been added unless the caller's connection
            // wraps them in a transaction.
            command.CommandText = "ALTER TABLE SEND_DATA ADD SEND_TO_SERVICE_CODE TEXT";
            command.ExecuteNonQuery();
            command.CommandText = "ALTER TABLE SEND_DATA ADD SEND_TO_SERVICE_NAME TEXT";
            command.ExecuteNonQuery();
            command.CommandText = "ALTER TABLE RECEIVE_DATA ADD SEND_TO_SERVICE_CODE TEXT";
            command.ExecuteNonQuery();
            command.CommandText = "ALTER TABLE RECEIVE_DATA ADD SEND_TO_SERVICE_NAME TEXT";
            command.ExecuteNonQuery();
            // SERVICE_CODE is the primary key, so a duplicate code is rejected, and neither column
            // accepts NULL.
            command.CommandText = "CREATE TABLE SERVICE_CODE_MASTER (SERVICE_CODE TEXT NOT NULL PRIMARY KEY,SERVICE_NAME TEXT NOT NULL)";
            command.ExecuteNonQuery();
        }
    }
}

/// <summary>
/// DatabaseVersion:0.0.4のパッチ
/// （version列を格納　0.0.4～0.0.5まで）
/// </summary>
[DBPatch(VersionFrom = "0.0.4", VersionTo = "0.0.5")]
public class DBPatch005 : BaseDBPatch
{
    static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

    public override void Execute(DbConnection connection)
    {

        using (var command = connection.CreateCommand())
        {
            command.CommandText = "ALTER TABLE SEND_DATA ADD SEND_TO_OFFICE_NAME TEXT";
            command.ExecuteNonQuery();
        }
    }
}
/// <summary>
/// DBパッチクラスに属性指定するクラス
/// </summary>
public class DBPatchAttribute : System.Attribute
{
    /// <summary>
    /// Set by named arguments, as in [DBPatch(VersionFrom = "0.0.1", VersionTo = "0.0.2")]; the
    /// parameterless constructor leaves both empty.
    /// </summary>
    public string VersionFrom;
    public string VersionTo;

    public DBPatchAttribute()
    {
        VersionFrom = string.Empty;
        VersionTo = string.Empty;
    }

    /// <summary>
    /// Positional form, taking the from and to versions in that order.
    /// </summary>
    public DBPatchAttribute(string versionFrom, string versionTo)
    {
        VersionFrom = versionFrom;
        VersionTo = versionTo;
    }
}
