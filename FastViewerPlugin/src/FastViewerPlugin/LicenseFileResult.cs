using System;
using System.Collections.Generic;
using System.Linq;

namespace FastViewerPlugin
{
    /// <summary>
    /// Licence information read from one server licence file.
    /// </summary>
    public class LicenseFileResult
    {
        #region Private members
        private readonly List<string> _swyxServernames = new List<string>();
        #endregion Private members

        #region Properties
        public string Customer { get; set; }
        public string Comment { get; set; }
        public int ValidLicenseCount { get; set; }

        /// <summary>
        /// A user count of zero or less sets no limit.
        /// </summary>
        public bool IsUnlimited
        {
            get { return ValidLicenseCount <= 0; }
        }

        public string Username { get; private set; }
        public string Password { get; private set; }

        /// <summary>
        /// True when both username and password are given.
        /// </summary>
        public bool UsernamePasswordExists
        {
            get { return !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Adds the server names of a list separated by ';'; blanks are trimmed and empty parts dropped.
        /// </summary>
        /// <param name="swyxServernames">The server names separated by ';'.</param>
        public void AddSwyxServernames(string swyxServernames)
        {
            _swyxServernames.AddRange(swyxServernames.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0));
        }

        /// <summary>
        /// Reads username and password given as 'username;password', split at the first ';'.
        /// </summary>
        /// <param name="usernamePassword">The username and password separated by ';'.</param>
        public void AddUsernamePassword(string usernamePassword)
        {
            if (string.IsNullOrEmpty(usernamePassword))
                return;

            var parts = usernamePassword.Split(new[] { ';' }, 2);
            Username = parts[0];
            Password = parts.Length > 1 ? parts[1] : null;
        }

        /// <summary>
        /// Case-insensitive match of the server name with the licensed server names.
        /// </summary>
        /// <param name="swyxServername">The server name to check.</param>
        /// <returns>True when the licence names the server.</returns>
        public bool IsValidSwyxServername(string swyxServername)
        {
            return _swyxServernames.Any(s => string.Equals(s, swyxServername, StringComparison.InvariantCultureIgnoreCase));
        }
        #endregion Methods
    }
}
