/*
 * Reads and uploads the telephony client's license files through the COM ClientLineMgrClass and
 * the CDS facades, and reports which server the client uses. The static constructor runs
 * AssemblyResolver.InitAssemblyResolution before any member, so the interop and CDS assemblies
 * resolve. Each method creates its own ClientLineMgrClass. The only state kept between calls is
 * what UploadClientLicenseFile stores in CdsInfo.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using IpPbxClMgr;
using SWConfigDataClientLib;
using SWConfigDataClientLib.Proxies.Files;

namespace LicenseUtils.Client
{
    public static class LicenseProvider
    {
        static LicenseProvider()
        {
            AssemblyResolver.InitAssemblyResolution();
        }

        /// <summary>
        /// Maps each matching file's name to its ID with the braces removed, so an ID of "{1A2B}"
        /// becomes "1A2B". It passes the same 64 and 2 arguments as GetLicenseFilePaths.
        /// </summary>
        public static Dictionary<string, string> GetLicenseFiles(string searchPattern)
        {
            Tracing.FastViewer.EnterMethod(Gurock.SmartInspect.Level.Message, "GetLicenseFile");

            ClientLineMgrClass lineMgr = new ClientLineMgrClass();
            IClientConfig clientConfig = (IClientConfig)lineMgr.ClientConfig;
            Dictionary<string, string> list = new Dictionary<string, string>();
            FileEntryCollection Files = (FileEntryCollection)clientConfig.get_FileList(searchPattern, 64, 2);
            foreach (FileEntry File in Files)
            {
                string Path = clientConfig.get_FilePath(File.Name, 64, 2);
                string Msg = string.Format("FileID: {0} | Name: {1} | Path: {2}", File.FileID, File.Name, Path);
                System.Diagnostics.Trace.WriteLine(Msg);
                Tracing.FastViewer.LogMessage(Msg);
                ReadFileContent(Path);
                // Add throws ArgumentException when two entries share a name, so the method then
                // returns nothing.
                list.Add(File.Name, File.FileID.Replace("{", "").Replace("}", ""));                
            }
            
            Tracing.FastViewer.LeaveMethod(Gurock.SmartInspect.Level.Message, "GetLicenseFile");
            return list;
        }

        /// <summary>
        /// This is an iterator, so nothing, not even the COM object, is created until enumeration
        /// starts. The closing log runs only if the caller enumerates to the end. FileId keeps its
        /// braces here.
        /// </summary>
        public static IEnumerable<ClientConfigFileInfo> GetLicenseFilePaths(string searchPattern)
        {
            Tracing.FastViewer.EnterMethod(Gurock.SmartInspect.Level.Message, "GetLicenseFilePath");
            Tracing.FastViewer.LogString("searchPattern", searchPattern);
            ClientLineMgrClass lineMgr = new ClientLineMgrClass();
            IClientConfig clientConfig = (IClientConfig)lineMgr.ClientConfig;            
            FileEntryCollection Files = (FileEntryCollection)clientConfig.get_FileList(searchPattern, 64, 2);
            foreach (FileEntry File in Files)
            {
                string Path = clientConfig.get_FilePath(File.Name, 64, 2);
                string Msg = string.Format("FileID: {0} | Name: {1} | Path: {2}", File.FileID, File.Name, Path);                
                Tracing.FastViewer.LogMessage(Msg);
                yield return new ClientConfigFileInfo() { FileId = File.FileID, Filename = File.Name, FilePath = Path };
            }
            Tracing.FastViewer.LeaveMethod(Gurock.SmartInspect.Level.Message, "GetLicenseFilePath");
            yield break;
        }

        /// <summary>
        /// Connects with Windows authentication and the given credentials to the server the client
        /// is currently on, loads CdsInfo from that connection, and adds fileContent as a
        /// user-scope license file named fileName. filePath is only logged. If Init could not fetch
        /// AdminFacade or FilesFacade, the calls below throw NullReferenceException.
        /// </summary>
        public static void UploadClientLicenseFile(string filePath, string fileName, byte[] fileContent, string username, string password)
        {
            Tracing.FastViewer.EnterMethod(Gurock.SmartInspect.Level.Message, "UploadClientLicenseFile");
            Tracing.FastViewer.LogString("filePath", filePath);
            Tracing.FastViewer.LogString("fileName", fileName);
            Tracing.FastViewer.LogString("username", username);
            //Read config
            ClientLineMgrClass lineMgr = new ClientLineMgrClass();

            //Initialize CDS
            LibManager Manager = new LibManager
                                 	{
                                 		AuthenticationMode = SProxyObject.AuthenticationMode.WindowsAuthentication,
                                 		Username = username,
                                 		Password = password,
                                 		BaseProtocol = SProxyObject.BaseProtocol.http,
                                 		WSBaseUrl = lineMgr.DispGetCurrentServer,
                                 		DataPollingEnabled = true,
                                 		DBPollingInterval = 2000
                                 	};
        	Tracing.FastViewer.LogObject(Gurock.SmartInspect.Level.Message, "LicenseProvider::UploadClientLicenseFile:Lib manager created", Manager);

            //Read CDS
            CdsInfo.LibManager = Manager;
            CdsInfo.Init();

            IClientConfig clientConfig = (IClientConfig)lineMgr.ClientConfig;
            int currentUserId = CdsInfo.AdminFacade.GetCurrentUserID();
            Tracing.FastViewer.LogInt("userId", currentUserId);
            CdsInfo.FilesFacade.AddIpPbxFile(fileName, FileScope.USER, PreDefinedFileCategory.LICENCE, 0, false, false, "valdaNo Client License", false, false, "de-DE", fileContent, false);
            Tracing.FastViewer.LeaveMethod(Gurock.SmartInspect.Level.Message, "UploadClientLicenseFile");

        }

        /// <summary>
        /// Returns the ID of the first entry the dictionary enumerates, or an empty string when no
        /// file matches.
        /// </summary>
        public static string GetLicenseSerialNumber(string searchPattern)
        {
            Dictionary<string, string> files = GetLicenseFiles(searchPattern);
            if (files.Count > 0)
            {
                return files.First().Value;
            }

            return string.Empty;
        }

        public static string GetCurrentConnectedSwyxServername()
        {
            ClientLineMgrClass lineMgr = new ClientLineMgrClass();
            return lineMgr.DispGetCurrentServer;
        }

        public static string GetPrimaryServername()
        {
            ClientLineMgrClass lineMgr = new ClientLineMgrClass();
            return lineMgr.DispAutoDetectionPrimaryServer;
        }

        public static string GetBackupServername()
        {
            ClientLineMgrClass lineMgr = new ClientLineMgrClass();
            return lineMgr.DispAutoDetectionBackupServer;
        }

        /// <summary>
        /// Compares case-insensitively under the invariant culture. An empty list gives false, and
        /// a null list throws from Any.
        /// </summary>
        public static bool IsConnectedToValidServer(List<string> servernames)
        {
            var currentServername = GetCurrentConnectedSwyxServername();
            return servernames.Any(servername => string.Equals(currentServername, servername, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Returns an empty string for a missing file, otherwise the whole file read as UTF-8,
        /// though a byte order mark in the file still selects its own encoding.
        /// </summary>
        private static string ReadFileContent(string filePath)
        {
            if (!System.IO.File.Exists(filePath)) return "";
            using(StreamReader sr = new StreamReader(filePath, Encoding.UTF8))
            {
               return sr.ReadToEnd();                
            }
        }
    }
}
