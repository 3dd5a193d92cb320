// Stand-in for the licensing entry points of the commercial SecureBlackbox library (not the vendor's code).
// The runtime licence value is kept as given; this stand-in has no licensing of its own and judges nothing.
namespace SBUtils
{
    public static class __Global
    {
        public static string LicenseKey { get; private set; }

        public static void SetLicenseKey(string key)
        {
            LicenseKey = key;
        }
    }
}

namespace SBLicenseManager
{
    public class TElSBLicenseManager
    {
        public string RuntimeLicense { get; set; }
    }
}
