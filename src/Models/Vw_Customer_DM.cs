using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace ReadingExcelODS.Models
{
    public class Vw_Customer_DM
    {
        /// <summary>
        /// Hasil hashing(akan berubah kalo agar kalo salah generate)
        /// </summary>
        public string MDM_ID { get; set; }
        /// <summary>
        /// Hasil hashing/md5(Nama Customer Perusahaan + [Tanggal Registrasi Perusahaan] / Nama Customer Individu + Tanggal Lahir) 
        /// </summary>
        public string CustomerSourceUniqueId { get; set; }
        /// <summary>
        /// Flag (OLD/NEW) 
        /// </summary>
        public string PartyIDFlag { get; set; }
        /// <summary>
        /// ID_TYPE
        /// </summary>
        public string IDType_CD { get; set; }
        /// <summary>
        /// Flag (JENIS NASABAH INDIVIDU/CORPORATE) 
        /// </summary>
        public string PartyType_CD { get; set; }
        /// <summary>
        /// No. Identitas 
        /// </summary>
        public string IDNumber { get; set; }
        /// <summary>
        /// Nama Customer 
        /// </summary>
        public string FullName { get; set; }
        /// <summary>
        /// Gelar yang telah distandarisir 
        /// </summary>
        public string CleanTitle { get; set; }
        /// <summary>
        /// Nama yang telah distandarisir 
        /// </summary>
        public string CleanName { get; set; }
        /// <summary>
        /// Tanggal Lahir / Registrasi
        /// </summary>
        public DateTime Birth_DT { get; set; }
        /// <summary>
        /// Jenis Kelamin 
        /// </summary>
        public string Gender { get; set; }

        /// <summary>
        /// dari master table ADDRESS_LABEL di Ubah ke UDF YG di panggil
        /// </summary>
        public string AddressType_CD { get; set; }
        /// <summary>
        /// Alamat KTP/Registrasi 
        /// </summary>
        public string FullAddress { get; set; }

        /// <summary>
        /// top goes into the SQL text. Rows are skipped when the customer is unblocked, already
        /// migrated, or already blacklisted; for example, a key already present in
        /// InternalBlacklist is never returned again.
        /// </summary>
        public static List<Vw_Customer_DM> GetAll(int top = 1000)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            return conn.Query<Vw_Customer_DM>($"SELECT TOP {top} * FROM ods.dbo.vw_Customer_DM WHERE CUST_BK NOT IN(SELECT CSUID from ods.dbo.UnblockCustomer)" +
                $" AND CustomerSourceUniqueId NOT IN (SELECT CustomerSourceUniqueId FROM QUABEREN.dbo.CustomerDataManagement)" +
                $" AND [CUST UNIQUE KEY V2] NOT IN (SELECT CustomerSourceUniqueId FROM [QUABEREN].[dbo].[InternalBlacklist])").ToList();
        }
        /// <summary>
        /// Ignores top and ods and returns the whole view. Naming the second argument is the only
        /// way to reach this overload instead of the one above.
        /// </summary>
        public static List<Vw_Customer_DM> GetAll(int top = 1000, bool ods = true)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("dft3"));
            return conn.Query<Vw_Customer_DM>("SELECT * FROM vw_Customer_DM").ToList();
        }

        /// <summary>
        /// True only for exactly one non-deleted staging row with this id.
        /// </summary>
        public static bool StagingExists(string Id)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("ods"));
            return conn.ExecuteScalar<int>("SELECT COUNT(CUST_BK) FROM vw_CUSTOMER_DATA_MANAGEMENT WHERE CUST_BK=@Id AND DEL_IND='N'", new { Id }) == 1;
        }
        /// <summary>
        /// True only when the procedure's scalar result is 1.
        /// </summary>
        public static bool UpdateStaging(string Id, string CSUID)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("ods"));
            return conn.ExecuteScalar<int>("EXEC dbo.sp_CUSTOMER_DATA_MANAGEMENT_UPD_CSUID @CSUID=@CSUID,@Id=@Id", new { CSUID, Id }) == 1;
        }
    }
}
