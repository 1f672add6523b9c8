/*
 * Shared mutable state for the resolver and the CDS code. It holds the paths and file versions of
 * client libraries, the SwyxVersion values derived from them, the product name and version, and
 * the folder that receives the generated and copied assemblies.
 */
using System.IO;
using System.Reflection;

namespace LicenseUtils.Client
{
	public static class SwyxWareVersion
	{
		public static System.Version IpPbxServerFileVersion;
		public static System.Version IpPbxClientFileVersion;
		public static string IpPbxSrv = string.Empty; //path + filename
		public static string IpPbxCDSClientLib = string.Empty;
		public static string IpPbxCDSClientLibXmlSerializers = string.Empty;
		public static string IpPbxCDSSharedLib = string.Empty;
		public static string IpPbxClMgr = string.Empty;
		public static SwyxVersion IpPbxServerVersion = SwyxVersion.Unknown;
		public static SwyxVersion IpPbxClientVersion = SwyxVersion.Unknown;
		public static string SwyxProductName = string.Empty;
		public static string SwyxProductVersion = string.Empty;
		/// <summary>
		/// Computed once, on first use of the class, from the location of the assembly that
		/// contains this code.
		/// </summary>
		public static string ExecutingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
	}
}
