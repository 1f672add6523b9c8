/*
 * Decides the plugin's license state through a native licensing library. CheckLicense first
 * initialises and verifies the library. It then finds server license files and has
 * ValidateLicenseFiles keep those with a parseable user count and a matching connected server
 * name. The summed seat count is compared with the number of client license files found. With
 * seats free, it writes a per-machine client file to the temp folder and uploads it using
 * credentials from the first valid license; with no valid server license it falls back to an
 * evaluation period measured from the library's install date, which GetEvaluationDaysLeft also
 * reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using static LicenseUtils.Client.Tracing;
using LicenseUtils.Client;

namespace FastViewerPlugin
{
    public static class LicenseInfo
    {
        #region Private constants
        /// <summary>
        /// Wildcard patterns handed to LicenseProvider.GetLicenseFilePaths; the client pattern also
        /// matches the per-machine file name built when a client file is uploaded.
        /// </summary>
        private const string _clientLicenseFileSearchpattern = "valdaNo FastViewer Addin for SwyxIt Client*.dat";
        private const string _serverLicenseFileSearchpattern = "valdaNo FastViewer AddIn for SwyxIt!*.dat";
        #endregion Private constants

        #region Internal methods
        #region DllImports
        /// <summary>
        /// Native entry points; in the code below an int result of 0 is treated as failure, and
        /// IntPtr results are read as ANSI strings through Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("sevlock.dll")]
        private static extern int Init(string UserName, string Organization, string LicenseKey);
        [DllImport("sevlock.dll")]
        private static extern IntPtr VerifyDLL();
        [DllImport("sevlock.dll")]
        private static extern int SetDataFile(string Filename);
        [DllImport("sevlock.dll")]
        private static extern int SetUserData(int index, string value);
        [DllImport("sevlock.dll")]
        private static extern int StartUp(string AppID);
        [DllImport("sevlock.dll")]
        private static extern IntPtr AppID();
        [DllImport("sevlock.dll")]
        private static extern IntPtr InstallDate();
        [DllImport("sevlock.dll")]
        private static extern int IsRegistered();
        [DllImport("sevlock.dll")]
        private static extern int SetExpired(int Expired);
        [DllImport("sevlock.dll")]
        private static extern IntPtr GetUserData(int Data);
        [DllImport("sevlock.dll")]
        private static extern int LastErrorCode();
        [DllImport("sevlock.dll")]
        private static extern int ReadKeyFile(string File, int DeleteFile);
        [DllImport("sevlock.dll")]
        private static extern int CheckKey(string Key);
        
        [DllImport("sevlock.dll")]
        private static extern IntPtr VolumeSerialNumber(string sDriveLetter);
        [DllImport("sevlock.dll")]
        private static extern int RemoveData(int Option);
        #endregion DllImports

        #region CheckLicense
        /// <summary>
        /// Check license based on application name.
        /// </summary>
        /// <param name="applicationName">The application name.</param>
        /// <param name="evaluationPeriod">The evaluation period in days.</param>
        /// <returns>The determined license type.</returns>
        public static LicenseType CheckLicense(string applicationName, int evaluationPeriod)
        {
        	bool licenseFileIsValid = false;

            FastViewer.LogMessage("Checking license for: {0}", applicationName);

			// Returns Invalid when initialisation yields 0 or the verification string differs from
			// the expected one; the || short-circuits, so VerifyDLL is only called after a
			// successful Init.
			if (Init("valdaNo GmbH", "", "LICENSE-KEY-PLACEHOLDER") == 0 || Marshal.PtrToStringAnsi(VerifyDLL()) != "VERIFY-CODE-PLACEHOLDER")
			{
				FastViewer.LogMessage("License dll could not be initialized");
				return LicenseType.Invalid;
			}

			// Sets the application id before any key file is read; the library reports a missing
			// application id as error code 3 in ValidateLicenseFiles.
			StartUp(applicationName);
			// read license file paths
			var licenseFilePaths = LicenseProvider.GetLicenseFilePaths(_serverLicenseFileSearchpattern).ToList();
			var licenseResults = new List<LicenseFileResult>();
			if (licenseFilePaths.Count > 0)
			{
				var connectedSwyxServername = LicenseProvider.GetCurrentConnectedSwyxServername();
				// ToList forces the lazy ValidateLicenseFiles iterator here, so every server file
				// is read through the native library at this point, after StartUp.
				licenseResults = ValidateLicenseFiles(licenseFilePaths.Select(f => f.FilePath).ToList(), connectedSwyxServername).ToList();
				if (licenseResults.Count > 0)
					licenseFileIsValid = true;
			}

			if (licenseFileIsValid)
			{
				FastViewer.LogMessage("License serial number exists and license is registered.");

				var clientLicenseFilePaths = LicenseProvider.GetLicenseFilePaths(_clientLicenseFileSearchpattern).ToList();
				FastViewer.LogArray("clientLicenseFilePaths", clientLicenseFilePaths);
				// Unlimited licenses add nothing to the seat total. For example, valid files with
				// counts 5 and 3 give 8; if every valid file is unlimited or has count 0, the
				// total is 0 and Standard is returned without any seat check.
				var maxLicenseCount = licenseResults.Where(l => !l.IsUnlimited).Sum(l => l.ValidLicenseCount);
				var licenseFilePathsCount = clientLicenseFilePaths.Count;
				FastViewer.LogInt("maxLicenseCount", maxLicenseCount);
				FastViewer.LogInt("licenseFilePathsCount", licenseFilePathsCount);

				if (maxLicenseCount == 0)
					return LicenseType.Standard;

				// With 8 seats: 9 client files is over capacity, 8 means full unless this machine
				// already owns one of them, and 6 leaves 2 free and triggers an upload for this
				// machine.
				if (licenseFilePathsCount > maxLicenseCount)
				{
					return LicenseType.MaxCountReached;
				}
				else if (licenseFilePathsCount == maxLicenseCount)
				{
					// check if current client is listed in clientLicenseFilePaths
					var clientName = Environment.MachineName;
					// Matching is by substring of the file name, so a machine name contained in
					// another machine's file name also counts as already licensed.
					var currentClientLicenseFilePath = clientLicenseFilePaths.Where(l => l.Filename.Contains(clientName)).ToList();
					FastViewer.LogCollection("currentClientLicenseFilePath", currentClientLicenseFilePath);
					if (!currentClientLicenseFilePath.Any())
					{
						FastViewer.LogMessage("Max license count reached. No license for current client (' " + clientName + "') found.");
						return LicenseType.MaxCountReached;
					}
					else
					{
						FastViewer.LogMessage("Max license count reached. But license for current client (' " + clientName + "') was found.");
					}
				}
				else if (licenseFilePathsCount < maxLicenseCount)
				{
					FastViewer.LogMessage("Still license slot available (" + (maxLicenseCount - licenseFilePathsCount) + " free)");
					//upload client license
					var clientKeyFilename = string.Format("valdaNo FastViewer Addin for SwyxIt Client-{0}.dat", Environment.MachineName);
					// The temp file holds only a generation stamp; its bytes are read back below
					// and uploaded as this machine's client license.
					var clientKeyFilePath = Path.Combine(Path.GetTempPath(), clientKeyFilename);
					FastViewer.LogString("clientLicenseFilename", clientKeyFilename);
					FastViewer.LogString("clientLicenseFilePath", clientKeyFilePath);
					File.WriteAllText(clientKeyFilePath, string.Format("Generated on {0}", DateTime.UtcNow.ToLongDateString()));
					// Any exception while reading credentials, reading the temp file or uploading
					// turns the result into InvalidUserForLicenseUpload instead of Standard.
					try
					{
						// get username and password from valid license file
						var userName = licenseResults.First().Username;
						// Credentials come from the first valid server license; empty values fall
						// back to a fixed default below.
						var passwort = licenseResults.First().Password;
						if (string.IsNullOrEmpty(userName))
						{
							FastViewer.LogWarning("Username not specified in license file. Using default username 'valdaNo'");
							userName = "valdaNo";
						}

						if (string.IsNullOrEmpty(passwort))
						{
							FastViewer.LogWarning("Password not specified in license file. Using default password 'valdaNo'");
							passwort = "valdaNo";
						}

						var clientKeyFileBits = File.ReadAllBytes(clientKeyFilePath);
						LicenseProvider.UploadClientLicenseFile(clientKeyFilePath, clientKeyFilename, clientKeyFileBits, userName, passwort);
					}
					catch (Exception ex)
					{
						FastViewer.LogException(ex);
						return LicenseType.InvalidUserForLicenseUpload;
					}
				}

				// Reached after a successful upload or when this machine already holds a file in a
				// full pool; clears the library's expired flag before returning Standard.
				SetExpired(0);
				return LicenseType.Standard;
			}

			// evaluation license
			DateTime dtInst;
			// The install date arrives from the library as text in German day-first form,
			// day.month.year hours:minutes, and is parsed with that exact pattern.
			if (DateTime.TryParseExact(Marshal.PtrToStringAnsi(InstallDate()), "dd.MM.yyyy HH:mm", new CultureInfo("de-DE"), DateTimeStyles.None, out dtInst))
			{
				DateTime t = DateTime.Now;
				TimeSpan ts = t.Subtract(dtInst);
				// Elapsed days are truncated before comparing: with a 30-day period, 30.9 days
				// elapsed counts as 30 and stays in evaluation, while 31.0 days expires.
				if ((int)ts.TotalDays > evaluationPeriod)
				{
					FastViewer.LogMessage("License evaluation period is over...");

					// On expiry the library is asked to remove data with option 0 and is marked
					// expired before Expired is returned.
					RemoveData(0);
					SetExpired(1);

					return LicenseType.Expired;
				}
			}
			// Uses the same truncation as the check above, e.g. a period of 30 with 10.5 days
			// elapsed logs 20 days left.
			FastViewer.LogMessage("Evaluation period. {0} days left", evaluationPeriod - (int)DateTime.Now.Subtract(dtInst).TotalDays);
			return LicenseType.Evaluation;
        }
        #endregion CheckLicense

        #region ValidateLicenseFiles
        /// <summary>
        /// Determines the valid license files.
        /// </summary>
        /// <param name="licenseFiles">The license files to scan for a valid license.</param>
        /// <param name="connectedSwyxServername">THe connected Swyx-Servername.</param>
        /// <returns>FileResult with license information for every valid license file.</returns>
        private static IEnumerable<LicenseFileResult> ValidateLicenseFiles(List<string> licenseFiles, string connectedSwyxServername)
        {
            // Lazy iterator: nothing below runs until the caller enumerates, and LeaveMethod is
            // logged only when enumeration runs to the end.
            FastViewer.EnterMethod("ValidateLicenseFiles");
            FastViewer.LogCollection("licenseFiles", licenseFiles);
            FastViewer.LogString("connectedSwyxServername", connectedSwyxServername);

            foreach (string file in licenseFiles)
            {
                string licenseFile = file;
                // Passes 0 for the DeleteFile parameter; a result of 0 means the file could not be
                // read, and LastErrorCode then gives the reason that is logged.
                int result = ReadKeyFile(licenseFile, 0);
                FastViewer.LogMessage("ReadKeyFile() with license file '" + licenseFile + "' -- result = " + result);
                if (result == 0)
                {
                    FastViewer.LogMessage("Error reading license file");
                    switch (LastErrorCode())
                    {
                        case 1: FastViewer.LogMessage("Additional information: invalid data on init call"); break;
                        case 2: FastViewer.LogMessage("Additional information: invalid init call"); break;
                        case 3: FastViewer.LogMessage("Additional information: no application id set"); break;
                        case 4: FastViewer.LogMessage("Additional information: no or invalid user data"); break;
                        case 5: FastViewer.LogMessage("Additional information: invalid data on init call"); break;
                        case 6: FastViewer.LogMessage("Additional information: invalid data on init call"); break;
                        case 7: FastViewer.LogMessage("Additional information: system date has been changed"); break;
                        case 8: FastViewer.LogMessage("Additional information: cannot call reset because maxstart already reached"); break;
                        case 9: FastViewer.LogMessage("Additional information: license file not found"); break;
                        case 10: FastViewer.LogMessage("Additional information: license file contains invalid data"); break;
                        default: FastViewer.LogMessage("Additional information: unknown error"); break;
                    }
                    continue; //file is not registered
                }

                // read customer and comment
                string customer = Marshal.PtrToStringAnsi(GetUserData(0));
                string userAnzahl = Marshal.PtrToStringAnsi(GetUserData(1));
                var swyxServernames = Marshal.PtrToStringAnsi(GetUserData(5));
                string comment = Marshal.PtrToStringAnsi(GetUserData(3));
                string usernamePassword = Marshal.PtrToStringAnsi(GetUserData(2));
                // Slots read above: 0 customer, 1 user count, 2 combined username and password, 3
                // comment, 5 server name list; slot 4 is only logged.
                FastViewer.LogMessage("License serial number exists and license is registered.");
                FastViewer.LogString("GetUserData(0)", customer);
                FastViewer.LogString("GetUserData(1)", userAnzahl);
                // Logs *** whenever the credential slot holds text, so only an empty or null value
                // is written as is.
                FastViewer.LogString("GetUserData(2)", string.IsNullOrEmpty(usernamePassword) ? usernamePassword : "***");
                FastViewer.LogString("GetUserData(3)", comment);
                FastViewer.LogString("GetUserData(4)", Marshal.PtrToStringAnsi(GetUserData(4)));
                FastViewer.LogString("GetUserData(5)", swyxServernames);

                // valid user count required
                int validLicenseCount;
                // A missing or non-numeric user count drops the file; a parsed 0 is kept and adds
                // no seats.
                if (!int.TryParse(userAnzahl, out validLicenseCount))
                {
                    FastViewer.LogWarning("UserCount not found in license!");
                    FastViewer.LogSeparator();
                    continue;
                }

                // Swyx-Servernames should exist
                if (string.IsNullOrEmpty(swyxServernames))
                {
                    FastViewer.LogWarning("Swyx-Servernames not found in license!");
                    FastViewer.LogSeparator();
                    continue;
                }

                // create license result
                var licenseFileResult = new LicenseFileResult()
                {
                    Customer = customer,
                    Comment = comment,
                    ValidLicenseCount = validLicenseCount,
                };

                // validate Swyx-Servernames and username/password
                licenseFileResult.AddSwyxServernames(swyxServernames);
                // The raw server-name and credential slot strings are handed to the result object
                // before its server-name check and credential flag are read.
                licenseFileResult.AddUsernamePassword(usernamePassword);

                // check Swyx-Servernames
                if (!licenseFileResult.IsValidSwyxServername(connectedSwyxServername))
                {
                    // A file that does not accept the connected server is skipped, so only files
                    // for that server contribute seats.
                    FastViewer.LogWarning("Connected Swyx-Server is not valid for current license!");
                    FastViewer.LogSeparator();
                    continue;
                }

                // username and password are optional nowadays!
                if (!licenseFileResult.UsernamePasswordExists)
                {
                    // Missing credentials only produce a warning; the file still counts, and an
                    // upload later uses the default credentials.
                    FastViewer.LogWarning("Username and password not specified in license file!");
                }

                FastViewer.LogSeparator();
                yield return licenseFileResult;
            }
            FastViewer.LeaveMethod("ValidateLicenseFiles");
        }
        #endregion ValidateLicenseFiles

        #region GetEvaluationDaysLeft
        /// <summary>
        /// Gets the evaluation days left.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public static int GetEvaluationDaysLeft(int evaluationPeriod)
        {
            DateTime dtInst;
            // Returns 0 when the install date cannot be parsed; otherwise the value goes negative
            // once the period is exceeded, e.g. period 30 with 35.2 days elapsed gives -5.
            if (DateTime.TryParseExact(Marshal.PtrToStringAnsi(InstallDate()), "dd.MM.yyyy HH:mm", new CultureInfo("de-DE"), DateTimeStyles.None, out dtInst))
            {
                return evaluationPeriod - (int)DateTime.Now.Subtract(dtInst).TotalDays;
            }

            return 0;
        }
        #endregion GetEvaluationDaysLeft
        #endregion Internal methods
    }
}
