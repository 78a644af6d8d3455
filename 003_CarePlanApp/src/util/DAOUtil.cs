/*
 * Opens the application's SQLite database and brings its schema to the supported version.
 * GetConnection resolves the file path, opens it and hands the connection to the caller.
 * VersionCheckAndPatch reads the VERSION table, creating it with "0.0.0" if missing. It then
 * applies patch classes found by reflection one step at a time until the stored version equals
 * DB_VERSION. Two DbCommand extensions add parameters by name and escape text for LIKE patterns.
 */
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Text;

using CarePlanApp.patch;

using CarePlanAppCommon;

using NLog;

namespace CarePlanApp.util
{
    public static class DAOUtil
    {
        private static readonly ILogger log = NLogAdapter.GetCurrentClassLogger();

        /// <summary>
        /// Target schema version: VersionCheckAndPatch stops when the stored version equals this
        /// string, and throws when it is higher or when no patch leads onward.
        /// </summary>
        private const string DB_VERSION = "0.0.5";

        private const string DB_FILENAME = "db.dat";
        private static string _databaseFile = string.Empty;
        /// <summary>
        /// The setter overrides the path; while the override is null or empty, the getter falls
        /// back to db.dat inside Config.DataPath, read on each call.
        /// </summary>
        public static string DatabaseFile
        {
            private get
            {
                if (!string.IsNullOrEmpty(_databaseFile))
                {
                    return _databaseFile;
                }
                return Path.Combine(Config.DataPath, DB_FILENAME);
            }
            set
            {
                _databaseFile = value;
            }
        }

        /// <summary>
        /// Each call returns a new open connection the caller must dispose. Opening a missing file
        /// creates it, so exists is captured first to detect a newly created file on failure; the
        /// caught exception is always rethrown.
        /// </summary>
        public static DbConnection GetConnection()
        {
            var file = DatabaseFile;
            var exists = File.Exists(file);
            var conn = new SQLiteConnection("Data Source=" + file);
            try
            {
                conn.Open();
            }
            catch
            {
                // An open that fails after creating the file releases the connection.
                if (!exists && File.Exists(file))
                {
                    try
                    {
                        conn?.Close();
                    }
                    catch (Exception e)
                    {
                        log.Error("db close failed. filename=" + file + " " + e.Message);
                    }
                }
                throw;
            }
            return conn;
        }

        /// <summary>
        /// Creates the parameter through the command, so its type matches the command's provider.
        /// </summary>
        public static void AddParameterWithValue(this DbCommand cmd, string name, object value)
        {
            var param = cmd.CreateParameter();
            param.ParameterName = name;
            param.Value = value;
            cmd.Parameters.Add(param);
        }

        // see SqliteParameterCollectionHelpers.EscapeLikePattern
        public static unsafe string EscapeLike(this DbCommand cmd, string like, char escape = '\\')
        {
            // Drops NUL and other control characters, prefixes '_' and '%' with the escape
            // character, and doubles backslashes whatever escape is. With the default escape,
            // "a_b\c%" becomes "a\_b\\c\%".
            var sb = new StringBuilder();
            fixed (char* ptr = like)
            {
                var curr = ptr;
                var end = ptr + like.Length;

                while (curr != end)
                {
                    var chr = *curr++;

                    switch (chr)
                    {
                        case '\0':
                            continue;

                        case '_':
                        case '%':
                            sb
                                .Append(escape)
                                .Append(chr);
                            break;

                        default:
                            if (char.IsControl(chr))
                            {
                                continue;
                            }

                            if (chr == '\\')
                            {
                                sb.Append(chr);
                            }

                            sb.Append(chr);
                            break;
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each pass opens a new connection and rereads the version. If patches from "0.0.3" to
        /// "0.0.4" and from "0.0.4" to "0.0.5" exist, a stored "0.0.3" runs the first, loops, runs
        /// the second, and stops on the next pass. A version above DB_VERSION, or a lower one with
        /// no patch starting from it, throws NotSupportedException.
        /// </summary>
        public static void VersionCheckAndPatch()
        {
            while (true)
            {
                string ver = "0.0.0";
                using (var conn = GetConnection())
                {
                    using (var cmd = conn.CreateCommand())
                    {
                        // A returned row means an object named VERSION exists in the schema.
                        cmd.CommandText = "SELECT 0 FROM sqlite_master WHERE name = 'VERSION'";
                        using (var reader = cmd.ExecuteReader())
                        {
                            var exists = reader.Read();
                            // The first reader is closed before the same command runs the next
                            // statement.
                            reader.Close();

                            if (exists)
                            {
                                cmd.CommandText = "SELECT VERSION FROM VERSION";
                                using var reader2 = cmd.ExecuteReader();
                                if (reader2.Read())
                                {
                                    ver = reader2.GetStringNullable("VERSION") ?? string.Empty;
                                }
                            }
                            else
                            {
                                // A fresh database gets a VERSION table holding "0.0.0", so the
                                // patches upgrade it from the lowest version.
                                cmd.CommandText = "CREATE TABLE VERSION (VERSION TEXT NOT NULL); INSERT INTO VERSION(VERSION) VALUES('" + ver + "')";
                                cmd.ExecuteNonQuery();
                            }
                        }
                        // Culture-sensitive string comparison, not a numeric comparison of version
                        // parts.
                        var cmp = ver.CompareTo(DB_VERSION);
                        if (cmp == 0)
                        {
                            break;
                        }
                        else if (cmp < 0)
                        {
                            bool executePatch = false;

                            // Patches and version updates in one pass share this transaction. If a
                            // patch throws, the transaction is disposed without Commit and nothing
                            // from that pass is kept.
                            using (var trans = conn.BeginTransaction())
                            {
                                // find patch
                                foreach (var tp in Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsSubclassOf(typeof(BaseDBPatch))))
                                {
                                    if (tp.GetCustomAttribute(typeof(DBPatchAttribute)) is not DBPatchAttribute attr)
                                    {
                                        continue;
                                    }
                                    // ver to ver patch exists?
                                    if (attr.VersionFrom != ver)
                                    {
                                        continue;
                                    }
                                    executePatch = true;
                                    log.Info($"DBパッチを実行します。DBバージョンは {attr.VersionFrom} から {attr.VersionTo}になります。");
                                    using var patch = (BaseDBPatch)Activator.CreateInstance(tp)!;
                                    patch.Execute(conn);
                                    // Records the patch's target version inside the same
                                    // transaction.
                                    cmd.CommandText = "UPDATE VERSION SET VERSION = @VERSION";
                                    cmd.AddParameterWithValue("@VERSION", attr.VersionTo);
                                    cmd.ExecuteNonQuery();
                                }
                                trans.Commit();
                            }
                            // The loop restarts only when a patch ran; otherwise control falls
                            // through to the exception.
                            if (executePatch)
                            {
                                continue;
                            }
                        }
                        throw new NotSupportedException($"サポートしていないデータベースです。（DBバージョン={ver}, サポートしてるDBバージョン={DB_VERSION}）\n新しいバージョンのアプリケーションをインストールしてください。");
                    }
                }
            }
        }
    }
}
