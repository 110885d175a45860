/*
 * Row model for customer data taken from the ODS staging view. The CSUID helper fills in
 * CustomerSourceUniqueId, CleanTitle and CleanName on it. CountData counts active corporate rows,
 * and GetAll builds personal customers grouped by a hash key computed in SQL. MigrationCSUID reads
 * Vw_Customer_DM rows, keeps only the corporate ones and maps each to a CustomerDataManagement. It
 * then writes the customer and its identification through the UpdateDB overloads.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace ReadingExcelODS.Models
{
    internal class CustomerDataModel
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
        /// The where text is appended after AND exactly as given, so it must be a valid SQL
        /// condition. The count comes back as a double.
        /// </summary>
        public static double CountData(string where = "")
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("ods"));
            string sql = $"SELECT COUNT(CUST_BK) " +
                $"FROM [vw_CUSTOMER_DATA_MANAGEMENT] " +
                $"WHERE PartyType_CD='CORPORATE' AND DEL_IND='N' {(!string.IsNullOrEmpty(where) ? " AND " + where : "")} ";
            return conn.ExecuteScalar<double>(sql);
        }

        public static List<CustomerDataModel> GetAll(int top = 1000)
        {
            using var conn = new SqlConnection(Helpers.Utils.GetDSN("ods"));
            // Rows sharing name, KTP number, birth date, gender and address collapse into one
            // group, which keeps the smallest CUST_BK as MDM_ID. The birth date is first turned
            // into mm/dd/yyyy text (style 101), and the hash covers NAMA followed by that text,
            // e.g. "BUDI03/05/1990". Style 112 has no effect on a value that is already text.
            // CONVERT style 2 renders the hash as 32 uppercase hex digits without "0x". In the
            // address, line feeds are removed and carriage returns become ".. ".
            string sql = $"SELECT TOP {top} " +
                $"CUST_BK               AS MDM_ID                   ," +
                $"[CUST UNIQUE KEY V2]  AS CustomerSourceUniqueId   ," +
                $"'NEW'                 AS PartyIDFlag              ," +
                $"'KTP'                 AS IDType_CD                ," +
                $"'PERSONAL'            AS PartyType_CD             ," +
                $"[NOMOR KTP]           AS IDNumber                 ," +
                $"NAMA                  AS FullName                 ," +
                $"NULL                  AS CleanTitle               ," +
                $"NULL                  AS CleanName                ," +
                $"[TANGGAL LAHIR]        AS Birth_DT                 ," +
                $"[JENIS KELAMIN]       AS Gender                   ," +
                $"'IDENTITY'            AS AddressType_CD           ," +
                $"ALAMAT                AS [FullAddress]            " +
                $"FROM ( " +
                $"SELECT TOP {top}  MIN(CUST_BK)          AS CUST_BK" +
                $",uvw.NAMA " +
                $",uvw.[NOMOR KTP] " +
                $",uvw.[TANGGAL LAHIR] " +
                $",uvw.[JENIS KELAMIN] " +
                $",uvw.ALAMAT " +
                $",CONVERT(VARCHAR(32), HashBytes('MD5', (uvw.NAMA + CONVERT(VARCHAR(MAX),uvw.[TANGGAL LAHIR],112))),2)                                         AS [CUST UNIQUE KEY V2]  " +
                $@"FROM (select CUST_BK,NAMA,[NOMOR KTP],CONVERT(VARCHAR, [TANGGAL LAHIR],101) as [TANGGAL LAHIR],[JENIS KELAMIN],CONCAT('ALAMAT : ',REPLACE(REPLACE(ALAMAT,CHAR(10), ''),CHAR(13), '.. '),' RT/RW : ',RT,'/',RW,' KELURAHAN : ',KELURAHAN,' KECAMATAN : ', KECAMATAN,' KOTA : ',KOTA,' PROVINSI : ', PROVINSI, ' KODEPOS : ', KODEPOS
                , ' NEGARA : ', NEGARA, ' TELP : ', [NO TELEPON RUMAH],' HP : ',[NO TELEPON SELULER])  AS [ALAMAT] from vw_CUSTOMER_DATA_MANAGEMENT
                WHERE PartyType_CD='PERORANGAN' AND DEL_IND='N')uvw GROUP BY CONVERT(VARCHAR(32), HashBytes('MD5', (uvw.NAMA + CONVERT(VARCHAR(MAX),uvw.[TANGGAL LAHIR],112))),2)         ,uvw.NAMA " +
                $",uvw.[NOMOR KTP] " +
                $",uvw.[TANGGAL LAHIR] " +
                $",uvw.[JENIS KELAMIN] " +
                $",uvw.ALAMAT " +
                $")T1 ";
            return conn.Query<CustomerDataModel>(sql).ToList();
        }

        /// <summary>
        /// The one-argument call binds to Vw_Customer_DM.GetAll(int), which excludes rows already
        /// in CustomerDataManagement, InternalBlacklist or UnblockCustomer. The corporate filter
        /// runs after TOP, so with top 1000 and 300 corporate rows only 300 customers are written.
        /// </summary>
        public static void MigrationCSUID(int top = 1000, int page = 1, string where = "")
        {
            foreach (var item in Models.Vw_Customer_DM.GetAll(top)
                .Where(x => x.PartyType_CD == "CORPORATE")
                .Select(x => new CustomerDataManagement
                {
                    CustomerSourceUniqueId = x.CustomerSourceUniqueId,
                    CustomerName = x.FullName,
                    DateOfBirth = x.Birth_DT,
                    Gender = x.Gender,
                    CreateBy = "Admin",
                    CustomerType = x.PartyType_CD,
                    UpdateBy = "Admin",
                    Remarks = "Insert Migration",
                    CI = new CICDM
                    {
                        IdentificationType = x.IDType_CD,
                        IdentificationNumber = x.IDNumber,
                        CreateBy = "Admin",
                        ValidFrom = new DateTime(1900, 1, 1),
                        ValidTo = new DateTime(9999, 12, 31),
                    },
                    CA = new CACDM
                    {
                        AddressType = x.AddressType_CD,
                        FullAddress = x.FullAddress,
                        CreateBy = "Admin"
                    }
                })
                .ToList()
                )
            {
                // The customer row is written before its identification, both under the same key.
                // The boolean results of both calls are ignored.
                CustomerDataManagement.UpdateDB(item);
                CustomerDataManagement.UpdateDB(item.CustomerSourceUniqueId, item.CI);
            }
        }

    }
}
