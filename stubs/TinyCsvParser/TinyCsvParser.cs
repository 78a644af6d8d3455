// Stand-in for the TinyCsvParser package, which NuGet does not serve here: only the members that
// MessageSource and AP_FC007 call. Lines are split on the reader's new-line strings, fields on the
// delimiter (double-quoted fields with "" escapes), and each mapped column is converted to the
// type of its property.
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using TinyCsvParser.Mapping;

namespace TinyCsvParser
{
    public class CsvParserOptions
    {
        public bool SkipHeader { get; }
        public char FieldsSeparator { get; }

        public CsvParserOptions(bool skipHeader, char fieldsSeparator)
        {
            SkipHeader = skipHeader;
            FieldsSeparator = fieldsSeparator;
        }
    }

    public class CsvReaderOptions
    {
        public string[] NewLine { get; }

        public CsvReaderOptions(string[] newLine)
        {
            NewLine = newLine;
        }
    }

    public class CsvParser<TEntity> where TEntity : class, new()
    {
        private readonly CsvParserOptions options;
        private readonly CsvMapping<TEntity> mapping;

        public CsvParser(CsvParserOptions options, CsvMapping<TEntity> mapping)
        {
            this.options = options;
            this.mapping = mapping;
        }

        /// <summary>
        /// One result per non-empty line; with no new-line strings the whole text is one line.
        /// </summary>
        public IEnumerable<CsvMappingResult<TEntity>> ReadFromString(CsvReaderOptions readerOptions, string text)
        {
            var lines = readerOptions.NewLine.Length == 0 ? new[] { text } : text.Split(readerOptions.NewLine, StringSplitOptions.None);
            // Results are produced lazily, in order, on one thread. The library's parser returns a
            // PLINQ ParallelQuery instead.
            return lines.Skip(options.SkipHeader ? 1 : 0)
                .Where(line => line.Length > 0)
                .Select(line => mapping.Map(SplitFields(line)));
        }

        private string[] SplitFields(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c != '"')
                    {
                        field.Append(c);
                    }
                    else if (i + 1 < line.Length && line[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == options.FieldsSeparator)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }
    }
}

namespace TinyCsvParser.Mapping
{
    public class CsvMappingResult<TEntity>
    {
        /// <summary>The mapped row; null when a column is missing or does not convert.</summary>
        public TEntity? Result { get; set; }
        public string? Error { get; set; }
    }

    public abstract class CsvMapping<TEntity> where TEntity : class, new()
    {
        private readonly List<(int Column, PropertyInfo Property)> properties = new();

        public void MapProperty<TProperty>(int columnIndex, Expression<Func<TEntity, TProperty>> property)
        {
            var member = (MemberExpression)(property.Body is UnaryExpression unary ? unary.Operand : property.Body);
            properties.Add((columnIndex, (PropertyInfo)member.Member));
        }

        public CsvMappingResult<TEntity> Map(string[] fields)
        {
            var entity = new TEntity();
            foreach (var (column, property) in properties)
            {
                if (column >= fields.Length)
                {
                    // Error is plain text in this stub. In the library it is a CsvMappingError
                    // that carries the column index and the value.
                    return new CsvMappingResult<TEntity> { Error = $"column {column} is missing" };
                }
                try
                {
                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(entity, type == typeof(string) ? fields[column] : Convert.ChangeType(fields[column], type, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (FormatException e)
                {
                    return new CsvMappingResult<TEntity> { Error = $"column {column}: {e.Message}" };
                }
            }
            return new CsvMappingResult<TEntity> { Result = entity };
        }
    }
}
