/*
 * Sets up one SmartInspect logger with a "FastViewer" session when the class is first touched,
 * then reads four tracing switches from an HKLM registry key, writes them back as DWORDs, maps the
 * level digit to a SmartInspect level and picks a TCP, file or combined connection before enabling
 * or disabling logging. Callers log through the public FastViewer session, and Dispose clears it
 * and shuts the library down. Any exception during registry access or setup falls back to the
 * local TCP connection with logging enabled.
 */
using System;
using System.Diagnostics;
using System.IO;
using Gurock.SmartInspect;
using Microsoft.Win32;

namespace LicenseUtils.Client
{
    /// <summary>
    /// Known Swyx versions
    /// </summary>
    public enum SwyxVersion
    {
        /// <summary>
        /// Zero is the value an uninitialized SwyxVersion field holds.
        /// </summary>
        Unknown = 0,
        Version6 = 1,
        Version7 = 2,
        Version8 = 3,
        Version9 = 4
    }

    public static class Tracing
    {
        #region M e m b e r   V a r i a b l e s
        /// <summary>
        /// Created once by the static constructor and shut down by Dispose; nothing creates it
        /// again afterwards.
        /// </summary>
        private static readonly Gurock.SmartInspect.SmartInspect SmartInspect;
        /// <summary>
        /// Public and writable; after Dispose it is null, so callers must not keep logging through
        /// it.
        /// </summary>
        public static Gurock.SmartInspect.Session FastViewer;
        /// <summary>
        /// These four hold the last applied settings and start empty, so the change check below
        /// passes on the constructor's single run unless every registry value reads back empty.
        /// </summary>
        private static string TracingFastViewer = String.Empty;
        private static string TracingPipe = String.Empty;
        private static string TracingFile = String.Empty;
        private static string TracingLevel = String.Empty;
        #endregion

        #region C o n s t r u c t o r
        static Tracing()
        {
            // Instantiate library object
            SmartInspect = new Gurock.SmartInspect.SmartInspect("FastViewer.CollaborationTool");

            // Register the current application process name
            SmartInspect.AppName = "FastViewer.CollaborationTool";

            // Default trace level
            SmartInspect.DefaultLevel = Level.Debug;

            // High resolution clock
            SmartInspect.Resolution = ClockResolution.High;

            // Create sessions
            FastViewer = SmartInspect.AddSession("FastViewer");

            // Used only when the key cannot be opened; when the key exists but a value is missing,
            // the GetValue fallbacks apply instead, and for the level that is "4" (Message), not
            // "6".
            string fastViewer = "1";
            string Pipe = "1";
            string File = "0";
            string level = "6";

            RegistryKey softwareKey = null;

            // CreateSubKey opens or creates the key under HKLM, so a process without write access
            // throws here and lands in the catch fallback.
            try
            {
                // Reading configuration from registry
                softwareKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\valdaNo\FastViewer AddIn for SwyxIt!\Tracing");
                if (softwareKey != null)
                {
                    fastViewer = softwareKey.GetValue("FastViewer", "1").ToString();
                    Pipe = softwareKey.GetValue("LogPipe", "1").ToString();
                    File = softwareKey.GetValue("LogFile", "0").ToString();
                    level = softwareKey.GetValue("LogLevel", "4").ToString();
                }

                // Check if tracing settings are changed
                if (Pipe != TracingPipe || File != TracingFile || level != TracingLevel || fastViewer != TracingFastViewer)
                {
                    TracingFastViewer = fastViewer;
                    TracingPipe = Pipe;
                    TracingFile = File;
                    TracingLevel = level;

                    if (softwareKey != null)
                    {
                        // Writing a string as DWord needs it to parse as an integer; a non-numeric
                        // registry string throws and ends in the catch fallback.
                        softwareKey.SetValue("FastViewer", TracingFastViewer, RegistryValueKind.DWord);
                        softwareKey.SetValue("LogPipe", TracingPipe, RegistryValueKind.DWord);
                        softwareKey.SetValue("LogFile", TracingFile, RegistryValueKind.DWord);
                        softwareKey.SetValue("LogLevel", TracingLevel, RegistryValueKind.DWord);
                    }

                    // Set tracing level according to setting
                    switch (TracingLevel)
                    {
                        // Any value outside "0" to "6" leaves the level at the library's own
                        // setting; for example "3" maps to Warning and "7" changes nothing.
                        case "0":
                            SmartInspect.Level = Level.Control;
                            break;
                        case "1":
                            SmartInspect.Level = Level.Fatal;
                            break;
                        case "2":
                            SmartInspect.Level = Level.Error;
                            break;
                        case "3":
                            SmartInspect.Level = Level.Warning;
                            break;
                        case "4":
                            SmartInspect.Level = Level.Message;
                            break;
                        case "5":
                            SmartInspect.Level = Level.Verbose;
                            break;
                        case "6":
                            SmartInspect.Level = Level.Debug;
                            break;
                    }

                    if (TracingFastViewer == "1")
                    {
                        // Created even when only TCP output is chosen.
                        string traceDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "valdaNo\\FastViewer AddIn For SwyxIt!\\Traces");
                        if (!Directory.Exists(traceDir))
                        {
                            Directory.CreateDirectory(traceDir);
                        }

                        // Values other than "0"/"1", or both switches "0", match no branch, so no
                        // connection is set here yet logging is still enabled.
                        if (TracingPipe == "1" && TracingFile == "0")
                        {
                            SmartInspect.Connections = "tcp(host=\"127.0.0.1\", reconnect=true, reconnect.interval=10)";
                        }
                        else if (TracingPipe == "0" && TracingFile == "1")
                        {
                            // The file sink appends across runs and is limited by the library's
                            // maxparts and maxsize options.
                            SmartInspect.Connections = "file(filename=" + Path.Combine(traceDir, "SwyxFastViewer.sil") + ", maxparts=2, maxsize=20480, append=true)";
                        }
                        else if (TracingPipe == "1" && TracingFile == "1")
                        {
                            SmartInspect.Connections = "file(filename=" + Path.Combine(traceDir, "SwyxFastViewer.sil") + ", maxparts=2, maxsize=20480, append=true), tcp(host=\"127.0.0.1\", reconnect=true, reconnect.interval=10)";
                        }

                        //Start logging
                        SmartInspect.Enabled = true;
                    }
                    else
                    {
                        //Stop logging
                        SmartInspect.Enabled = false;
                    }
                }
            }
            catch (Exception e)
            {
                //set logging to default settings
                SmartInspect.Connections = "tcp(host=\"127.0.0.1\", reconnect=true, reconnect.interval=10)";
                // The fallback enables logging even when the registry turned it off.
                SmartInspect.Enabled = true;
                // Logs through the library's SiAuto.Main session, not the FastViewer session.
                Gurock.SmartInspect.SiAuto.Main.LogException("FastViewerResolver::Tracing:Constructor", e);
            }
            finally
            {
                // Release the registry key handle on every path
                softwareKey?.Close();
            }
        }
        #endregion

        #region M e t h o d s
        /// <summary>
        /// Stop TraceClient and release resources
        /// </summary>
        public static void Dispose()
        {
            // Every exception raised during shutdown is swallowed, so Dispose never throws.
            try
            {
                // Dispose session objects
                if (FastViewer != null)
                {
                    // With the field null and the static constructor never running again, further
                    // logging through FastViewer fails with a null reference.
                    FastViewer = null;
                }

                // Shutdown all connections and session objects
                SmartInspect.Dispose();
            }
            catch
            {
                // Nothing to do
            }
        }
        #endregion
    }
}
