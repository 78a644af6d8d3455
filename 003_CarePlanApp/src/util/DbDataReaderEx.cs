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
            // Matches the column name exactly (case-sensitive) through the reader's own column
            // names, as not every provider's reader gives a column schema; throws if no column has
            // that name.
            var ordinal = Enumerable.Range(0, reader.FieldCount).First(i => reader.GetName(i) == name);

            if (reader.IsDBNull(ordinal))
            {
                return null;
            }

            return reader.GetStream(ordinal);
        }
    }
}
