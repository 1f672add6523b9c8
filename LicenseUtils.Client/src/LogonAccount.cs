/*
 * Pairs a user name and a password as plain settable strings.
 */
namespace LicenseUtils.Client
{
    public class LogonAccount
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
