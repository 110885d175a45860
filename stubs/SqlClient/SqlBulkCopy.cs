// Stand-in for System.Data.SqlClient.SqlBulkCopy: row-by-row inserts into a SQLite table.
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using System.Linq;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Without column mappings, as SQL Server does, the table's columns take the rows' values by
    /// position.
    /// </summary>
    public class SqlBulkCopy : IDisposable
    {
        readonly SqlConnection connection;

        public SqlBulkCopy(SqlConnection connection) => this.connection = connection;

        /// <summary>
        /// BatchSize is ignored in this stub, which inserts every row in one transaction, whereas
        /// SqlBulkCopy itself sends the rows to the server in batches of this size.
        /// </summary>
        public int BatchSize { get; set; }

        public string DestinationTableName { get; set; }

        /// <summary>
        /// Inserts every row in one transaction.
        /// </summary>
        public void WriteToServer(DataTable table)
        {
            using var transaction = connection.BeginTransaction();
            using var insert = new SqliteCommand($"SELECT name FROM pragma_table_info('{DestinationTableName}')", connection, transaction);
            var columns = new List<string>();
            using (var reader = insert.ExecuteReader())
            {
                while (reader.Read())
                {
                    columns.Add(reader.GetString(0));
                }
            }
            var used = Enumerable.Range(0, table.Columns.Count);
            insert.CommandText = $"INSERT INTO [{DestinationTableName}] ({string.Join(", ", used.Select(i => $"[{columns[i]}]"))}) " +
                $"VALUES ({string.Join(", ", used.Select(i => $"@p{i}"))})";
            foreach (DataRow row in table.Rows)
            {
                insert.Parameters.Clear();
                foreach (int i in used)
                {
                    insert.Parameters.AddWithValue($"@p{i}", row[i]);
                }
                insert.ExecuteNonQuery();
            }
            transaction.Commit();
        }

        public void Dispose()
        {
        }
    }
}
