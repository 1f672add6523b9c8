/*
 * Carries one client configuration file's ID, name and path, as produced by GetLicenseFilePaths.
 */
namespace LicenseUtils.Client
{
    public class ClientConfigFileInfo
    {
        public string FileId { get; set; }
        public string Filename { get; set; }
        public string FilePath { get; set; }
    }
}
