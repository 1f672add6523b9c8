/*
 * Runs the client-side licence provider against the shared fixture: two "Lic" files and an
 * "Other.txt" in a temporary file store, PBX1 as current and primary server and PBX2 as backup.
 * The tests cover file listing, ids, the serial number, server names, uploads, product info,
 * assembly resolution and trace levels. Tests that change environment variables or the registry
 * restore them in finally blocks, because later tests in the collection read the same values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LicenseUtils.Client;
using LicenseUtils.Client.ExtensionMethods;
using Microsoft.Win32;
using SWConfigDataClientLib;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Sharing the collection gives this class and FastViewerPluginTests one LicensingEnvironment
    /// and keeps their tests from running in parallel, since they share environment variables, the
    /// registry key and the trace file.
    /// </summary>
    [Collection("Licensing")]
    public class LicenseUtilsClientTests
    {
        private readonly LicensingEnvironment _environment;

        public LicenseUtilsClientTests(LicensingEnvironment environment)
        {
            _environment = environment;
        }

        [Fact]
        public void GetLicenseFilePaths_ListsTheMatchingFilesWithIdAndPath()
        {
            // "Lic*.dat" leaves out Other.txt, and the file store lists matches sorted by path, so
            // "Lic A.dat" comes before "Lic B.dat".
            var files = LicenseProvider.GetLicenseFilePaths("Lic*.dat").ToList();

            Assert.Equal(new[] { "Lic A.dat", "Lic B.dat" }, files.Select(f => f.Filename));
            Assert.All(files, f => Assert.Equal(Path.Combine(_environment.FileStore, f.Filename), f.FilePath));
            Assert.All(files, f => Assert.Matches("^{[0-9A-F-]{36}}$", f.FileId));
            Assert.NotEqual(files[0].FileId, files[1].FileId);
        }

        [Fact]
        public void GetLicenseFiles_MapsNamesToIdsWithoutBraces()
        {
            Dictionary<string, string> files = LicenseProvider.GetLicenseFiles("Lic*.dat");

            // The expected map is built from GetLicenseFilePaths with the braces trimmed, so an id
            // "{AB-CD}" is expected as "AB-CD".
            Assert.Equal(LicenseProvider.GetLicenseFilePaths("Lic*.dat").ToDictionary(f => f.Filename, f => f.FileId.Trim('{', '}')), files);
        }

        [Fact]
        public void GetLicenseSerialNumber_IsTheFirstIdOrEmpty()
        {
            Assert.Equal(LicenseProvider.GetLicenseFiles("Lic*.dat").First().Value, LicenseProvider.GetLicenseSerialNumber("Lic*.dat"));
            Assert.Equal("", LicenseProvider.GetLicenseSerialNumber("None*.dat"));
        }

        [Fact]
        public void ServerNames_ComeFromTheClient()
        {
            Assert.Equal("PBX1", LicenseProvider.GetCurrentConnectedSwyxServername());
            Assert.Equal("PBX1", LicenseProvider.GetPrimaryServername());
            Assert.Equal("PBX2", LicenseProvider.GetBackupServername());
        }

        [Fact]
        public void IsConnectedToValidServer_MatchesTheCurrentServerInAnyCase()
        {
            // "pbx1" matches the current server "PBX1" despite the case; a list without it, or an
            // empty list, gives false.
            Assert.True(LicenseProvider.IsConnectedToValidServer(new List<string> { "other", "pbx1" }));
            Assert.False(LicenseProvider.IsConnectedToValidServer(new List<string> { "other" }));
            Assert.False(LicenseProvider.IsConnectedToValidServer(new List<string>()));
        }

        [Fact]
        public void UploadClientLicenseFile_AddsTheFileOrThrowsWithoutServer()
        {
            LicenseProvider.UploadClientLicenseFile("Client-1.dat", "Client-1.dat", new byte[] { 1, 2, 3 }, "user", "password");

            var uploaded = LicenseProvider.GetLicenseFilePaths("Client-*.dat").Single();
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(uploaded.FilePath));

            // With IPPBX_SERVER cleared, no current server is known; the upload must then throw
            // and leave no file behind, and the finally block restores PBX1 for later tests.
            Environment.SetEnvironmentVariable("IPPBX_SERVER", null);
            try
            {
                Assert.ThrowsAny<Exception>(() => LicenseProvider.UploadClientLicenseFile("Client-2.dat", "Client-2.dat", new byte[] { 1 }, "user", "password"));
                Assert.Empty(LicenseProvider.GetLicenseFilePaths("Client-2.dat"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("IPPBX_SERVER", "PBX1");
            }
        }

        [Fact]
        public void CdsInfoInit_ReadsTheProductInfo()
        {
            // Clearing the name first proves that Init sets it; the expected values are the
            // configuration library's own assembly name and version, which its GetProductInfo
            // reports.
            SwyxWareVersion.SwyxProductName = string.Empty;
            CdsInfo.LibManager = new LibManager { WSBaseUrl = "PBX1" };
            CdsInfo.Init();

            Assert.Equal(typeof(LibManager).Assembly.GetName().Name, SwyxWareVersion.SwyxProductName);
            Assert.Equal(typeof(LibManager).Assembly.GetName().Version.ToString(), SwyxWareVersion.SwyxProductVersion);
        }

        [Fact]
        public void AssemblyResolver_HandlesFailedLoadsAndFindsNoClient()
        {
            string trace = LicensingEnvironment.Traced(() =>
            {
                LicenseProvider.GetLicenseSerialNumber("None*.dat");
                Assert.Throws<FileNotFoundException>(() => Assembly.Load("IpPbxSrv"));
            });

            // The logger writes time, level, session, title and value separated by tabs, so this
            // finds an entry titled "e.Name" whose value is the name of the assembly that failed
            // to load.
            Assert.Contains("e.Name\tIpPbxSrv", trace);
            Assert.Equal(string.Empty, SwyxWareVersion.IpPbxClMgr);
            Assert.False(File.Exists(Path.Combine(SwyxWareVersion.ExecutingAssemblyPath, "IpPbxCDSClientLib.XmlSerializers.dll")));
        }

        [Fact]
        public void Tracing_WritesToTheFileAtTheRegistryLevel()
        {
            // Under the fixture's LogLevel 6, both the method-entry line and the "searchPattern"
            // name/value line are written.
            string trace = LicensingEnvironment.Traced(() => LicenseProvider.GetLicenseFilePaths("*.dat").ToList());
            Assert.Contains("Enter GetLicenseFilePath", trace);
            Assert.Contains("searchPattern\t*.dat", trace);

            // Tracing reads the registry once per application domain: a new one reads level 4 (Message).
            AppDomain domain = AppDomain.CreateDomain("Level4", null, AppDomain.CurrentDomain.SetupInformation);
            // The new domain has not run Tracing yet, so the level 4 written here, before
            // DoCallBack, is the level it reads, while this domain keeps the level it read
            // earlier.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(LicensingEnvironment.TracingKey))
                key.SetValue("LogLevel", 4);
            try
            {
                trace = LicensingEnvironment.Traced(() => domain.DoCallBack(ListLicenseFiles));
            }
            finally
            {
                AppDomain.Unload(domain);
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(LicensingEnvironment.TracingKey))
                    key.SetValue("LogLevel", 6);
            }
            Assert.Contains("Enter GetLicenseFilePath", trace);
            Assert.DoesNotContain("searchPattern", trace);
        }

        private static void ListLicenseFiles()
        {
            LicenseProvider.GetLicenseFilePaths("*.dat").ToList();
        }

        [Fact]
        public void ToStream_HoldsTheTextFromTheStart()
        {
            Stream stream = "text".ToStream();

            Assert.Equal(0, stream.Position);
            Assert.Equal("text", new StreamReader(stream).ReadToEnd());
        }
    }
}
