/*
 * Holds the fixed user-facing text for the scan report: error notices, verdict sentences, section
 * headings and field labels. WriteDebugLine has an empty body, so debug messages passed to it are
 * discarded.
 */
using System;

namespace DiscoveryTool
{
    public class Messages
    {

        /// <summary>
        /// The label constants end in a colon so a value can follow on the same line; the verdict
        /// constants are full sentences.
        /// </summary>
        public const string MSG_UNDETECTABLE_PLATFROM_TYPE = "Error: Unabe to determine platfrom type.";
        public const string MSG_MISSING_DLL_FILES = " Some DLL files are missing in the tool directory.";
        /// <summary>
        /// Ends with a comma, so it reads as a lead-in placed before one of the verdict sentences.
        /// </summary>
        public const string MSG_PER_RESULT = "Based on the analysis performed by this tool,";
        public const string MSG_MAY_BE = "The system may be vulnerable, detection error.";
        /// <summary>
        /// In a regular string literal the doubled backslash yields one backslash in the displayed
        /// text.
        /// </summary>
        public const string MSG_MAY_BE_DRIVER = "The system may be vulnerable, Please install MEI\\TXEI Driver, Detection error.";
        public const string MSG_NOT_VULNERABLE = "This system is not vulnerable.";
        public const string MSG_VULNERABLE = "This system is vulnerable.";
        public const string MSG_PATCHED = "This system was patched and is not vulnerable.";
        public const string MSG_RISK_ASSESSMENT = "Risk Assessment";
        public const string MSG_APP_NAME = "INTEL-SA-00086 Detection Tool";
        public const string MSG_APP_VER = "Application Version:";
        public const string MSG_SCAN_DATE = "Scan date:";
        public const string MSG_COMPUTER_NAME = "Computer Name:";
        public const string MSG_SYS_INFO = "Host Computer Information";
        public const string MSG_NAME = "Name:";
        public const string MSG_MANUFACTURER = "Manufacturer:";
        public const string MSG_MODEL = "Model:";
        public const string MSG_PROC = "Processor Name:";
        public const string MSG_WIN = "Windows Version:";
        public const string MSG_OS = "OS Version:";
        public const string MSG_ME_INFO = "ME Information";
        public const string MSG_ENGINE = "Engine:";
        public const string MSG_FW_VERSION = "Version:";
        public const string MSG_OPERATIONAL_FW_VERSION = "Operational Version:";
        public const string MSG_RECOVERY_FW_VERSION = "Recovery Version:";
        public const string MSG_FW_SVN = "SVN:";
        public const string MSG_PRIV = "This tool need elevated privileges to run.";
        public const string CONTACT_OEM_MSG = "Contact your OEM for support and remediation of this system.";

        /// <summary>
        /// As a verbatim string spanning lines, its line breaks and the spaces before the closing
        /// quote are part of the value.
        /// </summary>
        public const string MORE_INFO_STR = 
@"For more information refer to the SA-00086 Detection Tool Guide or the Intel security advisory Intel - SA - 00086 at the following link: 
https://security-center.vendor.example/advisory.aspx?id=SA-00086&languageid=en-fr
        ";

        /// <summary>
        /// Calls compile and run but produce no output.
        /// </summary>
        public static void WriteDebugLine(string msg)
        {
        }
    }
}
