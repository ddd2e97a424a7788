/*
 * Holds the process-wide OsData and MeDriverData instances with display string tables. Static
 * initializers run in textual order, so on first use of this class the WMI host query completes
 * before the firmware probe.
 */
using DiscoveryTool;
using DiscoveryTool.DataAccess;
using DiscoveryTool.DataAccess.MeData;
using System.Management;
using System.Diagnostics;

namespace DiscoveryTool
{
    public static class VproData
    {
        public static OsData Host { get; } = new OsData();
        public static MeDriverData MeDriver { get; } = new MeDriverData();
        public static string[] IntelManageabilitySkuFullNames { get; } = 
        { 
            "Unknown", 
            "Consumer", 
            "Intel(R) Level III Manageability", 
            "Intel(R) Standard Manageability", 
            "Intel(R) Small Business Advantage(SBA)", 
            "Intel(R) Full AMT Manageability" 
        };
        public static string[] ProvisioningStrings { get; } =
        {
            "None Detected",
            "Not Provisioned",
            "Provisioning in Process",
            "Provisioned"
        };
        public enum ExposureTestResult
        {
            Unkown,
            Exposed,
            NotExposed
        }
    }
}
