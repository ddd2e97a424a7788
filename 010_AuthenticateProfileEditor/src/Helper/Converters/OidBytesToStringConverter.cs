/*
 * Converts between a dotted OID string and the hex text of its encoded content bytes, letting the
 * X509 enhanced-key-usage extension do the DER encoding and decoding. ConvertOidBytesToString
 * wraps the bytes in a four-byte header and decodes them, while ConvertOidToBytesAsString encodes
 * an OID and strips that same header. Both methods return an empty string on any exception instead
 * of throwing.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace AuthenticateProfileEditor.Helper.Converters
{
    public static class OidBytesToStringConverter
    {
         /// <summary>
         /// Each two-character pair starting at an even index becomes one byte, so "2B06" gives
         /// {0x2B, 0x06}; an odd-length string makes Substring throw, which the callers turn into
         /// "".
         /// </summary>
         private static byte[] StringToByteArray(string hex)
        {
          return Enumerable.Range(0, hex.Length)
                           .Where(x => x % 2 == 0)
                           .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                           .ToArray();
        }

        public static string ConvertOidBytesToString(string oidBytesStr)
        {
            try
            {
                var oidByteArr = StringToByteArray(oidBytesStr);
                // The content is placed after a four-byte header that makes it a SEQUENCE holding
                // one OBJECT IDENTIFIER, which is the layout the extension constructor parses.
                byte[] extData = new byte[oidByteArr.Length + 4];
                Array.Copy(oidByteArr, 0, extData, 4, oidByteArr.Length);
                extData[0] = Convert.ToByte(48);
                // Both length bytes use the single-byte form; content longer than 253 bytes makes
                // Convert.ToByte overflow here, and the caller gets "".
                extData[1] = Convert.ToByte(oidByteArr.Length + 2);
                extData[2] = Convert.ToByte(6);
                extData[3] = Convert.ToByte(oidByteArr.Length);

                X509EnhancedKeyUsageExtension x509EnhancedKeyUsageExtension = new X509EnhancedKeyUsageExtension(new AsnEncodedData(extData), false);

                if (x509EnhancedKeyUsageExtension == null || x509EnhancedKeyUsageExtension.EnhancedKeyUsages == null || x509EnhancedKeyUsageExtension.EnhancedKeyUsages.Count == 0)
                {
                    return "";
                }
                else
                {
                    // Only the first usage is returned; the built sequence holds just one OID
                    // anyway.
                    return x509EnhancedKeyUsageExtension.EnhancedKeyUsages[0].Value;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string ConvertOidToBytesAsString(string oidStr)
        {
            try
            {
                var oidObj = new Oid(oidStr);

                // Only values made purely of digits and dots are accepted; anything else yields
                // "".
                Regex oidPattern = new Regex("^[0-9.]*$");
                if (oidPattern.IsMatch(oidObj.Value) == false)
                {
                    return "";
                }
                else
                {
                    X509EnhancedKeyUsageExtension x509EnhancedKeyUsageExtension = new X509EnhancedKeyUsageExtension(new OidCollection() { oidObj }, false);

                    if (x509EnhancedKeyUsageExtension == null)
                    {
                        return "";
                    }
                    else
                    {
                        // RawData is the SEQUENCE header, then the OBJECT IDENTIFIER header, then
                        // the content; skipping four bytes mirrors the header built in
                        // ConvertOidBytesToString and assumes single-byte lengths.
                        byte[] oidByteArr = new byte[x509EnhancedKeyUsageExtension.RawData.Length - 4];
                        Array.Copy(x509EnhancedKeyUsageExtension.RawData, 4, oidByteArr, 0, oidByteArr.Length);
                        // The bytes become uppercase hex without separators, e.g. 2B-06 becomes
                        // "2B06", the format StringToByteArray reads back.
                        return BitConverter.ToString(oidByteArr).Replace("-", "");
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

    }
}
