/*
 * Plain data holder for one customer address keyed by CustomerSourceUniqueId.
 * CustomerDataManagement.UpdateDB sends AddressType and FullAddress to a stored procedure.
 */
using Dapper;
using System;
using System.Data.SqlClient;

namespace ReadingExcelODS.Models
{
    /// <summary>
    /// Customer_Address
    /// </summary>
    public class CACDM
    {
        public int Id { get; set; }
        public string CustomerSourceUniqueId { get; set; }
        public string AddressType { get; set; }
        public string FullAddress { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime UpdateDate { get; set; }
        public string CreateBy { get; set; }
        public string UpdateBy { get; set; }
    }
}
