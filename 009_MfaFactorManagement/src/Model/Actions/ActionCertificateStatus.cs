/*
 * Takes a snapshot of one action's certificate state from the registry when the object is built.
 * The constructor sets both paths and then reads the per-user certificate key and the machine
 * policy key. The three checks then compare the stored values against each other or against the
 * current time. Registry changes made later stay invisible until a new instance is created, as
 * AAction's ActionCertificateStatus property does on each read.
 */
using System;
using MfaFactorManagement.Log;
using Microsoft.Win32;

namespace MfaFactorManagement.Model.Actions
{
    public class ActionCertificateStatus
    {
        /// <summary>
        /// Blocks construction without an action name, so the registry paths are always set.
        /// </summary>
        private ActionCertificateStatus()
        {

        }

        public ActionCertificateStatus(string actionName)
        {
            // The action name is the last segment of the per-user key path, so each action reads
            // its own certificate values under HKEY_CURRENT_USER.
            CertificateRegistryPath = "SOFTWARE\\Intel\\JalviNia\\SmartCardTasks\\" + actionName;
            // This policy key is the same for every action and is read from HKEY_LOCAL_MACHINE.
            CertificatePolicyPath = "SOFTWARE\\Policies\\Intel\\Intel IPT with PKI";
            // Both reads must follow the path assignments above, because they open the keys named
            // by those properties.
            ReadCertificateStatus();
            ReadCertificatePolicy();
        }

        private string CertificateRegistryPath { get; set; }
        private string CertificatePolicyPath { get; set; }
        private string Thumbprint { get; set; }
        /// <summary>
        /// ExpirationDate, CardDeleteTime and KeyCreateTime are compared as raw 64-bit numbers, and
        /// ExpirationDate is compared against Now's FILETIME value. A value that is missing or
        /// could not be read stays 0.
        /// </summary>
        private long ExpirationDate { get; set; }
        private long CardDeleteTime { get; set; }
        private long KeyCreateTime { get; set; }
        private long Now
        {
            get
            {
                // Returns the current time as a FILETIME count of 100-nanosecond intervals since
                // 1601, in UTC.
                return (DateTime.Now.ToFileTime());
            }
        }

        /*
         * These fields are set each time a CertificateStatus is created
         */
        private void ReadCertificateStatus()
        {
            try
            {
                using (RegistryKey subkey = Registry.CurrentUser.OpenSubKey(CertificateRegistryPath))
                {
                    // If the key is missing, every field keeps its default: Thumbprint null and
                    // both times 0.
                    if (subkey == null)
                    {
                        return;
                    }

                    object thumbprintRegValue = subkey.GetValue("Thumbprint");
                    if (thumbprintRegValue != null)
                    {
                        Thumbprint = thumbprintRegValue.ToString();
                    }
                    else
                    {
                        Thumbprint = null;
                    }

                    thumbprintRegValue = subkey.GetValue("ExpirationDate");
                    if (thumbprintRegValue != null)
                    {
                        // The unboxing cast succeeds only when the registry value is stored as a
                        // 64-bit integer. Any other type throws and jumps to the catch below.
                        ExpirationDate = (long)thumbprintRegValue;
                    }
                    else
                    {
                        ExpirationDate = 0;
                    }

                    thumbprintRegValue = subkey.GetValue("KeyCreateTime");
                    if (thumbprintRegValue != null)
                    {
                        KeyCreateTime = (long)thumbprintRegValue;
                    }
                    else
                    {
                        KeyCreateTime = 0;
                    }
                }
            }
            catch (Exception e)
            {
                Diagnostics.Log("ActionCertificateStatus: ReadCertificateStatus exception=%s", Diagnostics.Severity.DEBUG, e.Message);
                // Only KeyCreateTime is reset here. Thumbprint and ExpirationDate keep whatever
                // was read before the exception.
                KeyCreateTime = 0;
            }
        }

        /*
         * These fields are set each time a CertificateStatus is created
         */
        private void ReadCertificatePolicy()
        {
            try
            {
                using (RegistryKey subkey = Registry.LocalMachine.OpenSubKey(CertificatePolicyPath))
                {
                    if (subkey == null)
                    {
                        return;
                    }

                    object regValue = subkey.GetValue("CardDeleteTime");
                    if (regValue != null)
                    {
                        CardDeleteTime = (long)regValue;
                    }
                    else
                    {
                        CardDeleteTime = 0;
                    }
                }
            }
            catch (Exception e)
            {
                Diagnostics.Log("ActionCertificateStatus: ReadCertificatePolicy exception=%s", Diagnostics.Severity.DEBUG, e.Message);
                CardDeleteTime = 0;
            }
        }

        public bool CertificateExists()
        {
            // An empty thumbprint string counts the same as no certificate.
            return (Thumbprint != null && Thumbprint.Length > 0);
        }

        /*
         * Certificate revocation is how we describe deleting all certificates associated with a user and certificate template
         */
        public bool IsCertificateRevoked()
        {
            // Example: CardDeleteTime 200 and KeyCreateTime 100 give true. When both values are
            // missing they are 0 and 0, so the result is false.
            return (CardDeleteTime > KeyCreateTime);
        }

        public bool IsCertificateExpired()
        {
            // A missing ExpirationDate stays 0, which is below any current FILETIME, so a
            // certificate without that value reports as expired.
            return (ExpirationDate < Now);
        }
    }
}
