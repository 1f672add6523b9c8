/*
 * A test fixture that makes the licensing code trace to a file and find a known file store and
 * known servers. The constructor saves the registry values and IPPBX_* variables it overwrites.
 * Dispose puts each one back, deleting values that were absent, and removes the temporary store.
 * Traced lets a test read only the trace lines that one action appended.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Sets, before Tracing first runs, the registry to trace to a file at the debug level, and the
    /// IPPBX_* settings to a file store with two licence files; puts both back afterwards.
    /// </summary>
    public sealed class LicensingEnvironment : IDisposable
    {
        /// <summary>
        /// The key lives under HKEY_LOCAL_MACHINE, so the fixture and the tests that write it need
        /// write access to that hive.
        /// </summary>
        public const string TracingKey = @"SOFTWARE\valdaNo\FastViewer AddIn for SwyxIt!\Tracing";
        private static readonly string[] _tracingValues = { "FastViewer", "LogPipe", "LogFile", "LogLevel" };
        private static readonly string[] _settings = { "IPPBX_FILES", "IPPBX_SERVER", "IPPBX_PRIMARY_SERVER", "IPPBX_BACKUP_SERVER" };
        /// <summary>
        /// Indexed in parallel with _tracingValues; a null entry means the value did not exist, and
        /// Dispose then deletes it.
        /// </summary>
        private readonly object[] _savedValues = new object[_tracingValues.Length];
        private readonly string[] _savedSettings = new string[_settings.Length];

        public static readonly string TraceFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "valdaNo\\FastViewer AddIn For SwyxIt!\\Traces", "SwyxFastViewer.sil");
        /// <summary>
        /// A fresh random folder under the temp path for each fixture instance.
        /// </summary>
        public readonly string FileStore = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public LicensingEnvironment()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TracingKey))
            {
                for (int i = 0; i < _tracingValues.Length; i++)
                    _savedValues[i] = key.GetValue(_tracingValues[i]);
                key.SetValue("FastViewer", 1);
                key.SetValue("LogPipe", 0);
                key.SetValue("LogFile", 1);
                key.SetValue("LogLevel", 6);
            }

            for (int i = 0; i < _settings.Length; i++)
                _savedSettings[i] = Environment.GetEnvironmentVariable(_settings[i]);
            Directory.CreateDirectory(FileStore);
            // Other.txt does not match "Lic*.dat", so tests can see that the pattern filters.
            foreach (string name in new[] { "Lic A.dat", "Lic B.dat", "Other.txt" })
                File.WriteAllText(Path.Combine(FileStore, name), name);
            Environment.SetEnvironmentVariable("IPPBX_FILES", FileStore);
            Environment.SetEnvironmentVariable("IPPBX_SERVER", "PBX1");
            Environment.SetEnvironmentVariable("IPPBX_PRIMARY_SERVER", "PBX1");
            Environment.SetEnvironmentVariable("IPPBX_BACKUP_SERVER", "PBX2");
        }

        /// <summary>
        /// Runs the action and returns what it appended to the trace file.
        /// </summary>
        public static string Traced(Action action)
        {
            // The file's length before the action marks where its output starts, or 0 if no file
            // exists yet; if the file is still missing after the action, the StreamReader throws.
            long start = File.Exists(TraceFile) ? new FileInfo(TraceFile).Length : 0;
            action();
            using (var reader = new StreamReader(TraceFile))
            {
                // Seeking the base stream works here because the reader has not buffered anything
                // yet.
                reader.BaseStream.Seek(start, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TracingKey))
            {
                for (int i = 0; i < _tracingValues.Length; i++)
                {
                    if (_savedValues[i] == null)
                        key.DeleteValue(_tracingValues[i], false);
                    else
                        key.SetValue(_tracingValues[i], _savedValues[i]);
                }
            }

            for (int i = 0; i < _settings.Length; i++)
                Environment.SetEnvironmentVariable(_settings[i], _savedSettings[i]);
            // The delete is recursive, so uploaded client files are removed along with the licence
            // files.
            Directory.Delete(FileStore, true);
        }
    }

    /// <summary>
    /// Ties the "Licensing" collection name to this fixture, so xUnit builds one instance for all
    /// classes in the collection and disposes it after them.
    /// </summary>
    [CollectionDefinition("Licensing")]
    public class LicensingCollection : ICollectionFixture<LicensingEnvironment>
    {
    }
}
