/*
 * Plain data holder for one customer identification. CustomerDataManagement.All fills it from
 * CustomerIdentifications rows, and UpdateDB sends the type, number and validity dates as
 * yyyy-MM-dd text.
 */
using Dapper;
using System;
using System.Data.SqlClient;

namespace ReadingExcelODS.Models
{
    /// <summary>
    /// Customer_Identification
    /// </summary>
    public class CICDM
    {
        public int Id { get; set; }
        public string CustomerSourceUniqueId { get; set; }
        public string IdentificationType { get; set; }
        public string IdentificationNumber { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime UpdateDate { get; set; }
        public string CreateBy { get; set; }
        public string UpdateBy { get; set; }
    }
}
