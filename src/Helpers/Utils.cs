/*
 * Moves spreadsheet data into SQL Server and provides shared database helpers. ReadExcelBulkCopy
 * reads the first worksheet into a fixed-column DataTable and passes it to bulkCopy, which loads
 * temp_migration_ori in "ods". ReadExcel instead takes its column names from the sheet's first row
 * and hands the table to SaveExcel. GetDSN supplies the connection string that callers across the
 * models pass to SqlConnection. CreateMD5 produces the lowercase hex hashes used as customer keys.
 */
using ClosedXML.Excel;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace ReadingExcelODS.Helpers
{
    internal class Utils
    {
        /// <summary>
        /// All connections share one server and login, and only the catalog changes. The server is
        /// taken from the ODS_SERVER environment variable where it is set.
        /// </summary>
        public static string GetDSN(string db)
        {
            return $"Data Source={Environment.GetEnvironmentVariable("ODS_SERVER") ?? "203.0.113.34,4134"};Initial Catalog={db};Persist Security Info=True;User ID=sa;Password=<password>";
        }

        public static void ReadExcel(string path, string pass = "")
        {
            // With a missing file the ternary yields null; a using declaration accepts null and
            // simply skips disposal.
            using var wb = System.IO.File.Exists(path) ? new XLWorkbook(path) : null;
            DataTable dt = new DataTable();
            // While true, the cells of the current row become DataTable column names instead of
            // data.
            bool FirstRow = true;
            ProgressBar progressBar = new ProgressBar();
            if (wb != null)
            {
                int usedRows = wb.Worksheet(1).RowsUsed().Count();
                foreach (var item in wb.Worksheet(1).Rows())
                {
                    DataRow row = dt.NewRow();
                    // A row with no used cell gives 0, so no cells are read; after the header an
                    // empty DataRow is still added.
                    int lastColumn = item.LastCellUsed()?.Address.ColumnNumber ?? 0;
                    for (int i = 0; i < lastColumn; i++)
                    {
                        Console.WriteLine("Proccess > Get " + item.Cell(i + 1).Value.ToString());
                        // Header columns are limited to the number of cells in row 1.
                        if (FirstRow && i + 1 <= wb.Worksheet(1).Row(1).CellCount())
                        {
                            dt.Columns.Add(item.Cell(i + 1).Value.ToString());
                            continue;
                        }
                        // Cells are placed by position, so cell i+1 lands under the i-th header
                        // column.
                        row[dt.Columns[i]] = item.Cell(i + 1).Value.ToString();
                    }
                    if (!FirstRow)
                    {
                        dt.Rows.Add(row);
                    }
                    FirstRow = false;
                    // Fraction is (data rows added − 1) / (used rows − 1). With 101 used rows,
                    // after 50 data rows it reports 49/100 = 0.49.
                    progressBar.Report((double)(dt.Rows.Count - 1) / (usedRows - 1));
                    // The pause adds about 20 ms per row, so 1,000 rows take at least 20 seconds.
                    Thread.Sleep(20);
                }
                progressBar.Dispose();
                Console.WriteLine("Save to ODS");
                SaveExcel(dt);
            }
            else
            {
                Console.WriteLine("Data Not Found");
            }
        }

        /// <summary>
        /// Prints the top-left 10×10 block of the first sheet and writes each value back as text
        /// into the same cell. Because there is no Save call, the file on disk is left as it was.
        /// </summary>
        public static void ReadExcelV2(string filePath)
        {
            using (var src = new XLWorkbook(filePath))
            {
                var trg = src.Worksheet(1);
                for (var row = 1; row <= 10; row++)
                {
                    for (var column = 1; column <= 10; column++)
                    {
                        var value = src.Worksheets.First().Cell(row, column).Value.ToString();
                        trg.Cell(row, column).Value = value;
                        Console.WriteLine(value);
                    }
                }
            }
        }
        /// <summary>
        /// Each row must have a column named after every public property of Vw_Customer_DM.
        /// Otherwise, the indexer row[r.Name] throws ArgumentException.
        /// </summary>
        public static void SaveExcel(DataTable Excel)
        {
            foreach (DataRow row in Excel.Rows)
            {
                Console.WriteLine("Processing > Save And Update");
                var p = new DynamicParameters();

                {
                    PropertyInfo[] properties = typeof(Models.Vw_Customer_DM).GetProperties();
                    foreach (var r in properties)
                    {
                        p.Add(r.Name, row[r.Name]);
                    }
                }

                Console.WriteLine("Save Bulk Customer Done");
            }

            Console.WriteLine("Reset Pointer Customer");
        }


        /// <summary>
        /// Because of CommandBehavior.CloseConnection, closing the returned reader also closes the
        /// connection. If ExecuteReader fails, the command and connection are disposed and the
        /// exception is rethrown.
        /// </summary>
        public static SqlDataReader ExecuteSqlCommand(string sqlCommand, string connString)
        {

            SqlConnection objConn = new SqlConnection(connString);

            SqlCommand objCmd = new SqlCommand(sqlCommand, objConn);

            objConn.Open();

            SqlDataReader myReader;
            try
            {
                myReader = objCmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                objCmd.Dispose();
                objConn.Dispose();
                throw;
            }

            return myReader; // Here you need to close the reader object outside this function:-  objReader.Close()

        }
        /// <summary>
        /// Returns true on success and throws on any failure, so callers never see false.
        /// </summary>
        public static bool InsertDataODS(string QuerySQL, string ConnectionSQL)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionSQL))
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = conn;
                    // The timeout is 300 seconds instead of the default 30, allowing long-running
                    // statements.
                    cmd.CommandTimeout = 300;
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = QuerySQL;
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                    conn.Dispose();
                }

            }
            return true;
        }

        /// <summary>
        /// A missing file prints "Data Not Found" and nothing is loaded. Row 1 is skipped as the
        /// header; columns 8 and 9 are not read.
        /// </summary>
        public static void ReadExcelBulkCopy(string filePath)
        {
            using var wb = System.IO.File.Exists(filePath) ? new XLWorkbook(filePath) : null;
            if (wb == null)
            {
                Console.WriteLine("Data Not Found");
                return;
            }
            DataTable dt = new DataTable();

            // Columns are created without a type, so they default to string; CUST_BK and Birth_DT
            // are stored as text. The order must match the destination table, because bulkCopy
            // sets no column mappings and SqlBulkCopy then maps by position.
            dt.Columns.AddRange(
                new DataColumn[]
                {
                    new DataColumn("CUST_BK"                   ),
                    new DataColumn("MDM_ID"                    ),
                    new DataColumn("PartyIDFlag"               ),
                    new DataColumn("IDType_CD"                 ),
                    new DataColumn("PartyType_CD"              ),
                    new DataColumn("IDNumber"                  ),
                    new DataColumn("FullName"                  ),
                    new DataColumn("CleanTitle"                ),
                    new DataColumn("CleanName"                 ),
                    new DataColumn("Birth_DT"                  ),
                    new DataColumn("Gender"                    ),
                    new DataColumn("AddressType_CD"            ),
                    new DataColumn("FullAddress"               )
                }
                );

            int CUST_BK;
            string MDM_ID;
            string PartyIDFlag;
            string IDType_CD;
            string PartyType_CD;
            string IDNumber;
            string FullName;
            string CleanTitle;
            string CleanName;
            DateTime Birth_DT;
            string Gender;
            string AddressType_CD;
            string FullAddress;

            foreach (var item in wb.Worksheet(1).Rows().Skip(1))
            {
                CUST_BK = Convert.ToInt32(item.Cell(1).Value);
                MDM_ID = item.Cell(2).Value.ToString();
                PartyIDFlag = item.Cell(3).Value.ToString();
                IDType_CD = item.Cell(4).Value.ToString();
                PartyType_CD = item.Cell(5).Value.ToString();
                IDNumber = item.Cell(6).Value.ToString();
                FullName = item.Cell(7).Value.ToString();
                CleanTitle = item.Cell(10).Value.ToString();
                CleanName = item.Cell(11).Value.ToString();
                // The date is turned into yyyy-MM-dd text when the row is added, e.g. 5 March 1990
                // becomes "1990-03-05".
                Birth_DT = Convert.ToDateTime(item.Cell(12).Value);
                Gender = item.Cell(13).Value.ToString();
                AddressType_CD = item.Cell(14).Value.ToString();
                FullAddress = item.Cell(15).Value.ToString();
                dt.Rows.Add(
                    CUST_BK,
                    MDM_ID,
                    PartyIDFlag,
                    IDType_CD,
                    PartyType_CD,
                    IDNumber,
                    FullName,
                    CleanTitle,
                    CleanName,
                    Birth_DT.ToString("yyyy-MM-dd"),
                    Gender,
                    AddressType_CD,
                    FullAddress
                    );
            }
            bulkCopy(GetDSN("ods"), "temp_migration_ori", dt);
        }

        /// <summary>
        /// Opens its own connection and streams the table in batches of 10,000 rows. Column mapping
        /// is by ordinal position.
        /// </summary>
        public static void bulkCopy(string conSQL, string tableName, DataTable dataTable)
        {
            using (SqlConnection SQLConn = new SqlConnection(conSQL))
            {
                SQLConn.Open();
                using (SqlBulkCopy SQLBulk = new SqlBulkCopy(SQLConn))
                {
                    SQLBulk.BatchSize = 10000;
                    SQLBulk.DestinationTableName = tableName;
                    SQLBulk.WriteToServer(dataTable);
                }
            }
        }

        /// <summary>
        /// The input is hashed as UTF-8. The loop pads to 32 characters, though MD5 hex is always
        /// 32 already.
        /// </summary>
        public static string CreateMD5(string input)
        {
            // Use input string to calculate MD5 hash
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                // BitConverter gives uppercase pairs joined by "-", e.g. bytes 0x0A,0xFF give
                // "0A-FF". Lowercasing and removing the dashes give "0aff".
                string OriginalHash = BitConverter.ToString(hashBytes).ToLower().Replace("-", "");
                for (var i = OriginalHash.Length; 32 > i; i += 1)
                {
                    OriginalHash = "0" + OriginalHash;
                }

                return OriginalHash;
            }

        }

        /// <summary>
        /// The file name is relative, so the CSV is written to the current working directory.
        /// </summary>
        public static void GenerateCSV()
        {
            Models.InternalBlacklist.SaveCSV("300001-K0100400000-Blacklist-100111111001.csv");
        }
    }
}
