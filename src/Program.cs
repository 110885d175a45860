/*
 * Runs one console command named by the first argument. The read, peek and bulk commands pass the
 * second argument to Utils as a workbook path. The csuid, clean and migrate commands read it as a
 * row count. An unknown command, or a file command given without its path, prints the usage line
 * and sets exit code 1.
 */
using ReadingExcelODS.Helpers;
using ReadingExcelODS.Models;
using System;

namespace ReadingExcelODS
{
    internal class Program
    {
        /// <summary>
        /// Runs the command named by the first argument; TOP defaults to 1000.
        /// </summary>
        static void Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            // A missing or non-numeric second argument gives 1000, so "csuid abc" runs on 1000
            // rows; the file commands never read this value.
            int top = args.Length > 1 && int.TryParse(args[1], out int n) ? n : 1000;
            switch (command)
            {
                case "read" when args.Length > 1:
                    Utils.ReadExcel(args[1]);
                    break;
                case "peek" when args.Length > 1:
                    Utils.ReadExcelV2(args[1]);
                    break;
                case "bulk" when args.Length > 1:
                    Utils.ReadExcelBulkCopy(args[1]);
                    break;
                case "csuid":
                    foreach (var item in CustomerDataModel.GetAll(top))
                    {
                        // GenerateCSUID sets item.CustomerSourceUniqueId, so it must run before
                        // UpdateStaging reads that key. Every item is printed as ID|name|key, but
                        // a staging row is updated only where one exists.
                        CSUID.GenerateCSUID(item);
                        if (Vw_Customer_DM.StagingExists(item.MDM_ID))
                        {
                            Vw_Customer_DM.UpdateStaging(item.MDM_ID, item.CustomerSourceUniqueId);
                        }
                        Console.WriteLine($"{item.MDM_ID}|{item.FullName}|{item.CustomerSourceUniqueId}");
                    }
                    break;
                case "clean":
                    foreach (var item in CustomerDataModel.GetAll(top))
                    {
                        new CSUID().CleanName(item);
                    }
                    break;
                case "migrate":
                    CustomerDataModel.MigrationCSUID(top);
                    break;
                case "blacklist":
                    Utils.GenerateCSV();
                    break;
                default:
                    Console.WriteLine("usage: ReadingExcelODS read FILE | peek FILE | bulk FILE | csuid [TOP] | clean [TOP] | migrate [TOP] | blacklist");
                    Environment.ExitCode = 1;
                    break;
            }
        }
    }
}
