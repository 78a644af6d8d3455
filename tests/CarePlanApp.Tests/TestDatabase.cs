/*
 * Creates a fresh SQLite file from setup/schema.sql next to the test assembly and points DAOUtil
 * at it. It hands a proxied NativeAPI to WebRequestContext and opens a request context. Unless
 * patch is false, it applies start-up patching. Because DAOUtil.DatabaseFile, TestNativeAPI and
 * UserInfo.Current are static, the assembly attribute turns off parallel tests, and Dispose resets
 * all three.
 */
using System.Data.SQLite;
using CarePlanApp;
using CarePlanApp.util;
using CarePlanApp.web;
using Castle.DynamicProxy;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CarePlanApp.Tests;

/// <summary>
/// A database made from the shipped schema and patched as at start-up, with a request context
/// and the page's NativeAPI as the program joins them (a proxy with its interceptor).
/// </summary>
public sealed class TestDatabase : IDisposable
{
    public static readonly NLog.ILogger Log = NLog.LogManager.GetLogger("test");

    public string File { get; } = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
    public WebRequestContext Context { get; }
    /// <summary>
    /// The NativeAPI is wrapped by a Castle class proxy with NativeAPI.Interceptor, so calls from
    /// tests go through the interceptor.
    /// </summary>
    public NativeAPI NativeAPI { get; } = new ProxyGenerator().CreateClassProxyWithTarget(new NativeAPI(), new NativeAPI.Interceptor());

    public TestDatabase(bool patch = true)
    {
        using (var connection = new SQLiteConnection("Data Source=" + File))
        {
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = System.IO.File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(TestDatabase).Assembly.Location)!, "setup", "schema.sql"));
            command.ExecuteNonQuery();
        }
        DAOUtil.DatabaseFile = File;
        // This must be set before Create, which happens on the next line.
        WebRequestContext.TestNativeAPI = NativeAPI;
        Context = WebRequestContext.Create();
        if (patch)
        {
            DAOUtil.VersionCheckAndPatch();
        }
    }

    /// <summary>
    /// Opens its own connection for each call, binding each name/value pair as a parameter. Returns
    /// the first column of the first row.
    /// </summary>
    public object? Scalar(string sql, params (string Name, object Value)[] parameters)
    {
        using var connection = new SQLiteConnection("Data Source=" + File);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }
        return command.ExecuteScalar();
    }

    public void Dispose()
    {
        UserInfo.Current = null;
        // Cleanup is repeated until no request context is current.
        while (WebRequestContext.Current != null)
        {
            WebRequestContext.Current.Cleanup(Log);
        }
        WebRequestContext.TestNativeAPI = null;
        DAOUtil.DatabaseFile = string.Empty;
        // Releases pooled connections that would otherwise keep the file open and block the
        // delete.
        SQLiteConnection.ClearAllPools();
        System.IO.File.Delete(File);
    }
}
