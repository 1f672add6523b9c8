/* Stand-in for the native licence library sevlock.dll, which cannot be had here.
 * Only the functions that LicenseInfo calls. It always refuses and holds no licence:
 * Init fails, no key file is read, there is no install date and no user data. */

int Init(const char *userName, const char *organization, const char *licenseKey) { return 0; }

const char *VerifyDLL(void) { return ""; }

int StartUp(const char *appId) { return 0; }

int ReadKeyFile(const char *file, int deleteFile) { return 0; }

/* 2: invalid init call */
int LastErrorCode(void) { return 2; }

const char *GetUserData(int data) { return ""; }

const char *InstallDate(void) { return ""; }

int SetExpired(int expired) { return 0; }

int RemoveData(int option) { return 0; }
