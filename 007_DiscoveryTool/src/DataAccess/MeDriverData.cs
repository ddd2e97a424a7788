/*
 * Probes the firmware once, in its constructor, through a series of HeciWrapper handles and keeps
 * what it finds in properties that AssessRisk and SetReKeyStatus read. It tries the MKHI client,
 * then MKHI_FIX; if both fail it records errorCode 10 or 11, and with no driver it falls back to
 * SPSInfo for SPS versions. On success it reads the versions and classifies the platform as SPS,
 * TXE with an SVN from MKHI, or ME with IsSPTLP from MKHI and the SVN from a FWU handle. An
 * exception leaves FwVersions null and the platform None.
 */
using System;
using System.Security.Permissions;
using System.Linq;
using Microsoft.Win32.SafeHandles;
using DiscoveryTool;
using DiscoveryTool.DataAccess.MeData;

namespace DiscoveryTool.DataAccess
{
    public class MeDriverData
    {

        // Properties
        public Versions FwVersions { get; private set; }
        public uint SVN { get; private set; }
        public PlatformType FwPlatformType { get; private set; }
        public bool IsSPTLP { get; private set; }
        public bool DllFilePresent { get; private set; } = true;
        public bool DriverAvailable { get; private set; } = true;
        public int errorCode { get; set; }
        public MeDriverData()
        {
            FwVersions = new Versions(); //avoid null pointer exception when no driver available.

            // The early returns on the failure paths keep the empty Versions object, so AssessRisk
            // then sees non-null versions with no entries.
            try
            {
                FwPlatformType = PlatformType.None;

                // MKHI_FIX is opened only if MKHI fails; whichever opens is used for the version,
                // SVN and IsSPTLP queries below.
                HeciWrapper meiHandle = new HeciWrapper("MKHI");
                if (meiHandle.Status != HeciWrapper.HeciStatus.Success)
                {
                    meiHandle = new HeciWrapper("MKHI_FIX");
                    if (meiHandle.Status != HeciWrapper.HeciStatus.Success)
                    {
                        Messages.WriteDebugLine($"MKHI status: {meiHandle.Status}");

                        //If HECI driver is missing, but SPS is availale through  WMI - get the SPS version through WMI
                        if (meiHandle.Status == HeciWrapper.HeciStatus.NoDriver)
                        {
                            DriverAvailable = false;
                            // Code 10 survives only if SPSInfo also fails; a successful fallback
                            // resets it to 0 and sets the platform to SPS.
                            errorCode = 10;
                            SPSInfo info = new SPSInfo();
                            if (info.Exec())
                            {
                                FwVersions = info.SPSFwVersions;
                                FwPlatformType = PlatformType.SPS;
                                SVN = 0; // SPS doesn't really have one SVN
                                errorCode = 0;
                            }
                        }
                        else
                        {
                            // Any failure status other than NoDriver maps to 11, which AssessRisk
                            // reports as HECI_ERROR.
                            errorCode = 11;
                        }

                        // Returns before any version read, so SVN stays 0 and IsSPTLP false on
                        // these paths.
                        return;
                    }
                }

                // Retrieve Fw Version Info
                FwVersions = meiHandle.MkhiHeci.MKHI_GetVersion();
                Messages.WriteDebugLine($"Firmware data: Maj: {FwVersions.OperationalFwVersion?.Major}, Min: {FwVersions.OperationalFwVersion?.Minor}, Rev: {FwVersions.OperationalFwVersion?.Build}, Build: {FwVersions.OperationalFwVersion?.Revision}");
                // An SPS result skips both SVN reads, so SVN stays 0.
                if (FwVersions.IsSPS)
                {
                    FwPlatformType = PlatformType.SPS;
                }
                else
                {
                    if (isTxePlatform())
                    {
                        FwPlatformType = PlatformType.TXE;

                        // Get SVN for version 3.0 and later.
                        SVN = meiHandle.MkhiHeci.MKHI_GetSVN();
                        Messages.WriteDebugLine($"{"SVN:"} {SVN}");
                    }
                    else
                    {
                        IsSPTLP = meiHandle.MkhiHeci.MKHI_IsSPTLP();

                        /* For ME version 10.0 and later, we also want to check 
                         * if FWU version is 0001 (ME 11.0) and get the SVN.
                         */
                        HeciWrapper fwuHandle = new HeciWrapper("FWU");

                        // If the FWU handle does not open, the platform stays None and SVN 0;
                        // AssessRisk still treats that as a non-SPS platform.
                        if (fwuHandle.Status == HeciWrapper.HeciStatus.Success)
                        {
                            Messages.WriteDebugLine($"FWU, meiHandle.Status: {fwuHandle.Status}");
                            FwPlatformType = PlatformType.ME;
                            SVN = fwuHandle.FwuInfo.FWU_GetSVN();
                            Messages.WriteDebugLine($"{"SVN:"} {SVN}");
                        }

                        fwuHandle.Dispose();
                    }

                    meiHandle.Dispose();
                }
            }
            catch (System.DllNotFoundException ex)
            {
                Messages.WriteDebugLine($"We have an exception: {ex.ToString()}");
                DllFilePresent = false;
                // DllFilePresent tells a missing native library apart from other failures; both
                // catches null FwVersions, which AssessRisk maps to DISCOVERY_UNKNOWN unless
                // errorCode is already 10 or 11.
                FwVersions = null;
                FwPlatformType = PlatformType.None;
            }
            catch (Exception ex)
            {
                Messages.WriteDebugLine($"We have an exception: {ex.ToString()}");
                FwVersions = null;
                FwPlatformType = PlatformType.None;
            }
        }

        /* This method determines whether the platform is TXE. This is inferred from the 
         * operational firmware version. This method has to be used with HECI only, but
         * SPT, KBL and CFL OEM platforms don't have operational Fw version.
         */
        private bool isTxePlatform()
        {
            if (FwVersions.OperationalFwVersion == null)
            {
                return false;
            } 

            if (FwVersions.OperationalFwVersion.Major == 3 ||
                FwVersions.OperationalFwVersion.Major == 4)
            {
                return true;
            }
            
            return false;
        }

        public enum PlatformType
        {
            /// <summary>
            /// None is 0, the default for the property before the constructor assigns it.
            /// </summary>
            None = 0,
            ME,
            TXE, //3.0 and 4.0
            SPS
        }

        private void GatherAmthiData(HeciWrapper meiHandle)
        {
            if (FwVersions.OperationalFwVersion == null)
            {
                FwVersions.OperationalFwVersion = null;
            }
           
        }

    
        private IntelManageabilitySku GetMeManSkuValue(HeciWrapper heciHandle)
        {
            const int MCA_SKU = 0x4000;
            const int AMT_SKU = 0x0008;
            const int ISM_SKU = 0x0010;
            const int SBA_SKU = 0x10000;
            const int LVL3_SKU = 0x8000;

            // Returns Unknown when Versions is null; otherwise the Sku entry is parsed as a
            // decimal integer and tested as bit flags.
            string manSkuVal = heciHandle.Versions?.Versions["Sku"].ToString();
            if (manSkuVal != null)
            {
                var manSkuNum = int.Parse(manSkuVal);
                // Flags are tested in priority order and the first set one wins: 0x18 has both the
                // AMT and ISM bits and yields AMT, 0 yields Consumer, and 0x4000 alone, the MCA
                // bit with no other, yields Unknown.
                var mcaSkuFlagSet = (MCA_SKU & manSkuNum) == MCA_SKU;
                if ((AMT_SKU & manSkuNum) == AMT_SKU)
                {
                    return IntelManageabilitySku.AMT;
                }
                else if ((ISM_SKU & manSkuNum) == ISM_SKU)
                {
                    return IntelManageabilitySku.ISM;
                }
                else if ((SBA_SKU & manSkuNum) == SBA_SKU)
                {
                    return IntelManageabilitySku.SBA;
                }
                else if ((LVL3_SKU & manSkuNum) == LVL3_SKU)
                {
                    return IntelManageabilitySku.LVL3;
                }
                else if (!mcaSkuFlagSet)
                {
                    return IntelManageabilitySku.Consumer;
                }
            }
           
            return IntelManageabilitySku.Unknown;
        }

    }
}
