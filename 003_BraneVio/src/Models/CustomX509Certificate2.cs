/*
 * Extends X509Certificate2 with a usability verdict for signing and display helpers. The
 * one-argument constructor runs the checks in order: private key present, RSA/DSA key size of 2048
 * or 4096, the private key opens as a CNG key, then chain verification. It records IsValid and a
 * resource message in Information. The other constructor takes both values as given. Display names
 * come from ForDisplay, which keeps the first relative-distinguished-name value.
 */
using BraneVio.Properties;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace BraneVio.Models
{
    public class CustomX509Certificate2 : X509Certificate2
    {

        /// <summary>
        /// Supported Key size list
        /// </summary>
        private readonly List<int> AuthenticateSupportedKeySize = new List<int>() { 2048, 4096 };

        /// <summary>
        /// True only when every check in UpdateCertificateInfo passes. In that case Information
        /// stays null.
        /// </summary>
        public bool IsValid { get; private set; }
        public string Information { get; private set; }

        public string IssuedToDisplay
        {
            get
            {
                return ForDisplay(IssuedTo);
            }
        }
        public string IssuerDisplay
        {
            get
            {
                return ForDisplay(Issuer);
            }
        }
        public string SubjectDisplay
        {
            get
            {
                return ForDisplay(Subject);
            }
        }

        /// <summary>
        /// Validation runs during construction. It acquires the private key and builds a chain, so
        /// creating many wrappers performs that work for each one.
        /// </summary>
        public CustomX509Certificate2(X509Certificate2 x509Certificate2) : base(x509Certificate2)
        {
            UpdateCertificateValidity();
        }

        /// <summary>
        /// No checks run here. The caller's verdict and message are trusted as they are.
        /// </summary>
        public CustomX509Certificate2(X509Certificate2 x509Certificate2, bool isValid, string information) : base(x509Certificate2)
        {
            IsValid = isValid;
            Information = information;
        }

        /// <summary>
        /// Keeps the text between the first '=' and the next comma. Example: "CN=Test User,
        /// O=Example" becomes "Test User". With no '=' the whole string is kept, and a comma at
        /// position 0 counts as no comma. Null or empty input is returned unchanged.
        /// </summary>
        private string ForDisplay(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                int first = str.IndexOf('=') + 1;
                str = str.Substring(first);
                int second = str.IndexOf(',');
                second = second > 0 ? second : str.Length;
                str = str.Substring(0, second);
            }
            return str;
        }

        private void UpdateCertificateValidity()
        {
            // On either exception, IsValid keeps its default false because the assignment never
            // runs. Only Information records the cause.
            try
            {
                IsValid = UpdateCertificateInfo();
            }
            catch (CryptographicException ex)
            {
                UpdateCertificateException(ex)  ;
            }
            catch (NotSupportedException)
            {
                // PublicKey.Key decodes RSA and DSA keys only; another key type (ECC) is not a supported key.
                Information = Resources.Certificate_Unsupported_Key_Size;
            }
        }

        /// <summary>
        /// Checks stop at the first failure, which sets Information and returns false. Example: a
        /// 1024-bit RSA key passes the private-key check, fails the size check, and gets the
        /// unsupported-size message without ever opening the key.
        /// </summary>
        private bool UpdateCertificateInfo()
        {
            if (!HasPrivateKey)
            {
                Information = Resources.Certificate_NotContain_PrivayeKey;
            }
            else if (!AuthenticateSupportedKeySize.Contains(PublicKey.Key.KeySize))
            {
                Information = Resources.Certificate_Unsupported_Key_Size;
            }
            else
            {
                var validity = IsValidForSigning();
                if (validity != CryptoCNG.SecurityStatus.ERROR_SUCCESS)
                {
                    // The status is formatted through the enum, so the message shows a name such
                    // as NTE_FAIL rather than a number.
                    Information = string.Format(Resources.Certificate_Key_Validity_Failure, validity);
                }
                else if (!Verify())
                {
                    Information = Resources.Certificate_Chain_Validation_Failed;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        private CryptoCNG.SecurityStatus IsValidForSigning()
        {
            SafeNCryptKeyHandle phKey;
            // Only the status is returned. Success means the private key could be opened as a CNG
            // key.
            return CryptoCNG.NcryptOpenCertKey(Handle, out phKey);
        }

            private void UpdateCertificateException(CryptographicException ex)
        {
            const StringComparison InvariantIgnoreCase = StringComparison.CurrentCultureIgnoreCase;
            // Matches English message prefixes using current-culture case-insensitive comparison.
            // Any other text, including translated messages, falls through to the generic message
            // that embeds ex.Message.
            if (ex.Message.StartsWith("Keyset does not exist", InvariantIgnoreCase))
            {
                Information = Resources.Certificate_Keyset_Does_Not_Exist;
            }
            else if (ex.Message.StartsWith("Invalid provider type specified", InvariantIgnoreCase))
            {
                Information = Resources.Certificate_Invalid_Provider_Type_Specified;
            }
            else
            {
                Information = string.Format(Resources.Certificate_Failed_To_Validate_Signature, ex.Message);
            }
        }



        /// <summary>
        /// Returns Subject whenever it is non-empty. Otherwise it searches ToString(true) with
        /// newlines and spaces stripped, takes the text after the first ':' and cuts it at the
        /// first '[' beyond index 0. Any exception, or no regex match, also returns Subject.
        /// </summary>
        public string IssuedTo
        {
            get
            {
                const string pattern = @"\[Subject\].*\[";
                try
                {
                    if(String.IsNullOrEmpty(Subject))
                    {
                        Regex r = new Regex(pattern, RegexOptions.IgnoreCase);
                        var result = r.Match(ToString(true).Replace(System.Environment.NewLine, "").Replace(" ", ""));
                   
                        if (result.Success)
                        {
                            string subject = result.Value;
                            subject = subject.Substring(subject.IndexOf(':') + 1);
                            subject = subject.Substring(0, subject.IndexOf('[') > 0 ? subject.IndexOf('[') : subject.Length);
                            return subject;
                        }
                    }
                }
                catch { }
                return Subject;
            }

        }
    }
}
