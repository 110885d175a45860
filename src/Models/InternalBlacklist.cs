using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;



namespace ReadingExcelODS.Models
{
    /// <summary>
    /// One row of the blacklist CSV. The trailing Not null / Null allowed notes give what the
    /// screening file requires for each column.
    /// </summary>
    internal class InternalBlacklist
    {
        /// <summary>
        /// Hasil hashing/md5(Nama Customer Perusahaan + [Tanggal Registrasi Perusahaan] / Nama Customer Individu + Tanggal Lahir) 
        /// </summary>
        public string CustomerSourceUniqueID { get; set; }              //(Not null)
        public string EntityListID { get; set; }                        //(Null allowed)
        /// <summary>
        /// Hasil hashing(akan berubah kalo agar kalo salah generate)
        /// </summary>
        public string BlackListID { get; set; }                         //(Null allowed)
        public string OrgUnitCode { get; set; }                         //(Null allowed)
        public string WholeName { get; set; }                           //(Not null)
        public string DateOfBirth { get; set; }                         //(Null allowed)
        public string WholeName2 { get; set; }                          //(Null allowed)
        public string CountryBlackListID { get; set; }                  //(Null allowed)
        public string OriginalDateOfBirth { get; set; }                 //(Null allowed)
        public string FirstName { get; set; }                           //(Null allowed)
        public string LastName { get; set; }                            //(Null allowed)
        public string FirstName1 { get; set; }                          //(Null allowed)
        public string LastName1 { get; set; }                           //(Null allowed)
        public string FirstName2 { get; set; }                          //(Null allowed)
        public string LastName2 { get; set; }                           //(Null allowed)

        public string IdentificationNumber { get; set; }                //(Null allowed)

        public string Zone { get; set; }                                //(Null allowed)
        public string PostalCode { get; set; }                          //(Null allowed)
        /// <summary>
        /// Alamat Lengkap 
        /// </summary>
        public string Address { get; set; }                             //(Null allowed)
        /// <summary>
        /// Negara 
        /// </summary>
        public string CountryOfResidence { get; set; }                  //(Not null)
        public string CountryOfOrigin { get; set; }                     //(Null allowed)
        public string CountryBL { get; set; }                           //(Null allowed)
        /// <summary>
        /// No. Polis 
        /// </summary>
        public string CustomerUniqueID { get; set; }                    //(Null allowed)
        /// <summary>
        /// No. Rekening 
        /// </summary>
        public string AccountNumber { get; set; }                       //(Null allowed)
        /// <summary>
        /// Jenis Product 
        /// </summary>
        public string Comments { get; set; }                            //(Null allowed)
        public string BlackListType { get; set; }                       //(Not null)
        public string BlackListVersion { get; set; }                    //(Null allowed)
        public string MainOrgUnitCode { get; set; }                     //(Null allowed)
        public string PersonCategory { get; set; }                      //(Not null)
        public string CountryBLCategory { get; set; }                   //(Null allowed)
        public string AccountCategory { get; set; }                     //(Null allowed)
        public string DeletedBlackListID { get; set; }                  //(Null allowed)
        public string DeleteDate { get; set; }                          //(Null allowed)
        /// <summary>
        /// Flag (OLD/NEW) 
        /// </summary>
        public string FlagCSV { get; set; }                             //(Null allowed)
        public string CreateDate { get; set; }                          //(Not null)
        public string UpdateDate { get; set; }                          //(Not null)
        public string CreateBy { get; set; }                            //(Not null)
        public string Updateby { get; set; }                            //(Not null)

        /// <summary>
        /// The file at filePath is created or overwritten. Every PERSONAL customer is written as a
        /// NEW blocked entry.
        /// </summary>
        public static void SaveCSV(string filePath)
        {

            var DMs = CustomerDataManagement.All(where: "CustomerType='PERSONAL'");
            using TextWriter writer = new StreamWriter(filePath);
            using var csv = new CsvWriter(writer, CultureInfo.InvariantCulture);
            // x.CI is dereferenced, so every loaded customer must carry its identification or this
            // throws.
            csv.WriteRecords(DMs.Select(x => new InternalBlacklist
            {
                CustomerSourceUniqueID = x.CustomerSourceUniqueId, //(Not null)
                EntityListID = "", //(Null allowed)
                BlackListID = "", //(Null allowed)
                OrgUnitCode = "100111100101", //(Null allowed)
                WholeName = x.CustomerName.ToUpper(), //(Not null)
                DateOfBirth = x.DateOfBirth == new DateTime(1900, 1, 1) ? "" : x.DateOfBirth.ToString("dd-MM-yyyy"),         //(Null allowed)
                WholeName2 = "",         //(Null allowed)
                CountryBlackListID = x.CustomerType == "PERSONAL" ? "IND" : "CS_000",   //(Null allowed)
                OriginalDateOfBirth = x.DateOfBirth == new DateTime(1900, 1, 1) ? "" : x.DateOfBirth.ToString("dd-MM-yyyy"), //(Null allowed)
                FirstName = "",          //(Null allowed)
                LastName = "",           //(Null allowed)
                FirstName1 = "",         //(Null allowed)
                LastName1 = "",          //(Null allowed)
                FirstName2 = "",         //(Null allowed)
                LastName2 = "",          //(Null allowed)

                IdentificationNumber = x.CI.IdentificationNumber,
                Zone = "",
                PostalCode = "",
                Address = "",
                CountryOfResidence = "INDONESIA", //(Not null)
                CountryOfOrigin = "INDONESIA",//(Null allowed)
                CountryBL = "INDONESIA", //(Null allowed)
                CustomerUniqueID = "", //(Null allowed)
                AccountNumber = "", //(Null allowed)
                Comments = "", //(Null allowed)
                BlackListType = "BLOCKED_INTERNAL_USER", //(Not null)
                BlackListVersion = "", //(Null allowed) 
                MainOrgUnitCode = x.CustomerType == "PERSONAL" ? "9339" : "9394", //(Null allowed)
                PersonCategory = Models.MasterTable.GetExists("ACTUAL_CUSTOMER_TYPE_LABEL", "CD", "Actual_CD", x.CustomerType), //(Not null)
                CountryBLCategory = "", //(Null allowed)
                AccountCategory = "", //(Null allowed)
                DeletedBlackListID = "", //(Null allowed)
                DeleteDate = "", //(Null allowed)
                FlagCSV = "NEW", //(Null allowed)
                CreateDate = "13849788700", //(Not null)
                UpdateDate = "13849788700", //(Not null)
                CreateBy = "SYSTEM", //(Not null)
                Updateby = "SYSTEM" //(Not null)
            }));
        }
    }
}
