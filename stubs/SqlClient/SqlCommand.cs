// Stand-in for System.Data.SqlClient.SqlCommand: rewrites the project's T-SQL for SQLite.
using Microsoft.Data.Sqlite;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    /// <summary>
    /// A SQLite command whose text is rewritten from the T-SQL forms that the project's SQL uses.
    /// </summary>
    public class SqlCommand : SqliteCommand
    {
        static readonly Regex Top = new Regex(@"\bTOP\s+(\d+)\s+", RegexOptions.IgnoreCase);

        public SqlCommand()
        {
        }

        public SqlCommand(string commandText, SqlConnection connection) : base(commandText, connection)
        {
        }

        public override string CommandText
        {
            get => base.CommandText;
            set => base.CommandText = Rewrite(value);
        }

        public new SqlDataReader ExecuteReader(CommandBehavior behavior) => new SqlDataReader(base.ExecuteReader(behavior));

        /// <summary>
        /// Catalog and dbo prefixes are dropped, TOP n becomes LIMIT n at the end of its own
        /// SELECT, CONVERT loses its VARCHAR type, + between strings becomes ||, and EXEC name
        /// becomes the procedure's body, which takes the same @names.
        /// </summary>
        static string Rewrite(string sql)
        {
            if (sql == null)
            {
                return null;
            }
            sql = Regex.Replace(sql, @"(?:\[?\w+\]?\.)?\[?\bdbo\]?\.", "");
            var exec = Regex.Match(sql, @"^\s*EXEC\s+\[?(\w+)\]?", RegexOptions.IgnoreCase);
            if (exec.Success)
            {
                return SqlConnection.Script(exec.Groups[1].Value);
            }
            sql = Regex.Replace(sql, @"CONVERT\(\s*VARCHAR\s*(?:\(\s*(?:\d+|MAX)\s*\))?\s*,", "CONVERT(", RegexOptions.IgnoreCase);
            sql = sql.Replace(" + ", " || ");
            for (var top = Top.Match(sql); top.Success; top = Top.Match(sql))
            {
                sql = sql.Remove(top.Index, top.Length);
                sql = sql.Insert(EndOfSelect(sql, top.Index), $" LIMIT {top.Groups[1].Value} ");
            }
            return sql;
        }

        /// <summary>
        /// The closing parenthesis of the subquery that holds start, or the end of the text.
        /// </summary>
        static int EndOfSelect(string sql, int start)
        {
            int depth = 0;
            for (int i = start; i < sql.Length; i++)
            {
                switch (sql[i])
                {
                    case '\'':
                        i = sql.IndexOf('\'', i + 1);
                        if (i < 0)
                        {
                            return sql.Length;
                        }
                        break;
                    case '(':
                        depth++;
                        break;
                    case ')' when depth-- == 0:
                        return i;
                }
            }
            return sql.Length;
        }
    }
}
