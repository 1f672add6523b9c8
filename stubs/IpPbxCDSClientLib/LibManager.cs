// Stand-in for the PBX server's configuration service client (IpPbxCDSClientLib), a host program
// that cannot be had here. A LibManager whose WSBaseUrl is empty reaches no server, so its facade
// calls throw. Files added through FilesFacade go into the phone client stand-in's file store: the
// folder named by IPPBX_FILES (default: IpPbxFiles in the temp path).
using System;
using System.IO;
using System.Linq;
using SWConfigDataClientLib.Proxies.Admin;
using SWConfigDataClientLib.Proxies.Files;
using SWConfigDataClientLib.Proxies.IppbxServer;
using SWConfigDataClientLib.Proxies.PhoneClient;

namespace SWConfigDataClientLib
{
    public class SProxyObject
    {
        public enum AuthenticationMode
        {
            WindowsAuthentication,
            UsernamePassword
        }

        public enum BaseProtocol
        {
            http,
            https
        }
    }

    /// <summary>
    /// A connection to the configuration service of the server named by WSBaseUrl.
    /// </summary>
    public class LibManager
    {
        public SProxyObject.AuthenticationMode AuthenticationMode { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public SProxyObject.BaseProtocol BaseProtocol { get; set; }
        public string WSBaseUrl { get; set; }
        public bool DataPollingEnabled { get; set; }
        public int DBPollingInterval { get; set; }

        public AdminFacade GetAdminFacade()
        {
            Connect();
            return new AdminFacade(Username);
        }

        public object[] GetUserPhoneBookEnum()
        {
            Connect();
            return new object[0];
        }

        public PhoneClientFacade GetPhoneClientFacade()
        {
            Connect();
            return new PhoneClientFacade();
        }

        public IppbxServerFacade GetIppbxServerFacade()
        {
            Connect();
            return new IppbxServerFacade();
        }

        public FilesFacade GetFilesFacade()
        {
            Connect();
            return new FilesFacade();
        }

        private void Connect()
        {
            if (string.IsNullOrEmpty(WSBaseUrl))
                throw new InvalidOperationException("No configuration server to connect to.");
        }
    }
}

namespace SWConfigDataClientLib.Proxies.Admin
{
    public class ProductInfo
    {
        public string m_sProdName;
        public string m_sProdVersion;
    }

    public class AdminFacade
    {
        private readonly string _username;

        internal AdminFacade(string username)
        {
            _username = username ?? string.Empty;
        }

        /// <summary>
        /// The same user name always gets the same id.
        /// </summary>
        public int GetCurrentUserID()
        {
            return _username.Aggregate(17, (id, c) => unchecked(id * 31 + c)) & int.MaxValue;
        }

        /// <summary>
        /// Reports this stand-in's own name and version.
        /// </summary>
        public ProductInfo GetProductInfo(out int productType)
        {
            productType = 0;
            var name = typeof(AdminFacade).Assembly.GetName();
            return new ProductInfo { m_sProdName = name.Name, m_sProdVersion = name.Version.ToString() };
        }
    }
}

namespace SWConfigDataClientLib.Proxies.Files
{
    public enum FileScope
    {
        USER,
        GLOBAL
    }

    public enum PreDefinedFileCategory
    {
        LICENCE
    }

    public class FilesFacade
    {
        /// <summary>
        /// Stores the content under the file name; scope, category and the other settings are not kept.
        /// </summary>
        public void AddIpPbxFile(string fileName, FileScope scope, PreDefinedFileCategory category, int ownerId, bool isDefault, bool isReadOnly, string description, bool isHidden, bool isSystem, string culture, byte[] content, bool overwrite)
        {
            string fileStore = Environment.GetEnvironmentVariable("IPPBX_FILES") ?? Path.Combine(Path.GetTempPath(), "IpPbxFiles");
            Directory.CreateDirectory(fileStore);
            File.WriteAllBytes(Path.Combine(fileStore, fileName), content);
        }
    }
}

namespace SWConfigDataClientLib.Proxies.IppbxServer
{
    public class IppbxServerFacade
    {
    }
}

namespace SWConfigDataClientLib.Proxies.PhoneClient
{
    public class PhoneClientFacade
    {
    }
}

namespace SWConfigDataClientLib.Proxies.GlobalConfig
{
    public class GlobalConfigEntry
    {
    }

    public class GlobalConfigItems
    {
    }
}
