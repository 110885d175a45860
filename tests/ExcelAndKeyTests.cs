/*
 * Tests for the workbook readers and the customer key. Capture swaps Console.Out for a
 * StringWriter, restores it even when the action throws, and returns the printed text. Workbook
 * writes a header row and data rows as cells of a temp .xlsx through ClosedXML. DatabaseTests uses
 * both helpers too. The key tests read the anonymous result of the object overload of
 * GenerateCSUID by reflection, through its untokenized and tokenized properties.
 */
using ClosedXML.Excel;
using ReadingExcelODS.Helpers;
using ReadingExcelODS.Models;
using System;
using System.IO;
using System.Linq;
using Xunit;

// Console output and the database setting are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReadingExcelODS.Tests
{
    public class ExcelAndKeyTests
    {
        internal static string Capture(Action action)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try { action(); } finally { Console.SetOut(old); }
            return sw.ToString();
        }

        internal static string Workbook(string[] header, params string[][] rows)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using var wb = new XLWorkbook();
            var ws = wb.AddWorksheet("Sheet1");
            // Prepend puts the header on row 1, so data row i lands on worksheet row i + 2;
            // columns are 1-based, hence c + 1.
            foreach (var (cells, r) in rows.Prepend(header).Select((x, i) => (x, i + 1)))
                for (int c = 0; c < cells.Length; c++) ws.Cell(r, c + 1).Value = cells[c];
            wb.SaveAs(path);
            return path;
        }

        /// <summary>
        /// There is one header per Vw_Customer_DM property, so every column ReadExcel asks for is
        /// present.
        /// </summary>
        static readonly string[] Columns = typeof(Vw_Customer_DM).GetProperties().Select(p => p.Name).ToArray();

        [Fact]
        public void ReadSavesEveryDataRow()
        {
            // The second data row has an empty FullName yet is still expected to be saved, giving
            // two "Save Bulk Customer Done" lines.
            var path = Workbook(Columns, Columns.Select(c => "A" + c).ToArray(), Columns.Select(c => c == "FullName" ? "" : "B" + c).ToArray());
            string output = Capture(() => Utils.ReadExcel(path));
            Assert.Equal(2, output.Split("Save Bulk Customer Done").Length - 1);
            Assert.Contains("Proccess > Get B" + Columns.Last(), output);
        }

        [Fact]
        public void ReadThrowsOnAMissingColumnAndReportsAMissingFile()
        {
            // Leaving out the first property's column is expected to make ReadExcel throw
            // ArgumentException.
            var header = Columns.Skip(1).ToArray();
            var path = Workbook(header, header);
            Assert.Throws<ArgumentException>(() => Capture(() => Utils.ReadExcel(path)));
            Assert.Contains("Data Not Found", Capture(() => Utils.ReadExcel("no-such-file.xlsx")));
        }

        [Fact]
        public void PeekPrintsTheCells()
        {
            var path = Workbook(new[] { "NAMA", "KOTA" }, new[] { "BUDI", "JAKARTA" });
            var lines = Capture(() => Utils.ReadExcelV2(path)).Split(Environment.NewLine);
            Assert.Equal(new[] { "NAMA", "KOTA", "" }, lines.Take(3));
            Assert.Equal(new[] { "BUDI", "JAKARTA" }, lines.Skip(10).Take(2));
        }

        static CustomerDataModel Customer(string name, string idType = "NPWP") =>
            new CustomerDataModel { FullName = name, IDType_CD = idType, Birth_DT = new DateTime(1985, 3, 7) };

        static string Untokenized(CustomerDataModel customer)
        {
            object result = new CSUID().GenerateCSUID((object)customer);
            return (string)result.GetType().GetProperty("untokenized").GetValue(result);
        }

        [Fact]
        public void TheLegalSuffixIsTheFirstListedOneTheNameContains()
        {
            // "PTRINDO" contains PT, which is appended. "PT SUMBER CV" gets CV even though PT is
            // present. Lower-case "pt kecil" matches nothing, so the check is case-sensitive.
            Assert.Equal("PTRINDOPT", Untokenized(Customer("PTRINDO")));
            Assert.Equal("PT SUMBER CVCV", Untokenized(Customer("PT SUMBER CV")));
            Assert.Equal("pt kecil", Untokenized(Customer("pt kecil")));
        }

        [Fact]
        public void OnlyIdentityDocumentsAddTheBirthDate()
        {
            // KTP, PASSPORT and KITAS append the birth date as MM/dd/yyyy; NPWP adds nothing.
            foreach (var idType in new[] { "KTP", "PASSPORT", "KITAS" })
                Assert.Equal("SITI03/07/1985", Untokenized(Customer("SITI", idType)));
            Assert.Equal("SITI", Untokenized(Customer("SITI", "NPWP")));
        }

        [Fact]
        public void BothFormsHashTheUntokenizedKey()
        {
            var customer = Customer("SITI", "KTP");
            object result = new CSUID().GenerateCSUID((object)customer);
            Assert.Equal(Utils.CreateMD5("SITI03/07/1985"), result.GetType().GetProperty("tokenized").GetValue(result));
            Assert.Equal(Utils.CreateMD5("SITI03/07/1985"), CSUID.GenerateCSUID(customer));
            Assert.Equal(Utils.CreateMD5("SITI03/07/1985"), customer.CustomerSourceUniqueId);
            // The object overload casts its argument, so a plain string throws
            // InvalidCastException.
            Assert.Throws<InvalidCastException>(() => new CSUID().GenerateCSUID("BUDI"));
        }
    }
}
