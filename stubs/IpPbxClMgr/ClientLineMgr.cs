// Stand-in for the phone client's line manager (IpPbxClMgr), a host program that cannot be had here.
// Its file store is the folder named by IPPBX_FILES (default: IpPbxFiles in the temp path); the
// server names come from IPPBX_SERVER, IPPBX_PRIMARY_SERVER and IPPBX_BACKUP_SERVER (unset: empty).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace IpPbxClMgr
{
    public class ClientLineMgrClass
    {
        public object ClientConfig
        {
            get { return new ClientConfigClass(); }
        }

        public string DispGetCurrentServer
        {
            get { return Environment.GetEnvironmentVariable("IPPBX_SERVER") ?? string.Empty; }
        }

        public string DispAutoDetectionPrimaryServer
        {
            get { return Environment.GetEnvironmentVariable("IPPBX_PRIMARY_SERVER") ?? string.Empty; }
        }

        public string DispAutoDetectionBackupServer
        {
            get { return Environment.GetEnvironmentVariable("IPPBX_BACKUP_SERVER") ?? string.Empty; }
        }
    }

    public interface IClientConfig
    {
        object get_FileList(string searchPattern, int scope, int category);
        string get_FilePath(string fileName, int scope, int category);
    }

    /// <summary>
    /// The client's configuration files, all kept in one folder whatever their scope and category.
    /// </summary>
    public class ClientConfigClass : IClientConfig
    {
        private static string FileStore
        {
            get { return Environment.GetEnvironmentVariable("IPPBX_FILES") ?? Path.Combine(Path.GetTempPath(), "IpPbxFiles"); }
        }

        public object get_FileList(string searchPattern, int scope, int category)
        {
            var files = new FileEntryCollection();
            if (Directory.Exists(FileStore))
                files.AddRange(Directory.GetFiles(FileStore, searchPattern).OrderBy(path => path).Select(path => new FileEntry(Path.GetFileName(path))));
            return files;
        }

        public string get_FilePath(string fileName, int scope, int category)
        {
            return Path.Combine(FileStore, fileName);
        }
    }

    public class FileEntryCollection : List<FileEntry>
    {
    }

    public class FileEntry
    {
        public FileEntry(string name)
        {
            Name = name;
            // The same name always gets the same id.
            using (var md5 = MD5.Create())
                FileID = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name))).ToString("B").ToUpperInvariant();
        }

        public string Name { get; private set; }
        public string FileID { get; private set; }
    }
}
