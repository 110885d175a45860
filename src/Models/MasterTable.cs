/*
 * Looks up codes in the master_data_header table. GetAll reads every row for a table name from
 * "ods". GetExists and GetExistsArrays connect to "dft3" and reach the same table through the
 * ods.dbo prefix. Both first check that the table name has any rows; if not, they print a message
 * and return null or an empty list. The actual and cd_name arguments are pasted into the SQL as
 * column names, while the values are passed as parameters.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace ReadingExcelODS.Models
{
    public class MasterTable
    {
        public string Table_Name { get; set; }
        public string CD { get; set; }
        public string Actual_CD { get; set; }


        public static List<MasterTable> GetAll(string _tableName)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("ods"));
            return conn.Query<MasterTable>("SELECT * FROM master_data_header WHERE Table_Name=@TableName", new { TableName = _tableName }).ToList();
        }
        /// <summary>
        /// Example: GetExists("ACTUAL_CUSTOMER_TYPE_LABEL", "CD", "Actual_CD", "PERSONAL") runs
        /// SELECT TOP 1 Actual_CD … WHERE CD='PERSONAL'. It returns null when no row matches.
        /// </summary>
        public static string GetExists(string table_name, string cd_name, string actual = "CD", string response = null)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            if (conn.ExecuteScalar<int>(@"SELECT TOP 1 COUNT(*) FROM ods.dbo.master_data_header WHERE Table_Name=@TableName", new { TableName = table_name }) == 0)
            {
                Console.WriteLine("CD Not found : " + table_name + " Not found");
                return null;
            }
            return conn.ExecuteScalar<string>($@"SELECT TOP 1 {actual} FROM ods.dbo.master_data_header WHERE Table_Name=@TableName AND {cd_name}=@Response",
                new { TableName = table_name, Response = response });
        }
        public static List<string> GetExistsArrays(string table_name, string cd_name, string actual = "CD")
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            if (conn.ExecuteScalar<int>(@"SELECT TOP 1 COUNT(*) FROM ods.dbo.master_data_header WHERE Table_Name=@TableName", new { TableName = table_name }) == 0)
            {
                Console.WriteLine("CD Not found : " + table_name + " Not found");
                return new List<string>();
            }
            return conn.Query<string>($@"SELECT {actual} FROM ods.dbo.master_data_header WHERE Table_Name=@TableName AND {cd_name}=@CdName",
                new { TableName = table_name, CdName = cd_name }).ToList();
        }

    }
}
