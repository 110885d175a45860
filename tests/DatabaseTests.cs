/*
 * Integration tests that drive Utils, CSUID and the model classes against a new database file for
 * each test. Rows are seeded and read back with Dapper through the same SqlConnection type the
 * program uses. Fresh sets ODS_SERVER before opening the connection, and each test then expects
 * Utils.GetDSN("ods") to lead to that file. Run calls the program's Main through the assembly
 * entry point and returns the text it printed. Each test checks both returned values and the rows
 * left in the tables.
 */
using Dapper;
using ReadingExcelODS.Helpers;
using ReadingExcelODS.Models;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Xunit;

namespace ReadingExcelODS.Tests
{
    /// <summary>
    /// Each test runs on a fresh stand-in file named by ODS_SERVER.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Holds the latest file made by Fresh; CommandsRunTheirSql compares open descriptors
        /// against it.
        /// </summary>
        static string file;

        /// <summary>
        /// The connection is returned unopened. Dapper opens a closed connection around each call
        /// and closes it again, so both the seed and the later queries work without an explicit
        /// Open.
        /// </summary>
        static SqlConnection Fresh(string seed = null)
        {
            // A new GUID name means each test starts on an empty file.
            file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            Environment.SetEnvironmentVariable("ODS_SERVER", file);
            var db = new SqlConnection(Utils.GetDSN("ods"));
            if (seed != null)
            {
                db.Execute(seed);
            }
            return db;
        }

        /// <summary>
        /// Main takes a string[]. Wrapping args in an object[] passes it as that one parameter
        /// instead of spreading its elements as separate arguments.
        /// </summary>
        static string Run(params string[] args) =>
            ExcelAndKeyTests.Capture(() => typeof(Utils).Assembly.EntryPoint.Invoke(null, new object[] { args }));

        /// <summary>
        /// Each VALUES tuple appended here must give these 18 columns in this order. The siti
        /// templates below end with the ")" that closes a tuple opened as "(1, ".
        /// </summary>
        const string Staging = "INSERT INTO vw_CUSTOMER_DATA_MANAGEMENT (CUST_BK, PartyType_CD, DEL_IND, NAMA, [NOMOR KTP], [TANGGAL LAHIR], " +
            "[JENIS KELAMIN], ALAMAT, RT, RW, KELURAHAN, KECAMATAN, KOTA, PROVINSI, KODEPOS, NEGARA, [NO TELEPON RUMAH], [NO TELEPON SELULER]) VALUES ";

        [Fact]
        public void BulkLoadsTheDataRowsWithoutColumnsEightAndNine()
        {
            using var db = Fresh();
            // The data row has 15 cells and the stored row is expected to have 13, because the two
            // "skip" cells in columns 8 and 9 are left out. The header row is not loaded, and the
            // 7 comes back as a long.
            var path = ExcelAndKeyTests.Workbook(Enumerable.Range(1, 15).Select(i => "H" + i).ToArray(),
                new[] { "7", "M7", "NEW", "KTP", "PERSONAL", "3171", "SITI", "skip", "skip", "TITLE", "NAME", "1985-03-07", "F", "IDENTITY", "JL MAWAR" });
            Utils.ReadExcelBulkCopy(path);
            var row = (System.Collections.Generic.IDictionary<string, object>)db.QuerySingle("SELECT * FROM temp_migration_ori");
            Assert.Equal(new object[] { 7L, "M7", "NEW", "KTP", "PERSONAL", "3171", "SITI", "TITLE", "NAME", "1985-03-07", "F", "IDENTITY", "JL MAWAR" }, row.Values);
            // A missing workbook is expected to print "Data Not Found" rather than throw.
            Assert.Contains("Data Not Found", ExcelAndKeyTests.Capture(() => Utils.ReadExcelBulkCopy("no-such-file.xlsx")));
        }

        [Fact]
        public void CleanStoresTheTitlelessNameAndTheNameWithItsSuffix()
        {
            // Both rows share a name and differ only by IDNumber. CleanName is expected to return
            // 1 and fill only the IDNumber 1 row: "PT MAJU JAYA" gets CleanTitle " MAJU JAYA",
            // with PT dropped and the space kept, and CleanName "PT MAJU JAYAPT".
            using var db = Fresh("INSERT INTO temp_migration_ori (FullName, IDType_CD, IDNumber) VALUES ('PT MAJU JAYA', 'KTP', '1'), ('PT MAJU JAYA', 'KTP', '2')");
            ExcelAndKeyTests.Capture(() => Assert.Equal(1, new CSUID().CleanName(new CustomerDataModel { FullName = "PT MAJU JAYA", IDType_CD = "KTP", IDNumber = "1" })));
            Assert.Equal(new[] { (" MAJU JAYA", "PT MAJU JAYAPT"), (null, null) },
                db.Query<(string, string)>("SELECT CleanTitle, CleanName FROM temp_migration_ori ORDER BY IDNumber"));
        }

        [Fact]
        public void CsuidStoresEachStagingCustomersKey()
        {
            // {0} is the birth year, 1925 or 2025, so the two people differ only in their keys.
            // Each key is Utils.CreateMD5 of the name followed by the date as MM/dd/yyyy, e.g.
            // "SITI AMINAH03/07/1925".
            const string siti = "'PERORANGAN', 'N', 'SITI AMINAH', '3172', '{0}-03-07', 'F', 'JL MAWAR', '01', '02', 'GAMBIR', 'GAMBIR', 'JAKARTA', 'DKI', '10110', 'INDONESIA', '021', '0812')";
            using var db = Fresh(Staging + $"(1, {string.Format(siti, 1925)}, (2, {string.Format(siti, 2025)}");
            var keys = new[] { Utils.CreateMD5("SITI AMINAH03/07/1925"), Utils.CreateMD5("SITI AMINAH03/07/2025") };
            // Lines are sorted before the comparison, so the order in which GetAll yields rows
            // doesn't matter. With no count given, TOP defaults to 1000, which covers both rows.
            Assert.Equal(new[] { $"1|SITI AMINAH|{keys[0]}", $"2|SITI AMINAH|{keys[1]}" }, Run("csuid").Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Order());
            Assert.Equal(keys, db.Query<string>("SELECT CSUID FROM vw_CUSTOMER_DATA_MANAGEMENT ORDER BY CUST_BK"));
        }

        [Fact]
        public void StagingRowsFoldIntoOnePersonalRowAndOnlyASingleLiveRowExists()
        {
            const string siti = "'PERORANGAN', '{0}', 'SITI AMINAH', '3172', '1985-03-07', 'F', 'JL MAWAR', '01', '02', 'GAMBIR', 'GAMBIR', 'JAKARTA', 'DKI', '10110', 'INDONESIA', '021', '0812')";
            // CUST_BK 1 and 2 are the same live person, and 3 is that person with DEL_IND 'Y'.
            // CUST_BK 4 is one live corporate customer entered twice with different KOTA values,
            // and 5 is a deleted corporate customer. GetAll is expected to yield only MDM_ID "1",
            // with PERORANGAN shown as PERSONAL and the address fields joined into FullAddress.
            using var db = Fresh(Staging + $"(2, {string.Format(siti, "N")}, (1, {string.Format(siti, "N")}, (3, {string.Format(siti, "Y")}, " +
                "(4, 'CORPORATE', 'N', 'PT A', '', '2001-01-01', '', '', '', '', '', '', 'JAKARTA', '', '', '', '', ''), " +
                "(4, 'CORPORATE', 'N', 'PT A', '', '2001-01-01', '', '', '', '', '', '', 'BANDUNG', '', '', '', '', ''), " +
                "(5, 'CORPORATE', 'Y', 'PT B', '', '2001-01-01', '', '', '', '', '', '', 'JAKARTA', '', '', '', '', '')");
            var row = CustomerDataModel.GetAll().Single();
            Assert.Equal(("1", "SITI AMINAH", "PERSONAL", "KTP", "3172", new DateTime(1985, 3, 7)), (row.MDM_ID, row.FullName, row.PartyType_CD, row.IDType_CD, row.IDNumber, row.Birth_DT));
            Assert.Equal("ALAMAT : JL MAWAR RT/RW : 01/02 KELURAHAN : GAMBIR KECAMATAN : GAMBIR KOTA : JAKARTA PROVINSI : DKI KODEPOS : 10110 NEGARA : INDONESIA TELP : 021 HP : 0812", row.FullAddress);
            // Only CUST_BK 1 counts as existing in staging: 3 is deleted, 4 is corporate and
            // duplicated, and 9 is absent.
            Assert.Equal(new[] { true, false, false, false }, new[] { "1", "3", "4", "9" }.Select(Vw_Customer_DM.StagingExists));
            Assert.Equal(2, CustomerDataModel.CountData());
            // The argument is a SQL condition passed as text.
            Assert.Equal(1, CustomerDataModel.CountData("KOTA='JAKARTA'"));
        }

        [Fact]
        public void MigrateWritesOnlyNewCorporateCustomersWithTheirIdentifications()
        {
            // Row 1 is a new corporate customer and row 2 is personal. Row 3 is corporate but its
            // CUST_BK is listed in UnblockCustomer. Row 4's key K4 already has a row in
            // CustomerDataManagement, and row 5's V2 key is in InternalBlacklist. Migration is
            // expected to write only K1, with Remarks "Insert Migration" and one identification
            // row whose ValidFrom is 1900-01-01, and to leave K4's row untouched.
            using var db = Fresh("INSERT INTO vw_Customer_DM (CUST_BK, CustomerSourceUniqueId, [CUST UNIQUE KEY V2], PartyType_CD, IDType_CD, IDNumber, FullName, Birth_DT) VALUES " +
                "(1, 'K1', 'V1', 'CORPORATE', 'NPWP', '01', 'PT MAJU', '2001-01-02'), (2, 'K2', 'V2', 'PERSONAL', 'KTP', '02', 'SITI', '1985-03-07'), " +
                "(3, 'K3', 'V3', 'CORPORATE', 'NPWP', '03', 'PT UNBLOCKED', '2001-01-02'), (4, 'K4', 'V4', 'CORPORATE', 'NPWP', '04', 'PT DONE', '2001-01-02'), " +
                "(5, 'K5', 'V5', 'CORPORATE', 'NPWP', '05', 'PT BLACK', '2001-01-02');" +
                "INSERT INTO UnblockCustomer VALUES ('3'); INSERT INTO InternalBlacklist VALUES ('V5');" +
                "INSERT INTO CustomerDataManagement (CustomerSourceUniqueId, CustomerName) VALUES ('K4', 'PT DONE')");
            Run("migrate");
            Assert.Equal(new[] { ("K1", "CORPORATE", "Insert Migration"), ("K4", null, null) },
                db.Query<(string, string, string)>("SELECT CustomerSourceUniqueId, CustomerType, Remarks FROM CustomerDataManagement ORDER BY 1"));
            Assert.Equal(("K1", "NPWP", "01", "PT MAJU", "2001-01-02", "1900-01-01"),
                db.QuerySingle<(string, string, string, string, string, string)>("SELECT CustomerSourceUniqueId, IdentificationType, IdentificationNumber, CustomerName, DateOfBirth, ValidFrom FROM CustomerIdentifications"));
            // All five seeded rows are still in the view afterwards.
            Assert.Equal(5, Vw_Customer_DM.GetAll(ods: true).Count);
        }

        [Fact]
        public void IdentificationLookUpsNeedExactlyOneMatch()
        {
            // KTP number 2 belongs to two customers. Look-ups therefore need exactly one match: by
            // number, 1 is found, while 2 (shared) and 3 (absent) are not. By key, B has one row,
            // A has two and Z has none.
            using var db = Fresh("INSERT INTO CustomerIdentifications (CustomerSourceUniqueId, IdentificationType, IdentificationNumber) VALUES " +
                "('A', 'KTP', '1'), ('A', 'PASSPORT', '9'), ('B', 'KTP', '2'), ('C', 'KTP', '2')");
            Assert.Equal(new[] { true, false, false }, new[] { "1", "2", "3" }.Select(n => CustomerDataManagement.IdExists("KTP", n)));
            Assert.Equal(new[] { true, false, false }, new[] { "B", "A", "Z" }.Select(k => CustomerDataManagement.IdExists(k)));
            Assert.Equal("A", CustomerDataManagement.GetCSUID("KTP", "1"));
            Assert.Null(CustomerDataManagement.GetCSUID("KTP", "3"));
        }

        [Fact]
        public void FuzzyMatchingComparesNamesAndOnlyPersonalMatchingTheBirthDate()
        {
            using var db = Fresh();
            var siti = new CustomerDataManagement { CustomerSourceUniqueId = "K1", CustomerName = "Siti Aminah", DateOfBirth = new DateTime(1985, 3, 7) };
            Assert.True(CustomerDataManagement.UpdateDB(siti));
            Assert.True(CustomerDataManagement.UpdateDB("K1", new CICDM { IdentificationType = "KTP", IdentificationNumber = "1" }));
            // The probe's name differs from the stored one only in case and punctuation, and it
            // still matches. The personal match also needs the same birth date, so moving it to
            // 1990 loses that match. The corporate match compares names only and still finds K1
            // until a letter is dropped.
            var probe = new CustomerDataManagement { CustomerName = "SITI-AMINAH.", DateOfBirth = new DateTime(1985, 3, 7) };
            Assert.Equal("K1", CustomerDataManagement.AutomatchFuzzyPersonal(probe));
            probe.DateOfBirth = new DateTime(1990, 1, 1);
            Assert.Null(CustomerDataManagement.AutomatchFuzzyPersonal(probe));
            Assert.Equal("K1", CustomerDataManagement.AutomatchFuzzyCorporate(probe));
            probe.CustomerName = "SITI AMINA";
            Assert.Null(CustomerDataManagement.AutomatchFuzzyCorporate(probe));
        }

        [Fact]
        public void AddressesAreWrittenAndExistOnlyOnce()
        {
            // B's two IDENTITY rows make AddressExists false for B. For A, the second UpdateDB is
            // expected to replace the address instead of adding a row, so A has exactly one row.
            using var db = Fresh("INSERT INTO CustomerAddresses (CustomerSourceUniqueId, AddressType) VALUES ('B', 'IDENTITY'), ('B', 'IDENTITY')");
            Assert.True(CustomerDataManagement.UpdateDB("A", new CACDM { AddressType = "IDENTITY", FullAddress = "JL MAWAR" }));
            Assert.True(CustomerDataManagement.UpdateDB("A", new CACDM { AddressType = "IDENTITY", FullAddress = "JL MELATI" }));
            Assert.Equal("JL MELATI", db.ExecuteScalar<string>("SELECT FullAddress FROM CustomerAddresses WHERE CustomerSourceUniqueId='A'"));
            Assert.Equal(new[] { true, false, false }, new[] { ("A", "IDENTITY"), ("A", "HOME"), ("B", "IDENTITY") }.Select(x => CustomerDataManagement.AddressExists(x.Item1, x.Item2)));
        }

        [Fact]
        public void MasterDataLooksUpCodesWithinATable()
        {
            using var db = Fresh("INSERT INTO master_data_header VALUES ('T', 'A', '1'), ('T', 'CD', '3'), ('U', 'CD', '4')");
            // GetAll returns only table T's rows.
            Assert.Equal(new[] { "1", "3" }, MasterTable.GetAll("T").Select(x => x.Actual_CD));
            // A look-up in an unknown table returns null or an empty list and prints the not-found
            // line. That line is expected twice, once from each NOPE call.
            var output = ExcelAndKeyTests.Capture(() =>
            {
                Assert.Equal("1", MasterTable.GetExists("T", "CD", "Actual_CD", "A"));
                Assert.Null(MasterTable.GetExists("T", "CD", "Actual_CD", "Z"));
                Assert.Null(MasterTable.GetExists("NOPE", "CD", "Actual_CD", "A"));
                Assert.Equal(new[] { "3" }, MasterTable.GetExistsArrays("T", "CD", "Actual_CD"));
                Assert.Empty(MasterTable.GetExistsArrays("NOPE", "CD"));
            });
            Assert.Equal(2, output.Split("CD Not found : NOPE Not found").Length - 1);
        }

        [Fact]
        public void BlacklistWritesEveryPersonalCustomer()
        {
            using var db = Fresh("INSERT INTO CustomerDataManagement (CustomerSourceUniqueId, CustomerType, CustomerName, DateOfBirth) VALUES " +
                "('P1', 'PERSONAL', 'siti aminah', '1985-03-07'), ('P2', 'PERSONAL', 'Budi', '1900-01-01'), ('C1', 'CORPORATE', 'PT A', '2001-01-01');" +
                "INSERT INTO CustomerIdentifications (CustomerSourceUniqueId, IdentificationType, IdentificationNumber) VALUES ('P1', 'KTP', '3171'), ('P2', 'KTP', '3172'), ('C1', 'NPWP', '01');" +
                "INSERT INTO master_data_header VALUES ('ACTUAL_CUSTOMER_TYPE_LABEL', 'PERSONAL', 'INDIVIDUAL')");
            // The output name is fixed and the file is pre-filled with five stale lines. Three
            // lines are expected afterwards: the header and the two personal customers. This shows
            // the file is overwritten and corporate C1 is left out. Names come out upper-cased, a
            // 1900-01-01 birth date gives an empty DateOfBirth and other dates show as dd-MM-yyyy.
            // PERSONAL becomes INDIVIDUAL through the ACTUAL_CUSTOMER_TYPE_LABEL rows.
            const string csv = "300001-K0100400000-Blacklist-100111111001.csv";
            File.WriteAllLines(csv, Enumerable.Repeat("stale", 5));
            Run("blacklist");
            var lines = File.ReadAllLines(csv).Select(l => l.Split(',')).ToArray();
            File.Delete(csv);
            Assert.Equal(3, lines.Length);
            // Columns are found by header name, so the test doesn't depend on their order.
            int Column(string name) => Array.IndexOf(lines[0], name);
            Assert.Equal(new[] { ("P1", "SITI AMINAH", "07-03-1985", "3171", "INDIVIDUAL", "NEW"), ("P2", "BUDI", "", "3172", "INDIVIDUAL", "NEW") },
                lines.Skip(1).Select(l => (l[Column("CustomerSourceUniqueID")], l[Column("WholeName")], l[Column("DateOfBirth")], l[Column("IdentificationNumber")], l[Column("PersonCategory")], l[Column("FlagCSV")])));
        }

        [Fact]
        public void CommandsRunTheirSql()
        {
            using var db = Fresh();
            // Counts this process's descriptors open on the test's file, which needs /proc as on
            // Linux. The connection is expected to stay open while the reader lives and to be
            // released when the reader is closed.
            int Handles() => Directory.GetFiles("/proc/self/fd").Count(fd => new FileInfo(fd).LinkTarget == file);
            var reader = Utils.ExecuteSqlCommand("SELECT 1", Utils.GetDSN("ods"));
            Assert.Equal(1, Handles());
            reader.Close();
            Assert.Equal(0, Handles());
            Assert.True(Utils.InsertDataODS("INSERT INTO UnblockCustomer VALUES ('7')", Utils.GetDSN("ods")));
            Assert.Equal("7", db.ExecuteScalar<string>("SELECT CSUID FROM UnblockCustomer"));
            // A database error is expected to escape InsertDataODS as an exception.
            Assert.ThrowsAny<System.Data.Common.DbException>(() => Utils.InsertDataODS("INSERT INTO NoSuchTable VALUES (1)", Utils.GetDSN("ods")));
        }
    }
}
