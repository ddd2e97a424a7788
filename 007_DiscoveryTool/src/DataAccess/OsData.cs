/*
 * Gathers host details through WMI whenever an instance is constructed and stores them in static
 * properties, so readers see the values from the latest construction. It queries
 * Win32_ComputerSystem, Win32_Processor and Win32_OperatingSystem in the root\CIMv2 namespace and
 * takes the first row of each. AssessRisk depends on CpuBrandstring and CpuManufacturer, whose
 * "Unknown" defaults survive when the connection or an earlier step throws.
 */
using System;
using System.Linq;
using System.Management;

namespace DiscoveryTool.DataAccess
{
    public class OsData
    {
        public static string ComputerName { get; set; } = "Unknown";
        public static string ComputerManufacturer { get; set; } = "Unknown";
        public static string ComputerModel { get; set; } = "Unknown";
        public static string CpuBrandstring { get; set; } = "Unknown";
        public static string CpuManufacturer { get; set; } = "Unknown";
        public static string OsVersion { get; set; }
        public static string DotNetVersion { get; set; }
        public static string OsBits { get; set; }

        public OsData()
        {
            try
            {
                // These two come from the runtime and are set before any WMI call, so they are
                // filled even when WMI fails.
                DotNetVersion = Environment.Version.ToString();
                OsBits = Environment.Is64BitOperatingSystem ? "x64" : "x86";

                var scope = new ManagementScope("root\\CIMv2");
                scope.Connect();
                if (scope.IsConnected)
                {
                    //Query system for Operating System information
                    var searcher = new ManagementObjectSearcher(scope, new SelectQuery("Win32_ComputerSystem"));
                    var queryCollection = searcher.Get();
                    var item = queryCollection.Cast<ManagementObject>().FirstOrDefault();
                    // If a query returns no rows, the null-conditional chain stores null over the
                    // "Unknown" default; a row whose property is null makes ToString throw, the
                    // catch logs it, and the remaining queries are skipped.
                    ComputerName = item?["Name"].ToString();
                    ComputerManufacturer = item?["Manufacturer"].ToString();
                    ComputerModel = item?["Model"].ToString();

                    //Query for CPU Brandstring
                    searcher = new ManagementObjectSearcher(scope, new SelectQuery("Win32_Processor"));
                    queryCollection = searcher.Get();
                    var procItem = queryCollection.Cast<ManagementObject>().FirstOrDefault();
                    CpuBrandstring = procItem?["Name"].ToString();
                    CpuManufacturer = procItem?["Manufacturer"].ToString();

                    /* Get OS version/Edition name.
                    */
                    searcher = new ManagementObjectSearcher(scope, new SelectQuery("Win32_OperatingSystem"));
                    queryCollection = searcher.Get();
                    OsVersion = queryCollection.Cast<ManagementObject>().FirstOrDefault()?["Caption"].ToString();
                }

            }
            catch (Exception e)
            {
                Messages.WriteDebugLine($"Threw an exception connecting to WMI. {e.Message}");
            }
        }

    }
}
