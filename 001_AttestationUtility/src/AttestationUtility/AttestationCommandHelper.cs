/*
 * Shared helpers for the command-line attestation tool. Parse turns the first argument into a
 * command object and hands it the remaining arguments. The static methods read inputs, extract and
 * hash material, and call native code or the network. The file and XML readers load a nonce, an
 * administrative certificate or a compiled policy. The certificate path decodes a PKCS#7 bundle,
 * picks the leaf by chain length and hashes its RSA modulus as TLV, while the policy helpers hash
 * a policy or read its version tag. The readers and extractors wrap any failure in
 * AttestationException with a status, while the download and group ID methods return a status
 * instead.
 */
using AuthenticateProfileEditor.Helper;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Threading.Tasks;
using System.Xml;
using System.Reflection;
using PolicyCompiler;
using System.Linq;
using BackendAttestationUtilityNativeMethods;

namespace AttestationUtility
{
    class AttestationCommandHelper
    {
        /// <summary>
        /// Each of these properties reads an assembly attribute on every access; GetCustomAttribute
        /// returns null when the attribute is absent, so the assembly must carry it.
        /// </summary>
        private static string ProductName { get { return ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute), false)).Product; } }

        private static string NameApp { get { return ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute), false)).Title; } }

        private static string CopyRights { get { return ((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute), false)).Copyright; } }

        /// <summary>
        /// Taken from the file version resource of the executing assembly's file, not from the
        /// assembly version.
        /// </summary>
        private static string Version { get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion; } }

        private static string Usage
        {
            get
            {
                return @"
Description: This utility enables you to attest (verify) the correctness of the JalviNia environment and data on a platform. Run this tool in a secure environment in the back-end. In addition, you will need to run a PowerShell script on the platform. For more information, refer to the Attestation Utility guide.
Syntax: AttestationUtility.exe [Build-Request | Verify-Response] [options]  [/? | /Help]

Flags:
    Build-Request:      Creates an attestation data request file
    Verify-Response:    Verifies the attestation response file that was generated on the platform
    /? | /Help:         Displays information about the options available";
            }
        }

        public static void PrintHeader()
        {
            Console.WriteLine("{0} {1}", ProductName, Version);
            Console.WriteLine(CopyRights);
        }

        private static void ShowHelp()
        {
            Console.WriteLine(Usage);
        }

        /// <summary>
        /// Only the first argument picks the command, compared case-insensitively, and the rest
        /// goes to that command's own Parse. Returns null after printing help, which Main treats as
        /// nothing to run; an empty argument list or an unknown command throws with INVALID_INPUT.
        /// </summary>
        public static IAttestationCommand Parse(string[] args)
        {
            if (args.Length < 1)
            {
                throw new AttestationException("Error: number of argument is too small", AttestationStatus.INVALID_INPUT);
            }

            IAttestationCommand command;

            switch (args[0].ToLower())
            {
                case "build-request":
                    command = new BuildRequestCommand();
                    break;

                case "verify-response":
                    command = new VerifyResponse();
                    break;

                case "get-epid-certificate":
                    command = new GetEpidCertificate();
                    break;

                case "/?":
                case "/h":
                case "/help":
                    ShowHelp();
                    return null;

                default:
                    throw new AttestationException(args[0] + " command is unsupported", AttestationStatus.INVALID_INPUT);
            }

            // Skip(1) strips the command name, so "build-request /RequestFile r.bin" gives the
            // command just "/RequestFile" and "r.bin".
            command.Parse(args.Skip(1).ToArray());

            return command;
        }

        /// <summary>
        /// Any read failure, such as a missing file, is rethrown as AttestationException with
        /// INPUT_IS_NULL and the path in the message.
        /// </summary>
        public static byte[] ReadBinaryFile(String filePath)
        {
            try
            {
                byte[] file = File.ReadAllBytes(filePath);
                return file;
            }
            catch (Exception e)
            {
                throw new AttestationException(String.Format("Failed reading from {0}: {1}", filePath, e.Message), AttestationStatus.INPUT_IS_NULL);
            }
        }

        /// <summary>
        /// Parses the comma-separated decimal format that BuildRequestCommand writes, so "12,7,255"
        /// yields the bytes 12, 7 and 255. Each item must fit in a byte. An empty file splits into
        /// one empty string, which Convert.ToByte rejects, so the method fails rather than
        /// returning an empty nonce; all failures become INPUT_IS_NULL.
        /// </summary>
        public static byte[] ReadNonce(String nonceFilePath)
        {
            try
            {
                using (StreamReader reader = new StreamReader(nonceFilePath, System.Text.Encoding.ASCII))
                {
                    String Data = reader.ReadToEnd();
                    String[] List = Data.Split(',');
                    uint i = 0;
                    byte[] Nonce = new byte[List.Length];
                    foreach (String b in List)
                    {
                        Nonce[i] = Convert.ToByte(b);
                        i++;
                    }
                    return Nonce;
                }
            }
            catch (Exception e)
            {
                throw new AttestationException(String.Format("Failed reading from {0}: {1}", nonceFilePath, e.Message), AttestationStatus.INPUT_IS_NULL);
            }
        }

        /// <summary>
        /// Only the first AdministrativeCertificate element is used, its format attribute must be
        /// p7b, and its body is returned base64-decoded. A missing format attribute makes the
        /// indexer return null and throws. That exception and the checks' own exceptions are caught
        /// below and rethrown as INVALID_INPUT, so callers never see INVALID_FORMAT from here.
        /// </summary>
        public static byte[] GetAdminCertFromXmlPolicy(String policyFilePath)
        {
            try
            {
                XmlDocument PolicyEditor = new XmlDocument();
                PolicyEditor.Load(policyFilePath);
                XmlNodeList AdminCertTag = PolicyEditor.GetElementsByTagName("AdministrativeCertificate");
                if (AdminCertTag.Count == 0)
                {
                    throw new AttestationException(policyFilePath + " is not a valid JalviNia XML policy file. Missing AdministrativeCertificate tag", AttestationStatus.INVALID_FORMAT);
                }
                XmlNode AdministrativeCertificate = AdminCertTag[0];
                if (AdministrativeCertificate.Attributes["format"].Value != "p7b")
                {
                    throw new AttestationException(policyFilePath + " is not a valid JalviNia XML policy file. AdministrativeCertificate format attribute is not p7b", AttestationStatus.INVALID_FORMAT);
                }
                return Convert.FromBase64String(AdministrativeCertificate.InnerText);
            }
            catch (Exception e)
            {
                throw new AttestationException(String.Format("Failed reading from {0}: {1}", policyFilePath, e.Message), AttestationStatus.INVALID_INPUT);
            }
        }

        /// <summary>
        /// Picks the certificate whose chain, built with the whole collection as extra store, has
        /// the most elements; on a tie the earlier one is kept. For a root, intermediate and leaf
        /// the chains count 1, 2 and 3, so the leaf wins. Only the element count matters, not
        /// whether Build reports a valid chain, and revocation is not checked. An empty collection
        /// returns null.
        /// </summary>
        private static X509Certificate2 DetermineLeafCert(X509Certificate2Collection certificates)
        {
            int maxChainLength = 0;
            int certificatesCount = certificates.Count;
            X509Certificate2 candidate = null;

            foreach (X509Certificate2 certificate in certificates)
            {
                X509Chain chain = new X509Chain();
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.ExtraStore.AddRange(certificates);

                chain.Build(certificate);

                if (chain.ChainElements.Count > maxChainLength)
                {
                    candidate = certificate;
                    maxChainLength = chain.ChainElements.Count;
                    if (maxChainLength == certificatesCount)
                    {
                        // if the chain length is in the size of certificates we're done
                        break;
                    }
                }
            }

            return candidate;
        }

        /// <summary>
        /// Returns a 32-byte SHA-256 digest of a TLV blob holding the chosen certificate's RSA
        /// modulus and a constant exponent byte array under two tags. Because the exponent bytes
        /// are constants, two certificates with the same modulus give the same hash. A non-RSA key,
        /// an empty bundle or any decoding error all surface as INVALID_FORMAT.
        /// </summary>
        public static byte[] GetPubKeyHashFromCertData(byte[] certData)
        {
            try
            {
                SignedCms signedData = new SignedCms();
                signedData.Decode(certData);

                if (signedData.Certificates.Count == 0)
                {
                    throw new AttestationException("The p7b doesn't contains any certificate", AttestationStatus.INVALID_FORMAT);
                }

                X509Certificate2 leafCertificate = DetermineLeafCert(signedData.Certificates);
                if (leafCertificate == null)
                {
                    throw new AttestationException("Couldn't find any appropriate certificate", AttestationStatus.INVALID_FORMAT);
                }

                RSACryptoServiceProvider RSA = leafCertificate.PublicKey.Key as RSACryptoServiceProvider;

                if (RSA == null)
                {
                    throw new AttestationException("Couldn't get any public key from the certificate", AttestationStatus.INVALID_FORMAT);
                }
                RSAParameters RSAParam = RSA.ExportParameters(false);

                byte[] pubExp = { 0x00, 0x01, 0x00, 0x01 };
                byte[] modulus = RSAParam.Modulus;


                // The tag order and the length values shape the bytes that get hashed, so changing
                // either changes the digest.
                TlvDictionary pubKeyDict = new TlvDictionary();
                pubKeyDict.AddToDictionary(31520, (short)modulus.Length, modulus);
                pubKeyDict.AddToDictionary(31521, (short)pubExp.Length, pubExp);

                byte[] pubKey = pubKeyDict.Dictionary;

                SHA256 SHA = SHA256.Create();

                return SHA.ComputeHash(pubKey);
            }
            catch (Exception e)
            {
                throw new AttestationException("Certificate content is invalid: " + e.Message, AttestationStatus.INVALID_FORMAT);
            }
        }

        /// <summary>
        /// Delegates to SignPolicy.ParseSignedPolicy and returns its result as an array; any
        /// exception from it is rethrown as INVALID_FORMAT.
        /// </summary>
        public static byte[] ConvertSpolToPolicy(byte[] spolData)
        {
            try
            {
                return SignPolicy.ParseSignedPolicy(spolData, true, null).ToArray();
            }
            catch (Exception e)
            {
                throw new AttestationException("SPOL content is invalid: " + e.Message, AttestationStatus.INVALID_FORMAT);
            }
        }

        /// <summary>
        /// Works like GetAdminCertFromXmlPolicy but reads the first CompiledPolicy element, which
        /// must be marked format base64 and signed true. Returns the decoded bytes, and every
        /// failure, including these checks, ends as INVALID_INPUT.
        /// </summary>
        public static byte[] GetSPolFromXmlPolicy(String policyFilePath)
        {
            try
            {
                XmlDocument PolicyEditor = new XmlDocument();
                PolicyEditor.Load(policyFilePath);
                XmlNodeList SpolTag = PolicyEditor.GetElementsByTagName("CompiledPolicy");
                if (SpolTag.Count == 0)
                {
                    throw new AttestationException(policyFilePath + "is not a valid JalviNia XML policy file. Missing CompiledPolicy tag", AttestationStatus.INVALID_FORMAT);
                }
                XmlNode CompiledPolicy = SpolTag[0];
                if (CompiledPolicy.Attributes["format"].Value != "base64" || CompiledPolicy.Attributes["signed"].Value != "true")
                {
                    throw new AttestationException(policyFilePath + "is not a valid JalviNia XML policy file. CompiledPolicy format attribute is not base64 or is not signed", AttestationStatus.INVALID_FORMAT);
                }
                return Convert.FromBase64String(CompiledPolicy.InnerText);
            }
            catch (Exception e)
            {
                throw new AttestationException(String.Format("Failed reading from {0}: {1}", policyFilePath, e.Message), AttestationStatus.INVALID_INPUT);
            }
        }

        /// <summary>
        /// A null policy makes ComputeHash throw, which is rethrown as INVALID_FORMAT; otherwise
        /// the result is always 32 bytes.
        /// </summary>
        public static byte[] GetPolicyHashFromPolicy(byte[] policy)
        {
            SHA256 SHA;
            try
            {
                SHA = SHA256.Create();
                return SHA.ComputeHash(policy);
            }
            catch (Exception e)
            {
                throw new AttestationException("Error: " + e.Message, AttestationStatus.INVALID_FORMAT);
            }
        }

        /// <summary>
        /// Scans the top-level TLV entries from offset 0 and returns the value of the first entry
        /// with the version tag, converted to int and then cast to uint. If no entry matches, the
        /// handler below catches the "missing" exception and rethrows it as "Error: Policy version
        /// is missing".
        /// </summary>
        public static uint GetPolicyVersionFromPolicy(byte[] policy)
        {
            try
            {
                TlvDictionary.TagVsValue[] tlvList = TlvDictionary.DeSerializeToTlvDictionaryWithTags(policy, 0).ToArray();
                foreach (TlvDictionary.TagVsValue tlv in tlvList)
                {
                    if (tlv.Tag == 31618)
                    {
                        return (uint)TlvDictionary.convertToInt(tlv.Value);
                    }
                }
                throw new AttestationException("Policy version is missing", AttestationStatus.INVALID_FORMAT);
            }
            catch (Exception e)
            {
                throw new AttestationException("Error: " + e.Message, AttestationStatus.INVALID_FORMAT);
            }
        }

        /// <summary>
        /// Builds the URL by putting groupID into a format taken from the EpidCertificateUrlFormat
        /// app setting, or a built-in default, then writes the response body to resultsFile,
        /// blocking on each task with Wait. It returns a status instead of throwing: a non-200
        /// reply gives MISSING_GROUP_CERTIFICATE, and any exception, including a file write
        /// failure, gives NO_INTERNET_CONNECTION.
        /// </summary>
        public static AttestationStatus DownloadEpidCertificate(String groupID, String resultsFile)
        {
            HttpClient client = new HttpClient();
            Task<HttpResponseMessage> response = null;
            try
            {
                Uri URIToDownload = new Uri(string.Format(System.Configuration.ConfigurationManager.AppSettings["EpidCertificateUrlFormat"] ?? "https://verify.epid.trustedservices.intel.com/epid11/{0}/pubkey.crt", groupID));
                response = client.GetAsync(URIToDownload);
                response.Wait();

                if (response.Result.StatusCode != HttpStatusCode.OK)
                {
                    return AttestationStatus.MISSING_GROUP_CERTIFICATE;
                }

                Task<byte[]> resultTask = response.Result.Content.ReadAsByteArrayAsync();
                resultTask.Wait();
                File.WriteAllBytes(resultsFile, resultTask.Result);
            }
            catch (Exception)
            {
                return AttestationStatus.NO_INTERNET_CONNECTION;
            }
            finally
            {
                // Runs on every path, including the early returns, so the client is released
                // whatever the outcome.
                client.Dispose();
            }

            return AttestationStatus.STATUS_OK;
        }

        /// <summary>
        /// The native call returns the ID as a number, which is formatted here as eight uppercase
        /// hex digits, so 0xAB becomes "000000AB". groupID is set whatever the status, so callers
        /// should check the status before using it. A null attestationData throws on Length before
        /// the native call.
        /// </summary>
        public static AttestationStatus GetGroupIDFromAttestationData(byte[] attestationData, ref String groupID)
        {
            uint groupIDInHex = 0;
            AttestationStatus status = NativeMethods.ExtractGroupIDFromAttestationData(attestationData, (uint)attestationData.Length, ref groupIDInHex);
            groupID = groupIDInHex.ToString("X8");
            return status;
        }
    }
}
