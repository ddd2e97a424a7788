/*
 * Classifies the machine's exposure from data gathered by VproData and then, for one risk outcome,
 * works out why a key refresh is or isn't done. AssessRisk reads the CPU strings from OsData and
 * the firmware versions, SVN, platform type and errorCode from the MeDriverData instance. It
 * stores its verdict in the shared currentRisk and rewrites errorCode. SetReKeyStatus must run
 * after AssessRisk, because it only does work when currentRisk is DISCOVERY_VULNERABLE_PATCHED; it
 * opens an ICLS handle and walks a chain of local checks before a server connection test.
 * ReKeyStatusToString turns the resulting status into its Description text, and riskFullnames does
 * the same for risks by index.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.ServiceProcess;
using DiscoveryTool.DataAccess;
using DiscoveryTool.DataAccess.MeData;

namespace DiscoveryTool
{
    public class BizLogic
    {
        /// <summary>
        /// Holds one phrase per risks member, seven in all and in the same order, so it can be
        /// indexed by (int)currentRisk.
        /// </summary>
        public static string[] riskFullnames = {
                                                    "Unset",
                                                    "this system is not vulnerable",
                                                    "this system was patched and is not vulnerable",
                                                    "the system may be vulnerable, Detection error",
                                                    "HECI is not installed",
                                                    "HECI experienced an error",
                                                    "this system is vulnerable"
                                                };
        /// <summary>
        /// The integer values act as ranks: AssessRisk compares them and only raises currentRisk
        /// inside its version loop, so a lower-ranked version found later cannot undo a higher one.
        /// </summary>
        public enum risks
        {
            UNSET,
            NOTVULNERABLE,                  // OK
            DISCOVERY_VULNERABLE_PATCHED,   // OK
            DISCOVERY_UNKNOWN,              // --"-- .
            HECI_NOT_INSTALLED,             // --"-- 
            HECI_ERROR,                     // --"--
            DISCOVERY_VULNERABLE_NOT_PATCHED // OK
        }

        /// <summary>
        /// Shared result of AssessRisk and the gate read by SetReKeyStatus; it starts at UNSET,
        /// value 0, the lowest rank.
        /// </summary>
        public static risks currentRisk { get; set; } = risks.UNSET;

        /* Delivers ReKey status. If the status is NOTRELEVANT then there is not need for fix,*/
        public static ReKeyStatus reKeyStatus { get; private set; } = ReKeyStatus.REKEY_STATUS_ERROR;
        /// <summary>
        /// Each failed step in SetReKeyStatus appends a newline-prefixed message and nothing in
        /// this class clears it, so repeated calls accumulate text.
        /// </summary>
        public static string reKeyStatusError { get; private set; } = "";
        // Some helpers
        public enum ReKeyStatus
        {
            [Description("")]
            REKEY_SUCCESSFULL, // OK
            [Description("iCLS Client is obsolete. Minimum required is 1.47.715.0. Please update iCLS Client software.")]
            ICLS_SW_NOT_RUNNING, // NOK
            [Description("Service Intel(R) Capability Licensing Service TCP IP Interface is not installed. Please install iCLS Client software.")]
            ICLS_SERVICE_NOT_INSTALLED, // NOK
            [Description("Service Intel(R) TPM Provisioning Service is not installed. Please install iCLS Client software.")]
            TPM_SERVICE_NOT_INSTALLED, // NOK
            [Description("Service Intel(R) TPM Provisioning Service is not running. Please contact your OEM for support.")]
            TPM_SERVICE_NOT_RUNNING, // NOK
            [Description("iCLS software is installed and healthy, but re-key has failed. Please contact your OEM for support.")]
            REKEY_NEEDED_CONNECTION_OK, // NOK
            [Description("Network is OK but iCLS Client may require HTTP proxy server settings to be configured in: ' %% ProgramData %%\\\\Intel\\\\iCLS Client\\\\conf\\\\iclsProxy.conf\\'.\r\nNote that iCLS Client does not support auto configuration scripts nor automatic proxy detection.\r\n")]
            REKEY_NEEDED_CONNECTION_OK_PROXY, // NOK
            [Description("No connection to TCS Backend.\r\nPossible causes:\r\n-No network connection(Wi - Fi or other)\r\n- No access to https://ias.example (blocked by firewall)\r\n-No HTTP proxy configured\r\n")]
            REKEY_NEEDED_CONNECTION_FAILED, // NOK
            [Description("")]
            NOT_RELEVANT, // OK
            [Description("")]
            REKEY_STATUS_ERROR  // NOK
        }
        /*
        This method determines whether the status of the re-key request.
        */
        public static void SetReKeyStatus()
        {
            // Any risk other than patched-vulnerable, including UNSET when AssessRisk has not run,
            // yields NOT_RELEVANT without touching the firmware.
            if (risks.DISCOVERY_VULNERABLE_PATCHED != currentRisk)
            {
                reKeyStatus = ReKeyStatus.NOT_RELEVANT;
                return;
            }
            // The support check applies only to ME platforms with IsSPTLP set; other platforms go
            // straight to the ICLS query, and a throw from the check is reported as
            // REKEY_STATUS_ERROR.
            if (MeDriverData.PlatformType.ME == VproData.MeDriver.FwPlatformType && VproData.MeDriver.IsSPTLP)
            {
                try
                {
                    if (!IclsUtils.IsRekeySupported())
                    {
                        reKeyStatus = ReKeyStatus.NOT_RELEVANT;
                        return;
                    }
                }
                catch
                {
                    reKeyStatus = ReKeyStatus.REKEY_STATUS_ERROR;
                    reKeyStatusError += "\nError while trying to check if re-key is supported.";
                    return;
                }
            }
            // If the handle does not open with Success, all ICLS checks are skipped and the final
            // else sets REKEY_STATUS_ERROR.
            var heciIclsHandle = new HeciWrapper("ICLS");
            if (heciIclsHandle.Status == HeciWrapper.HeciStatus.Success)
            {
                bool isRekeyDone;
                try
                {
                    // The firmware's answer decides the rest: true ends with REKEY_SUCCESSFULL,
                    // false leads through the local checks below.
                    isRekeyDone = heciIclsHandle.IclsHeci.ICLS_IsReyKeySuccessful();
                    heciIclsHandle.Dispose();
                }
                catch
                {
                    reKeyStatus = ReKeyStatus.REKEY_STATUS_ERROR;
                    reKeyStatusError += "\nError while trying to check if re-key is needed.";
                    return;
                }
                // success case
                if (isRekeyDone)
                {
                    reKeyStatus = ReKeyStatus.REKEY_SUCCESSFULL;                    
                    
                }
                else if (!IclsUtils.IsIclsRunning())
                {
                    // The checks run in a fixed order and the first one that fails picks the
                    // status, e.g. with the ICLS software running but its service absent the
                    // result is ICLS_SERVICE_NOT_INSTALLED even if the TPM services are also
                    // missing.
                    reKeyStatus = ReKeyStatus.ICLS_SW_NOT_RUNNING;
                }
                else if (!IclsUtils.isIclsSvcInstalled())
                {
                    reKeyStatus = ReKeyStatus.ICLS_SERVICE_NOT_INSTALLED;
                }
                else if (!IclsUtils.isTpmpSvcInstalled())
                {
                    reKeyStatus = ReKeyStatus.TPM_SERVICE_NOT_INSTALLED;
                    
                }
                else if (!IclsUtils.isTpmpSvcRunning())
                {
                    reKeyStatus = ReKeyStatus.TPM_SERVICE_NOT_RUNNING;
                }
                else
                {
                    // Reached only when every local check passes; the network test then separates
                    // a plain connection, a connection through a proxy, and no connection.
                    switch (IclsUtils.TestIclsServerConnection())
                    {
                        case IclsUtils.IclsServerConnectionResult.SUCCESS:
                            reKeyStatus = ReKeyStatus.REKEY_NEEDED_CONNECTION_OK;
                            break;
                        case IclsUtils.IclsServerConnectionResult.SUCCESS_PROXY:
                            reKeyStatus = ReKeyStatus.REKEY_NEEDED_CONNECTION_OK_PROXY;
                            break;
                        // Any result other than the two success values counts as a failed
                        // connection.
                        default:
                            reKeyStatus = ReKeyStatus.REKEY_NEEDED_CONNECTION_FAILED;
                            break;
                    }
                }             
            }
            else
            {
                reKeyStatus = ReKeyStatus.REKEY_STATUS_ERROR;
                reKeyStatusError += "\nError while trying to connect to ICLS client.";
            }
        }

        public static string ReKeyStatusToString(ReKeyStatus val)
        {
            // Reads the Description attribute from the enum field whose name matches the value;
            // members with an empty description, such as REKEY_SUCCESSFULL and NOT_RELEVANT, give
            // an empty string, as would a member without the attribute.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : string.Empty;
        }

        /*
       This method determines whether we have the effeted version of SPS
       In summary, SPS 4.0 build 4 is not vulnreable.

       Return:
         True  - SPS is vulnerable
         False - SPS is not-vulnerable
       */
        private static Boolean IsSPSVulnerable(Version FwVersion)
        {
            // SPS 4.0 is reserved for unit testing and debugging. Fix for this version is INVALID
            // Fix starts with SPS 4.0 build 4
            Boolean fIsVulnerable = true; 

            // Only Version.Build, the third component, is compared: 4.0.4.x gives Build 4 and
            // returns false, 4.0.3.x returns true, Minor is ignored, and a two-part version has
            // Build -1 and counts as vulnerable.
            if (FwVersion.Build >= 4)
            {
                fIsVulnerable = false;
            }
            
            return (fIsVulnerable);
        }

        /*
        *Function: AssessRisk
        * Assess Risk returns a numerical measure corresponding to a text-based string 
        * that summarizes the detection algorithm result and whether the system is vulnerable to INTEL-SA-00086.
        */

        public static risks AssessRisk()
        {
            // FwVersions is null after an exception in the MeDriverData constructor, which the
            // default branch below maps to DISCOVERY_UNKNOWN.
            Versions fwVersions = VproData.MeDriver.FwVersions;
            uint svn = VproData.MeDriver.SVN;
          

           // The CPU checks come first and override any errorCode from the driver probe: the
           // "Unknown" default means OsData never set the brand, and a manufacturer string without
           // the expected vendor text is rated not vulnerable with errorCode 0.
           if (OsData.CpuBrandstring.Equals("Unknown"))
            {
                currentRisk = risks.DISCOVERY_UNKNOWN;
                VproData.MeDriver.errorCode = 10;

            } else if (!OsData.CpuManufacturer.Contains("Intel"))
            {
                currentRisk = risks.NOTVULNERABLE;
                VproData.MeDriver.errorCode = 0;
            } 
            else
            {
                // Code 10 remains from the constructor only when no driver was found and the SPS
                // fallback failed, and 11 when the MKHI handles failed for another reason; any
                // other code, normally 0, leads to version analysis.
                switch (VproData.MeDriver.errorCode)
                {
                    case 10:
                        currentRisk = risks.HECI_NOT_INSTALLED;                        
                        break;
                    case 11:
                        currentRisk = risks.HECI_ERROR;
                        break;
                    default:
                        // The rank comparisons in this loop start from whatever currentRisk
                        // already holds, so a second call can keep a higher rank left by the
                        // first.
                        if (fwVersions != null)
                        {
                            foreach (Version v in fwVersions.GetAllVersions())
                            {
                                Messages.WriteDebugLine($"Firmware data: Maj: {v.Major}, Min: {v.Minor}, Rev: {v.Build}, Build: {v.Revision}");
                                // Each firmware version is rated on its own and the comparisons
                                // keep the worst: on an ME platform listing majors 12 and 11 with
                                // SVN 2, 12 gives NOTVULNERABLE and 11 gives
                                // DISCOVERY_VULNERABLE_NOT_PATCHED, which stays. errorCode is
                                // overwritten on every pass and reflects the last version visited.
                                // TXE major 4 also lands in this branch, since only majors 3 and
                                // 11 are excluded.
                                if ((VproData.MeDriver.FwPlatformType != MeDriverData.PlatformType.SPS && v.Major != 11 && v.Major != 3))

                                {
                                    // ME, but not version 3 or 11, then we assume it is a Vpro platform.
                                    if ((int)currentRisk < (int)risks.NOTVULNERABLE)
                                        currentRisk = risks.NOTVULNERABLE;// Not vulnerable.
                                    VproData.MeDriver.errorCode = 0;
                                }
                                else if (VproData.MeDriver.FwPlatformType == MeDriverData.PlatformType.SPS && v.Major == (uint)4)
                                {
                                    // Only SPS major 4 is judged by build; SPS with another major
                                    // falls to the SVN branch, where the SVN of 0 set by the SPS
                                    // fallback rates it not patched.
                                    if (IsSPSVulnerable(v))
                                    {
                                        if ((int)currentRisk < (int)risks.DISCOVERY_VULNERABLE_NOT_PATCHED)
                                            currentRisk = risks.DISCOVERY_VULNERABLE_NOT_PATCHED; // Vulnerable, but not patched.
                                        VproData.MeDriver.errorCode = 100;
                                    }
                                    else
                                    {
                                        if ((int)currentRisk < (int)risks.DISCOVERY_VULNERABLE_PATCHED)
                                            currentRisk = risks.DISCOVERY_VULNERABLE_PATCHED; // Vulnerable and patched.
                                        VproData.MeDriver.errorCode = 101;
                                    }
                                }
                                else
                                {
                                    // Reached by ME major 11, TXE major 3 and non-4 SPS; SVN is
                                    // one value for the whole platform, so every version here gets
                                    // the same verdict, e.g. SVN 3 gives patched and SVN 2 not
                                    // patched.
                                    if (svn < 3)
                                    {
                                        if ((int)currentRisk < (int)risks.DISCOVERY_VULNERABLE_NOT_PATCHED)
                                            currentRisk = risks.DISCOVERY_VULNERABLE_NOT_PATCHED;// Vulnerable, but not patched.
                                        VproData.MeDriver.errorCode = 100;
                                    } else
                                    {
                                        if ((int)currentRisk < (int)risks.DISCOVERY_VULNERABLE_PATCHED)
                                            currentRisk = risks.DISCOVERY_VULNERABLE_PATCHED; // Vulnerable and patched.
                                        VproData.MeDriver.errorCode = 101;
                                    }
                                }
                            }
                        }
                        else
                        {
                            
                            // No version data with an errorCode other than 10 or 11, as after a
                            // constructor exception, is reported as unknown and marked with code
                            // 11.
                            currentRisk = risks.DISCOVERY_UNKNOWN;
                            VproData.MeDriver.errorCode = 11;
                        }                     
                        break;
                }
            }
            return currentRisk;
        }
    }
}
