/*
 * Builds a customer key from the full name, a legal-entity token found in that name and, for some
 * identity types, the birth date, then hashes it with Utils.CreateMD5. The instance GenerateCSUID
 * returns the key and hash together for inspection, while the static overload writes the hash into
 * the model's CustomerSourceUniqueId. CleanName strips titles from FullName and stores the results
 * on the model. It then writes CleanTitle and CleanName back to the temp_migration_ori rows in the
 * "ods" database.
 */
using Dapper;
using ReadingExcelODS.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace ReadingExcelODS.Helpers
{
    internal class CSUID
    {


        public object GenerateCSUID(object customerData)
        {
            // The cast throws InvalidCastException when the argument is not a CustomerDataModel.
            var ViewCD = (Models.CustomerDataModel)customerData;
            string ori_key = ViewCD.FullName;
            string uni_key = "";
            string addons = "";
            List<string> legalKeys = new List<string>
            {
                "BLAB","CV","FIRMA","UD","PT","KOSPIN","KOSKOP","KOPERASI","TB","DANA", "DAYA","YAYASAN",
                "PERSERO", "INC","CO","LTD","CORP","PVT","BUMD","LIMITED"
            };
            // The list is searched in order and the first key found is kept, so a name holding
            // both "CV" and "PT" yields "CV". Contains is a case-sensitive substring test; "PT.
            // MAJU JAYA" gives "PT", but "pt maju" gives nothing.
            foreach (var lk in legalKeys)
            {
                if (ori_key.Contains(lk))
                {
                    addons = lk;
                    break;
                }
            }
            // The comparison is exact and case-sensitive, so "ktp" takes the no-date branch.
            if (ViewCD.IDType_CD == "KTP" || ViewCD.IDType_CD == "PASSPORT" || ViewCD.IDType_CD == "KITAS")
            {
                // Example: FullName "BUDI", Birth_DT 5 March 1990, no legal key gives
                // "BUDI03/05/1990". The "/" in the format is the current culture's date separator,
                // so the text can differ between machines.
                uni_key = $"{ViewCD.FullName}{ViewCD.Birth_DT.ToString("MM/dd/yyyy")}{addons}";
            }
            else
            {
                // For any other ID type the key is the name plus the legal key only, e.g. "MAJU
                // CV" with type NPWP gives "MAJU CVCV".
                uni_key = $"{ViewCD.FullName}{addons}";
            }

            // The result is 32 lowercase hex characters.
            string CSUID = Utils.CreateMD5(uni_key);

            // tokenized and CSUID carry the same hash; untokenized is the text that was hashed.
            return new
            {
                untokenized = uni_key,
                tokenized = CSUID,
                CSUID,
                addons
            };
        }
        /// <summary>
        /// Applies the same key rule as the instance overload, but mutates the passed model and
        /// returns only the hash.
        /// </summary>
        public static object GenerateCSUID(CustomerDataModel ViewCD)
        {
            string ori_key = ViewCD.FullName;
            string uni_key = "";
            string addons = "";
            List<string> legalKeys = new List<string>
            {
                "BLAB","CV","FIRMA","UD","PT","KOSPIN","KOSKOP","KOPERASI","TB","DANA", "DAYA","YAYASAN",
                "PERSERO", "INC","CO","LTD","CORP","PVT","BUMD","LIMITED"
            };
            foreach (var lk in legalKeys)
            {
                if (ori_key.Contains(lk))
                {
                    addons = lk;
                    break;
                }
            }
            if (ViewCD.IDType_CD == "KTP" || ViewCD.IDType_CD == "PASSPORT" || ViewCD.IDType_CD == "KITAS")
            {
                uni_key = $"{ViewCD.FullName}{ViewCD.Birth_DT.ToString("MM/dd/yyyy")}{addons}";
            }
            else
            {
                uni_key = $"{ViewCD.FullName}{addons}";
            }

            string CSUID = Utils.CreateMD5(uni_key);
            ViewCD.CustomerSourceUniqueId = CSUID;
            return CSUID;
        }

        /// <summary>
        /// Returns the number of rows the UPDATE touched, boxed as object.
        /// </summary>
        public object CleanName(object customerData)
        {
            var ViewCD = (Models.CustomerDataModel)customerData;
            string ori_title = ViewCD.FullName;
            string ori_key = ViewCD.FullName;
            string tokenize_key = "";
            string addons = "";
            List<string> legalKeys = new List<string>
            {
                "BLAB","CV","FIRMA","UD","PT","KOSPIN","KOSKOP","KOPERASI","TB","DANA", "DAYA","YAYASAN",
                "PERSERO", "INC","CO","LTD","CORP","PVT","BUMD","LIMITED"
            };
            List<string> Titles = new List<string>
            {
                "Mr",
                "MR",
                "Miss",
                "Mrs",
                "Ny. /Nn",
                "Ny/Nn",
                "Ny",
                "Nn",
                "Ny.Nn",
                "Ny.",
                "Nn.",
                "An",
                "As",
                "BLAB",
                "Bos",
                "CV",
                "FIRMA",
                "UD",
                "PT",
                "KOSPIN",
                "KOSKOP",
                "KOPERASI",
                "TB",
                "DR",
                "Dr",
                "DRA",
                "Drs",
                "Dative",
                "Drh",
                "Dra",
                "No. Acc",
                "Drh",
                "IR",
                "Ir",
                "MBA",
                "Mba",
                "Mey",
                "PD",
                "Pd",
                "PDT.",
                "PDT",
                "PDT ",
                "PHD",
                "Prof",
                "Raja",
                "RD",
                "Rd",
                "Rr",
                "RR",
                "S Pd",
                "S.Pd",
                "S. Pd.",
                "s/o",
                "SH",
                "SH.",
                "SH. "
                
            };
            foreach (var lk in legalKeys)
            {
                if (ori_key.Contains(lk))
                {
                    addons = lk;
                    break;
                }
            }
            // CleanName is FullName with the legal key appended, not the title-stripped text; "PT
            // MAJU" becomes "PT MAJUPT".
            tokenize_key = $"{ViewCD.FullName}{addons}";
            // Patterns run in list order on the running result, so each removal sees the text left
            // by earlier ones. Each pattern also eats one trailing "!", "?" or ",".
            foreach (var l in Titles)
            {
                // Spaces become \s, dots become optional, and slashes are escaped. Matching ignores
                // case, so "Mr" and "MR" act the same.
                string pattern = @"\b" + l.Replace(" ", @"\s").Replace(".", @"\.?").Replace("/", @"\/") + @"\b[!?,]?";
                Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
                // Only the matched word is removed; the spaces around it stay, e.g. "Dr Budi"
                // becomes " Budi".
                ori_title = regex.Replace(ori_title, "");
            }
            ViewCD.CleanTitle = ori_title;
            ViewCD.CleanName = tokenize_key;
            Console.WriteLine($"{ViewCD.FullName}|{tokenize_key}");
            using var conn = new SqlConnection(Utils.GetDSN("ods"));
            // Dapper binds @CleanTitle, @CleanName, @FullName, @IDType_CD and @IDNumber from
            // ViewCD's properties. Every row matching all three key columns is updated.
            return conn.Execute($"UPDATE temp_migration_ori SET CleanTitle=@CleanTitle, " +
                $"CleanName=@CleanName WHERE FullName=@FullName AND IDType_CD=@IDType_CD AND IDNumber=@IDNumber", ViewCD);

        }
    }
}
