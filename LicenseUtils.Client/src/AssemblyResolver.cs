/*
 * Makes the telephony client's assemblies loadable from this assembly's folder. It hooks the app
 * domain's resolve events and finds the registered client line manager's type library. It builds a
 * strong-named interop assembly from that library and copies the CDS client libraries alongside it
 * when their file versions differ. InitAssemblyResolution is the single entry point, and
 * LicenseProvider's static constructor calls it so the handlers exist before that class runs.
 * SwyxWareVersion's static fields carry state between the steps: ResolveClientPaths fills them,
 * CopyAndCreateAssemblies writes files into ExecutingAssemblyPath, and ResolveException later
 * loads those files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace LicenseUtils.Client
{
    public static class AssemblyResolver
    {
        #region COM Client

        /// <summary>
        /// Sink handed to the type library converter: it returns null for every referenced type
        /// library and discards every importer event.
        /// </summary>
        private class InnerSink : ITypeLibImporterNotifySink
        {
            Assembly ITypeLibImporterNotifySink.ResolveRef(object typeLib)
            {
                return null;
            }
            void ITypeLibImporterNotifySink.ReportEvent(ImporterEventKind eventKind, int eventCode, string eventMsg)
            {
            }
        }

        /// <summary>
        /// Loads a type library from a file, and REGKIND decides whether it is also registered. The
        /// return is void with the default PreserveSig, so a failing HRESULT is dropped and shows
        /// only as a null TypeLib, which the caller checks.
        /// </summary>
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void LoadTypeLibEx(String strTypeLibName, REGKIND regKind, out System.Runtime.InteropServices.ComTypes.ITypeLib TypeLib);

        /// <summary>
        /// Looks up the file path of a registered type library by GUID, major and minor version and
        /// locale. PreserveSig = false turns a failing HRESULT into an exception. The path comes
        /// back as a BSTR that may carry a trailing null character.
        /// </summary>
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string QueryPathOfRegTypeLib(
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid guid,
            [In, MarshalAs(UnmanagedType.U2)] short wVerMajor,
            [In, MarshalAs(UnmanagedType.U2)] short wVerMinor,
            [In, MarshalAs(UnmanagedType.U4)] int lcid);
        #endregion

        #region Assembly resolution

        /// <summary>
        /// Attaches one shared handler to the assembly, resource, reflection-only and type resolve
        /// events, and logs what is already loaded. It then fills the paths and writes the local
        /// files. The handlers test File.Exists only when they run, so a request arriving after the
        /// files are written finds them. Calling this twice attaches every handler twice.
        /// </summary>
        public static void InitAssemblyResolution()
        {
            Tracing.FastViewer.EnterMethod(Gurock.SmartInspect.Level.Message, "InitAssemblyResolution");
            AppDomain.CurrentDomain.AssemblyResolve += ResolveException;
            AppDomain.CurrentDomain.ResourceResolve += ResolveException;
            // The reflection-only context takes only assemblies loaded into it, so the handler's
            // result is loaded again from its file in that context.
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += (sender, e) => ResolveException(sender, e) is Assembly assembly ? Assembly.ReflectionOnlyLoadFrom(assembly.Location) : null;
            AppDomain.CurrentDomain.TypeResolve += ResolveException;
            AppDomain.CurrentDomain.UnhandledException += Tracing.FastViewer.UnhandledExceptionHandler;                    
            Tracing.FastViewer.LogCollection("Loaded Assemblies", AppDomain.CurrentDomain.GetAssemblies());
            // Must run before CopyAndCreateAssemblies, because it sets IpPbxClMgr and the file
            // version stamped on the generated assembly.
            ResolveClientPaths();
            CopyAndCreateAssemblies();
            Tracing.FastViewer.LeaveMethod(Gurock.SmartInspect.Level.Message, "InitAssemblyResolution");            
        }

        /// <summary>
        /// Matches the requested name against known simple names and loads the file of that name
        /// from ExecutingAssemblyPath, not from the source path it tests. A name that matches
        /// nothing returns null, letting the runtime go on with its own failure handling.
        /// </summary>
        private static Assembly ResolveException(object Sender, ResolveEventArgs e)
        {
            Tracing.FastViewer.EnterMethod(Gurock.SmartInspect.Level.Message, "ResolveException");
            Assembly returnValue = null;
            Tracing.FastViewer.LogString("e.Name", e.Name);
            try
            {
                // The trailing comma pins the match to the exact simple name. For example,
                // "IpPbxCDSClientLib," does not match "IpPbxCDSClientLib.XmlSerializers,
                // Version=..." because a dot follows there.
                if (e.Name.StartsWith("IpPbxSrv,") && File.Exists(SwyxWareVersion.IpPbxSrv))
                {
                    returnValue = Assembly.LoadFrom(Path.Combine(SwyxWareVersion.ExecutingAssemblyPath, "IpPbxSrv.dll"));
                }
                else if (e.Name.StartsWith("IpPbxClMgr,") && File.Exists(SwyxWareVersion.IpPbxClMgr))
                {
                    returnValue = Assembly.LoadFrom(Path.Combine(SwyxWareVersion.ExecutingAssemblyPath, "IpPbxClMgr.dll"));
                }
                else if (e.Name.StartsWith("IpPbxCDSClientLib.XmlSerializers,") && File.Exists(SwyxWareVersion.IpPbxCDSClientLibXmlSerializers))
                {
                    returnValue = Assembly.LoadFrom(Path.Combine(SwyxWareVersion.ExecutingAssemblyPath, "IpPbxCDSClientLib.XmlSerializers.dll"));
                }
                else if (e.Name.StartsWith("IpPbxCDSClientLib,") && File.Exists(SwyxWareVersion.IpPbxCDSClientLib))
                {
                    returnValue = Assembly.LoadFrom(Path.Combine(SwyxWareVersion.ExecutingAssemblyPath, "IpPbxCDSClientLib.dll"));
                }
                else if (e.Name.StartsWith("IpPbxCDSSharedLib,") && File.Exists(SwyxWareVersion.IpPbxCDSSharedLib))
                {
                    returnValue = Assembly.LoadFrom(Path.Combine(SwyxWareVersion.ExecutingAssemblyPath, "IpPbxCDSSharedLib.dll"));
                }
            }
            catch(Exception exception)
            {
                Tracing.FastViewer.LogException(exception);
                Tracing.FastViewer.LeaveMethod(Gurock.SmartInspect.Level.Message, "ResolveException");
                return null;
            }
            Tracing.FastViewer.LogObject("Assembly", returnValue);            
            Tracing.FastViewer.LeaveMethod(Gurock.SmartInspect.Level.Message, "ResolveException");            
            return returnValue;
        }

        /// <summary>
        /// Reads the line manager's type library path from the registry only when its ProgID is
        /// registered, then derives the client version and the CDS library paths from that file.
        /// Any lookup failure is swallowed and leaves IpPbxClMgr unchanged, empty by default, and
        /// File.Exists on an empty path is false, so the rest does nothing.
        /// </summary>
        private static void ResolveClientPaths()
        {
            Tracing.FastViewer.EnterMethod(Gurock.SmartInspect.Level.Message, "ResolveClientPaths");
            try
            {
                if (Type.GetTypeFromProgID("CLMgr.ClientLineMgr", false) != null)
                {
                    string path = QueryPathOfRegTypeLib(new Guid("{F8E552F7-4C00-11D3-80BC-00105A653379}"), 2, 0, 0);
                    SwyxWareVersion.IpPbxClMgr = path.TrimEnd('\0');
                }
            }
            catch { }

            if (File.Exists(SwyxWareVersion.IpPbxClMgr))
            {
                // new Version throws if FileVersion is null or not a dotted number, and this line
                // is outside the try, so such a file makes InitAssemblyResolution throw.
                SwyxWareVersion.IpPbxClientFileVersion = new Version(FileVersionInfo.GetVersionInfo(SwyxWareVersion.IpPbxClMgr).FileVersion);
                if (SwyxWareVersion.IpPbxClientFileVersion > new Version(6, 12)) SwyxWareVersion.IpPbxClientVersion = SwyxVersion.Version6;
                if (SwyxWareVersion.IpPbxClientFileVersion > new Version(7, 00)) SwyxWareVersion.IpPbxClientVersion = SwyxVersion.Version7;
                if (SwyxWareVersion.IpPbxClientFileVersion > new Version(8, 00)) SwyxWareVersion.IpPbxClientVersion = SwyxVersion.Version8;
                if (SwyxWareVersion.IpPbxClientFileVersion > new Version(9, 00)) SwyxWareVersion.IpPbxClientVersion = SwyxVersion.Version9;

                // Only empty paths are filled, so a value set beforehand is kept. The defaults
                // place both CDS files in the line manager's folder.
                if (string.IsNullOrEmpty(SwyxWareVersion.IpPbxCDSClientLib))
                {
                    SwyxWareVersion.IpPbxCDSClientLib = Path.Combine(Path.GetDirectoryName(SwyxWareVersion.IpPbxClMgr), "IpPbxCDSClientLib.dll");
                }
                if (string.IsNullOrEmpty(SwyxWareVersion.IpPbxCDSClientLibXmlSerializers))
                {
                    SwyxWareVersion.IpPbxCDSClientLibXmlSerializers = Path.Combine(Path.GetDirectoryName(SwyxWareVersion.IpPbxClMgr), "IpPbxCDSClientLib.XmlSerializers.dll");
                }                
            }
            Tracing.FastViewer.LeaveMethod(Gurock.SmartInspect.Level.Message, "ResolveClientPaths");            
        }

        /// <summary>
        /// Writes into ExecutingAssemblyPath the files ResolveException loads: an interop assembly
        /// generated from the line manager's type library, and copies of three CDS libraries. Each
        /// step is skipped when its source path does not exist.
        /// </summary>
        private static void CopyAndCreateAssemblies()
        {
            Tracing.FastViewer.EnterMethod(Gurock.SmartInspect.Level.Message, "CopyAndCreateAssemblies");
            Tracing.FastViewer.LogString("SwyxWareVersion.IpPbxClMgr", SwyxWareVersion.IpPbxClMgr);
            Tracing.FastViewer.LogString("SwyxWareVersion.ExecutingAssemblyPath", SwyxWareVersion.ExecutingAssemblyPath);
            if (File.Exists(SwyxWareVersion.IpPbxClMgr))
            {
                System.Runtime.InteropServices.ComTypes.ITypeLib typeLib;
                LoadTypeLibEx(SwyxWareVersion.IpPbxClMgr, REGKIND.REGKIND_NONE, out typeLib);
                if (typeLib != null)
                {
                    TypeLibConverter Conv = new TypeLibConverter();
                    // Builds a dynamic assembly named IpPbxClMgr. It is signed with the key pair
                    // from the _valdaNo resource and carries the client file version, which
                    // ResolveClientPaths set because it tested the same path. The flags request
                    // reflection-only loading and x86 import.
                    AssemblyBuilder Asm = Conv.ConvertTypeLibToAssembly(
                        typeLib,
                        Path.Combine(SwyxWareVersion.ExecutingAssemblyPath, "IpPbxClMgr.dll"),
                        TypeLibImporterFlags.ReflectionOnlyLoading | TypeLibImporterFlags.ImportAsX86,
                        new InnerSink(),
                        null,
                        new StrongNameKeyPair(Resource._valdaNo),
                        "IpPbxClMgr",
                        SwyxWareVersion.IpPbxClientFileVersion);
                    // Save gets only a file name, and the directory comes from the target path
                    // passed to the converter.
                    Asm.Save("IpPbxClMgr.dll");
                }
            }
            if (File.Exists(SwyxWareVersion.IpPbxCDSClientLibXmlSerializers))
            {
                string dllDestinationPath = Path.Combine(SwyxWareVersion.ExecutingAssemblyPath, "IpPbxCDSClientLib.XmlSerializers.dll");
                // Copies whenever the versions differ in either direction, so an older source also
                // replaces a newer local copy. A missing destination counts as 0.0, which differs
                // from any real file version.
                Version dllFileVersion = new Version(FileVersionInfo.GetVersionInfo(SwyxWareVersion.IpPbxCDSClientLibXmlSerializers).FileVersion);
                Version dllExisitingFileVersion = File.Exists(dllDestinationPath) ? new Version(FileVersionInfo.GetVersionInfo(dllDestinationPath).FileVersion) : new Version(0, 0);
                if (dllFileVersion != dllExisitingFileVersion)
                {
                    File.Copy(SwyxWareVersion.IpPbxCDSClientLibXmlSerializers, dllDestinationPath, true);
                }
            }
            if (File.Exists(SwyxWareVersion.IpPbxCDSClientLib))
            {
                string dllDestinationPath = Path.Combine(SwyxWareVersion.ExecutingAssemblyPath, "IpPbxCDSClientLib.dll");
                Version dllFileVersion = new Version(FileVersionInfo.GetVersionInfo(SwyxWareVersion.IpPbxCDSClientLib).FileVersion);
                Version dllExisitingFileVersion = File.Exists(dllDestinationPath) ? new Version(FileVersionInfo.GetVersionInfo(dllDestinationPath).FileVersion) : new Version(0, 0);
                if (dllFileVersion != dllExisitingFileVersion)
                {
                    File.Copy(SwyxWareVersion.IpPbxCDSClientLib, dllDestinationPath, true);
                }
            }
            // No method here sets IpPbxCDSSharedLib; at its empty default File.Exists is false and
            // this block is skipped.
            if (File.Exists(SwyxWareVersion.IpPbxCDSSharedLib))
            {
                string dllDestinationPath = Path.Combine(SwyxWareVersion.ExecutingAssemblyPath, "IpPbxCDSSharedLib.dll");
                Version dllFileVersion = new Version(FileVersionInfo.GetVersionInfo(SwyxWareVersion.IpPbxCDSSharedLib).FileVersion);
                Version dllExisitingFileVersion = File.Exists(dllDestinationPath) ? new Version(FileVersionInfo.GetVersionInfo(dllDestinationPath).FileVersion) : new Version(0, 0);
                if (dllFileVersion != dllExisitingFileVersion)
                {
                    File.Copy(SwyxWareVersion.IpPbxCDSSharedLib, dllDestinationPath, true);
                }
            }
            Tracing.FastViewer.LeaveMethod(Gurock.SmartInspect.Level.Message, "CopyAndCreateAssemblies");            
        }

        /// <summary>
        /// Mirrors oleaut32's REGKIND values for LoadTypeLibEx; REGKIND_NONE loads without
        /// registering.
        /// </summary>
        private enum REGKIND
        {
            REGKIND_DEFAULT = 0,
            REGKIND_REGISTER = 1,
            REGKIND_NONE = 2
        }

        #endregion
    }
}
