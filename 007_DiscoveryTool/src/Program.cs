using System;
using System.Reflection;
using DiscoveryTool.DataAccess;

namespace DiscoveryTool
{
    /// <summary>
    /// Scans the host and the management engine firmware, prints the report and writes the XML
    /// report into the folder given as the single argument, or the current one.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Indexed by BizLogic.risks, like BizLogic.riskFullnames.
        /// </summary>
        private static readonly string[] riskMessages =
        {
            Messages.MSG_MAY_BE,
            Messages.MSG_NOT_VULNERABLE,
            Messages.MSG_PATCHED,
            Messages.MSG_MAY_BE,
            Messages.MSG_MAY_BE_DRIVER,
            Messages.MSG_MAY_BE,
            Messages.MSG_VULNERABLE
        };

        /// <summary>
        /// Every printed value and the XML report come from the one scan made before the first line
        /// of output.
        /// </summary>
        public static void Main(string[] args)
        {
            // Taken once, so the printed scan date and the date written into the XML report are
            // the same value.
            DateTime date = DateTime.Now;
            // VproData reads the host (OsData) first, then the firmware through the driver.
            MeDriverData me = VproData.MeDriver;
            // Both BizLogic steps have to run before currentRisk and reKeyStatus are read further
            // down.
            BizLogic.AssessRisk();
            BizLogic.SetReKeyStatus();

            Console.WriteLine(Messages.MSG_APP_NAME);
            Console.WriteLine($"{Messages.MSG_APP_VER} {Assembly.GetExecutingAssembly().GetName().Version}");
            Console.WriteLine($"{Messages.MSG_SCAN_DATE} {date}");
            Console.WriteLine();
            Console.WriteLine(Messages.MSG_SYS_INFO);
            Console.WriteLine($"{Messages.MSG_COMPUTER_NAME} {OsData.ComputerName}");
            Console.WriteLine($"{Messages.MSG_MANUFACTURER} {OsData.ComputerManufacturer}");
            Console.WriteLine($"{Messages.MSG_MODEL} {OsData.ComputerModel}");
            Console.WriteLine($"{Messages.MSG_PROC} {OsData.CpuBrandstring}");
            Console.WriteLine($"{Messages.MSG_OS} {OsData.OsVersion}");
            Console.WriteLine();
            Console.WriteLine(Messages.MSG_ME_INFO);
            Console.WriteLine($"{Messages.MSG_ENGINE} {me.FwPlatformType}");
            // Either version object may be null when the firmware was not read, so the line falls
            // back to "Unknown" instead of throwing.
            Console.WriteLine($"{Messages.MSG_FW_VERSION} {me.FwVersions?.OperationalFwVersion?.ToString() ?? "Unknown"}");
            if (me.FwVersions?.RecoveryFwVersion != null)
                Console.WriteLine($"{Messages.MSG_RECOVERY_FW_VERSION} {me.FwVersions.RecoveryFwVersion}");
            Console.WriteLine($"{Messages.MSG_FW_SVN} {me.SVN}");
            Console.WriteLine();
            Console.WriteLine(Messages.MSG_RISK_ASSESSMENT);
            // The enum value is used as an array index: riskMessages has seven entries, so a risk
            // value outside 0 to 6 throws IndexOutOfRangeException here.
            Console.WriteLine($"{Messages.MSG_PER_RESULT} {riskMessages[(int)BizLogic.currentRisk]}");
            if (BizLogic.currentRisk == BizLogic.risks.DISCOVERY_VULNERABLE_NOT_PATCHED)
                Console.WriteLine(Messages.CONTACT_OEM_MSG);
            if (!me.DllFilePresent)
                Console.WriteLine(Messages.MSG_MISSING_DLL_FILES);
            string reKey = BizLogic.ReKeyStatusToString(BizLogic.reKeyStatus);
            // An empty string means there is nothing to report, and the line is left out.
            if (reKey.Length > 0)
                Console.WriteLine(reKey);
            Console.WriteLine(Messages.MORE_INFO_STR);

            // Only the first argument is used; any others are ignored.
            xmlDocWriter.writeDoc(args.Length > 0 ? args[0] : Environment.CurrentDirectory, date);
        }
    }
}
