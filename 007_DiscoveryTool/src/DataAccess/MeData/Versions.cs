/*
 * Holds the operational and recovery firmware versions built from version blocks. IsSPS reflects
 * whichever setter ran last.
 */
using DiscoveryTool.DataAccess.MeData;
using System;
using System.Collections.Generic;

namespace DiscoveryTool.DataAccess.MeData
{
    public class Versions
    {
        public Version OperationalFwVersion { get; set; }
        public Version RecoveryFwVersion { get; set; }

        public bool IsSPS { get; set; }

        public Versions() { }

        public void setOperational(MkhiHeci.FW_VERSION_BLOCK versionBlock)
        {
            // Maps MajorHi, Minor, HotFix and BuildNo to the four Version parts in that order. A
            // nonzero MajorLo sets IsSPS.
            OperationalFwVersion = new Version(versionBlock.MajorHi, versionBlock.Minor, versionBlock.HotFix, versionBlock.BuildNo);
            IsSPS = (versionBlock.MajorLo != 0);
        }

        public void setRecovery(MkhiHeci.FW_VERSION_BLOCK versionBlock)
        {
            RecoveryFwVersion = new Version(versionBlock.MajorHi, versionBlock.Minor, versionBlock.HotFix, versionBlock.BuildNo);
            IsSPS = (versionBlock.MajorLo != 0);
        }

        /// <summary>
        /// Lists the recovery version before the operational one and skips any that was never set;
        /// with neither set the list is empty.
        /// </summary>
        public List<Version> GetAllVersions()
        {
            List<Version> res = new List<Version>();
            if (RecoveryFwVersion != null)
            {
                res.Add(RecoveryFwVersion);
            }
            if (OperationalFwVersion != null)
            {
                res.Add(OperationalFwVersion);
            }
            return res;
        }
    }
}
