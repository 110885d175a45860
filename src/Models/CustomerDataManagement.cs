/*
 * Reads and writes customer master records in the "dft3" database. Each static method opens its
 * own connection, runs one query or stored-procedure call through Dapper and disposes the
 * connection when it returns. The lookup methods check whether identifications and addresses exist
 * or fetch an existing key by ID or by fuzzy name match. The three UpdateDB overloads write a
 * customer, an identification and an address through insert-update procedures. Callers such as
 * MigrationCSUID write the customer first and then its identification under the same
 * CustomerSourceUniqueId.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ReadingExcelODS.Models
{
    public class CustomerDataManagement
    {
        public int Id { get; set; }
        public string CustomerSourceUniqueId { get; set; }
        public string CustomerType { get; set; }
        public string CustomerName { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string Gender { get; set; }
        public string Remarks { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime UpdateDate { get; set; }
        public string CreateBy { get; set; }
        public string UpdateBy { get; set; }
        public CICDM CI { get; set; }
        public CACDM CA { get; set; }
        public List<CICDM> CIs { get; set; }
        public List<CACDM> CAs { get; set; }


        /// <summary>
        /// The where text is added to the SQL as-is, so it must be a valid SQL condition. Each row
        /// carries its identification in CI; CIs, CAs and CA are not loaded.
        /// </summary>
        public static List<CustomerDataManagement> All(string where = "")
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            // Dapper splits each result row at the second Id column, where the CICDM fields begin.
            // A customer with two identifications therefore appears twice, each copy holding one
            // CI.
            return conn.Query<CustomerDataManagement, CICDM, CustomerDataManagement>("SELECT c.*, i.* FROM CustomerDataManagement c " +
                $"LEFT JOIN CustomerIdentifications i ON i.CustomerSourceUniqueId=c.CustomerSourceUniqueId {(!string.IsNullOrEmpty(where) ? " WHERE " + where : "")}",
                (c, i) => { c.CI = i; return c; }).AsList();
        }

        public static bool IdExists(string _idType, string _idNumber)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            // COUNT always returns one row, and the method is true only when the count is exactly
            // 1. A count of 0 gives false, and so do duplicates: a count of 2 also returns false.
            return conn.ExecuteScalar<int>("SELECT TOP 1 COUNT(Id) FROM CustomerIdentifications WHERE IdentificationType=@IdType AND IdentificationNumber=@IdNumber",
                new { IdType = _idType, IdNumber = _idNumber }) == 1;
        }
        public static bool IdExists(string CSUID)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            // Same count rule: true only when exactly one identification row has this key.
            return conn.ExecuteScalar<int>("SELECT TOP 1 COUNT(Id) FROM CustomerIdentifications WHERE CustomerSourceUniqueId=@CSUID",
                new { CSUID }) == 1;
        }


        public static bool AddressExists(string _CSUID, string _addressType)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            // Same count rule: true only for exactly one address of that type under the key.
            return conn.ExecuteScalar<int>("SELECT TOP 1 COUNT(Id) FROM CustomerAddresses WHERE AddressType=@AddressType AND CustomerSourceUniqueId=@CSUID",
                new { AddressType = _addressType, CSUID = _CSUID }) == 1;
        }

        public static string GetCSUID(string _idType, string _idNumber)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            // Returns null when no identification matches. With several matches there is no ORDER
            // BY, so which key comes back is not fixed.
            return conn.ExecuteScalar<string>("SELECT TOP 1 CustomerSourceUniqueId FROM CustomerIdentifications WHERE IdentificationType=@IdType AND IdentificationNumber=@IdNumber",
                new { IdType = _idType, IdNumber = _idNumber });
        }

        public static string AutomatchFuzzyPersonal(CustomerDataManagement CDM)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            // Needs both a similar name, as judged by dbo.udf_IsSimilar1 returning 1, and an exact
            // birth date passed as yyyy-MM-dd text. It returns null when nothing matches.
            return conn.ExecuteScalar<string>("SELECT TOP 1 CustomerSourceUniqueId FROM CustomerIdentifications WHERE dbo.udf_IsSimilar1(@CustomerName,CustomerName)=1 AND DateOfBirth=@DateOfBirth",
                new { CDM.CustomerName, DateOfBirth = CDM.DateOfBirth.ToString("yyyy-MM-dd") });
        }
        public static string AutomatchFuzzyCorporate(CustomerDataManagement CDM)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            // Corporate matching compares names only; no date is involved.
            return conn.ExecuteScalar<string>("SELECT TOP 1 CustomerSourceUniqueId FROM CustomerIdentifications WHERE dbo.udf_IsSimilar1(@CustomerName,CustomerName)=1",
                new { CDM.CustomerName });
        }
        public static bool UpdateDB(CustomerDataManagement CDM)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            // ExecuteScalar<bool> converts the first column of the procedure's first result. The
            // date is sent as yyyy-MM-dd text.
            return conn.ExecuteScalar<bool>("EXEC dbo.sp_CustomerDataManagement_InsertUpdate @CSUID=@CSUID," +
                "@CustomerType=@CustomerType," +
                "@CustomerName=@CustomerName," +
                "@DateOfBirth=@DateOfBirth," +
                "@Gender=@Gender," +
                "@Remarks=@Remarks",
                new
                {
                    CSUID = CDM.CustomerSourceUniqueId,
                    CDM.CustomerType,
                    CDM.CustomerName,
                    DateOfBirth = CDM.DateOfBirth.ToString("yyyy-MM-dd"),
                    CDM.Gender,
                    CDM.Remarks
                });
        }


        /// <summary>
        /// Passing a null CI throws NullReferenceException while the parameters are being built.
        /// </summary>
        public static bool UpdateDB(string CSUID, CICDM CI)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            return conn.ExecuteScalar<bool>("EXEC dbo.sp_CustomerIdentification_InsertUpdate @CSUID=@CSUID," +
                "@IdType=@IdType," +
                "@IdNumber=@IdNumber," +
                "@ValidFrom=@ValidFrom," +
                "@ValidTo=@ValidTo",
                new
                {
                    CSUID,
                    IdType = CI.IdentificationType,
                    IdNumber = CI.IdentificationNumber,
                    ValidFrom = CI.ValidFrom.ToString("yyyy-MM-dd"),
                    ValidTo = CI.ValidTo.ToString("yyyy-MM-dd")
                });

        }
        public static bool UpdateDB(string CSUID, CACDM CA)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            return conn.ExecuteScalar<bool>("EXEC dbo.sp_CustomerAddress_InsertUpdate @CSUID=@CSUID," +
                "@AddressType=@AddressType," +
                "@FullAddress=@FullAddress",
                new { CSUID, CA.AddressType, CA.FullAddress });
        }
    }

}
