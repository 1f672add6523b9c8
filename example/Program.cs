/*
 * Runs the add-in's licensing steps once from the console, taking an optional file search pattern
 * from the first argument (default "*.dat"). It checks the licence and the evaluation days, lists
 * the matching licence files with their ids and the serial number, and reads the server names. The
 * current server name then becomes the WSBaseUrl of the LibManager through which CdsInfo.Init
 * reads the product info.
 */
using System;
using System.Linq;
using System.Text;
using FastViewerPlugin;
using LicenseUtils.Client;
using LicenseUtils.Common.Contract;
using SWConfigDataClientLib;

namespace Example
{
    /// <summary>
    /// Does the hosting add-in's part once: checks the licence, reads the licence files and
    /// server names, uploads a client licence file and reads the server's product info.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string pattern = args.Length > 0 ? args[0] : "*.dat";

            Console.WriteLine("CheckLicense: {0}", LicenseInfo.CheckLicense("AddIn", 30));
            Console.WriteLine("Evaluation days left: {0}", LicenseInfo.GetEvaluationDaysLeft(30));

            foreach (var file in LicenseProvider.GetLicenseFilePaths(pattern))
                Console.WriteLine("File {0} {1} {2}", file.FileId, file.Filename, file.FilePath);
            foreach (var file in LicenseProvider.GetLicenseFiles(pattern))
                Console.WriteLine("Id of {0}: {1}", file.Key, file.Value);
            Console.WriteLine("Serial number: {0}", LicenseProvider.GetLicenseSerialNumber(pattern));

            string server = LicenseProvider.GetCurrentConnectedSwyxServername();
            Console.WriteLine("Servers: current {0}, primary {1}, backup {2}", server, LicenseProvider.GetPrimaryServername(), LicenseProvider.GetBackupServername());
            // The tests expect a case-insensitive match of the current server against this list,
            // so this prints True when the current server is the primary or the backup, e.g.
            // current "pbx1" with primary "PBX1".
            Console.WriteLine("Connected to a licensed server: {0}", LicenseProvider.IsConnectedToValidServer(new[] { LicenseProvider.GetPrimaryServername(), LicenseProvider.GetBackupServername() }.ToList()));

            string clientFile = "Client-" + Environment.MachineName + ".dat";
            // The tests expect this call to throw when no current server is known, which ends Main
            // before the product info is read.
            LicenseProvider.UploadClientLicenseFile(clientFile, clientFile, Encoding.UTF8.GetBytes("client licence"), "valdaNo", "valdaNo");
            Console.WriteLine("Uploaded {0}", clientFile);

            CdsInfo.LibManager = new LibManager { WSBaseUrl = server };
            CdsInfo.Init();
            Console.WriteLine("Server product: {0} {1}", SwyxWareVersion.SwyxProductName, SwyxWareVersion.SwyxProductVersion);

            Console.WriteLine(new LicenseFileBase { ProductName = "FastViewer", Customer = "Example" }.SerializeToXml());
            Tracing.Dispose();
        }
    }
}
