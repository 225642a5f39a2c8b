// Stand-in for the maker's licensing of the Sftp component (LicFileProSFTP), which can't be had.
// It always refuses: no key or licence file is accepted, and nothing passes the check.
using System.ComponentModel;

namespace ComponentPro.Net
{
    public static class LicFileProSFTP
    {
        public static void CheckLicense()
        {
            throw new LicenseException(null, null, "The Sftp component is not licensed: the maker's licensing is not available.");
        }
    }
}
