// Stand-in for System.Data.SqlClient.SqlConnection: a SQLite file in place of SQL Server.
using Microsoft.Data.Sqlite;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Opens the SQLite file named by the connection string's Data Source; every catalog lives in
    /// that one file. Open creates the schema where missing and registers the T-SQL functions that
    /// the project's SQL uses.
    /// </summary>
    public class SqlConnection : SqliteConnection
    {
        public SqlConnection(string connectionString)
            : base($"Data Source={new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"]};Pooling=False")
        {
        }

        public override void Open()
        {
            base.Open();
            CreateFunction("HashBytes", (string algorithm, string text) => text == null ? null : MD5.HashData(Encoding.UTF8.GetBytes(text)), true);
            CreateFunction("CONVERT", (object value, long style) => Convert(value, style), true);
            CreateFunction("udf_IsSimilar1", (string a, string b) => Similar(a) == Similar(b) ? 1L : 0L, true);
            using var schema = new SqliteCommand(Script("schema"), this);
            schema.ExecuteNonQuery();
        }

        public override SqliteCommand CreateCommand()
        {
            var command = base.CreateCommand();
            return new SqlCommand { Connection = this, Transaction = command.Transaction, CommandTimeout = command.CommandTimeout };
        }

        /// <summary>
        /// Style 2 gives bytes as upper-case hex, style 101 a date as MM/dd/yyyy; any other style
        /// returns the value unchanged.
        /// </summary>
        static object Convert(object value, long style) => value switch
        {
            null or DBNull => null,
            byte[] bytes when style == 2 => System.Convert.ToHexString(bytes),
            string date when style == 101 => DateTime.Parse(date, Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy", Globalization.CultureInfo.InvariantCulture),
            _ => value
        };

        static string Similar(string name) => new string((name ?? "").Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());

        /// <summary>
        /// The text of one of the SQL files shipped with the stand-in.
        /// </summary>
        internal static string Script(string name)
        {
            using var reader = new StreamReader(typeof(SqlConnection).Assembly.GetManifestResourceStream(name + ".sql")
                ?? throw new InvalidOperationException($"Could not find stored procedure '{name}'."));
            return reader.ReadToEnd();
        }
    }
}
