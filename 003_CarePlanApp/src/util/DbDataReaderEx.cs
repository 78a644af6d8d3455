using System;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace CarePlanApp.util
{
    public static class DbDataReaderEx
    {
        public static string? GetStringNullable(this DbDataReader reader, string name)
        {
            object value = reader[name];
            // SQL NULL maps to null.
            return value == DBNull.Value ? null : value.ToString();
        }

        public static DateTime? GetDateTimeNullable(this DbDataReader reader, string name)
        {
            object value = reader[name];
            // The unboxing cast throws unless the provider returned a boxed DateTime.
            return value == DBNull.Value ? null : (DateTime?)value;
        }

        public static Stream? GetStreamNullable(this DbDataReader reader, string name)
        {
            // Matches the column name exactly (case-sensitive) and throws if no column has that
            // name; a missing ordinal becomes -1, which IsDBNull rejects.
            var ordinal = reader.GetColumnSchema().Where(column => column.ColumnName == name).First().ColumnOrdinal ?? -1;

            if (reader.IsDBNull(ordinal))
            {
                return null;
            }

            return reader.GetStream(ordinal);
        }
    }
}
