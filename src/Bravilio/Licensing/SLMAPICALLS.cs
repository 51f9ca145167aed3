using System.Runtime.InteropServices;
using System.Text;

namespace Bravilio.Licensing
{
    /// <summary>
    /// Entry points of the Sentinel LM client library (lsapiw32.dll on Windows, liblsapiw32.so
    /// elsewhere), declared in the form LicenseManager and Updater call them.
    /// </summary>
    public class SLMAPICALLS
    {
        private const string Library = "lsapiw32";

        /// <summary>
        /// Passed by reference with every request and renewal; no field is read here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CHALLENGE
        {
        }

        /// <summary>
        /// What the library reports about one feature. structSz must be set before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct VLSFeatureInfo
        {
            public int structSz;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string vendor_info;
            public int num_licenses;
            public int lic_from_free_pool;
            public int lic_from_resv;
            public int key_life_time;
        }

        [DllImport(Library)]
        public static extern int VLSinitialize();

        [DllImport(Library)]
        public static extern int VLSerrorHandle(int state);

        [DllImport(Library)]
        public static extern int VLSdisableLocalRenewal();

        [DllImport(Library)]
        public static extern int VLSsetContactServer(string serverName);

        [DllImport(Library)]
        public static extern int VLSgetVersions(string featureName, int bufferSize, StringBuilder versionList,
            StringBuilder nonVersionList);

        [DllImport(Library)]
        public static extern int VLSgetFeatureInfo(string featureName, string version, int featureIndex,
            string unitName, ref VLSFeatureInfo featureInfo);

        [DllImport(Library)]
        public static extern int LSRequest(string licenseSystem, string usageInfo, string featureName,
            string version, ref uint unitsRequested, string comment, ref CHALLENGE challenge, ref int licenseHandle);

        [DllImport(Library)]
        public static extern int VLSdisableAutoTimer(int licenseHandle, int state);

        [DllImport(Library)]
        public static extern int LSUpdate(int licenseHandle, uint units, ref int returnHandle, string comment,
            ref CHALLENGE challenge);

        [DllImport(Library)]
        public static extern int LSRelease(int licenseHandle, uint units, string comment);

        [DllImport(Library)]
        public static extern int VLScleanup();
    }
}
