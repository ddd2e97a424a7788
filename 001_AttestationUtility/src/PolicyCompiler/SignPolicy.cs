/*
 * Signs a compiled policy with a certificate's RSA key using SHA-256. It packs the policy, the
 * certificate's public key and the signature into one DER-style ASN.1 structure, which
 * ParseSignedPolicy walks back to return the policy bytes after checking the signature. The ASN.1
 * readers share a position index passed by ref; GetNextTag steps into every SEQUENCE or SET, so
 * its caller only ever sees primitive items. A certificate store lookup backs SignData when a
 * private key is not an RSACryptoServiceProvider, and further helpers export chains as base64
 * PKCS#7 and convert hex to and from base64.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PolicyCompiler
{
    public static class SignPolicy
    {
        public static byte[] SignData(X509Certificate2 cert, byte[] data)
        {
            if (data == null || !data.Any())
                return null;

            // Access Private Key from TPM or CSP
            RSACryptoServiceProvider csp = cert.PrivateKey as RSACryptoServiceProvider;

            if (csp == null)
            {
                // Looks the same certificate up by thumbprint, current user's personal store
                // first, then the machine's, and retries its key; null comes back if that still
                // fails.
                X509Certificate2Collection certs = GetCertificates(cert.Thumbprint);

                if (certs.Count > 0)
                    cert = certs[0];

                csp = cert.PrivateKey as RSACryptoServiceProvider;

                if (csp == null)
                    return null;
            }

            // Verify Key Availability
            RSACryptoServiceProvider publicKey = cert.PublicKey.Key as RSACryptoServiceProvider;
            if (publicKey == null)
                return null;

            if (csp.CspKeyContainerInfo.ProviderType == 0x00000018)
            {
                return csp.SignData(data, CryptoConfig.MapNameToOID("SHA256"));
            }

            // Other keys must be exportable: their private parameters are copied into a new
            // provider opened with the public key's provider type and name and the same container
            // and key number, which then signs; otherwise an exception with an empty message is
            // thrown.
            if (csp.CspKeyContainerInfo.Exportable)
            {
                CspParameters container =
                    new CspParameters(
                    publicKey.CspKeyContainerInfo.ProviderType,
                    publicKey.CspKeyContainerInfo.ProviderName,
                    csp.CspKeyContainerInfo.UniqueKeyContainerName);

                container.KeyNumber = (int)csp.CspKeyContainerInfo.KeyNumber;


                using (RSACryptoServiceProvider sprovider = new RSACryptoServiceProvider(csp.KeySize, container))
                {
                    if (csp.CspKeyContainerInfo.Exportable)
                    {
                        sprovider.ImportParameters(csp.ExportParameters(true));
                    }

                    if (sprovider.KeySize == csp.KeySize)
                    {
                        return sprovider.SignData(data, CryptoConfig.MapNameToOID("SHA256"));
                    }

                    throw new Exception("");
                }

            }

            throw new Exception("");
        }

        public static bool ValidateData(AsymmetricAlgorithm publicKey, byte[] data, byte[] sig)
        {
            // Returns false instead of throwing for a missing key, empty data or a key that is not
            // an RSACryptoServiceProvider.
            if (publicKey == null || data == null || !data.Any())
                return false;

            RSACryptoServiceProvider provider = publicKey as RSACryptoServiceProvider;

            if (provider == null)
                return false;

            return provider.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), sig);
        }

        public static string GetHexToBase64(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                // Reads two hex characters at each even index, so "0AFF" gives 0A FF and then
                // "Cv8="; an odd length makes the last Substring throw.
                byte[] bytes = Enumerable.Range(0, data.Length)
                     .Where(x => x % 2 == 0)
                     .Select(x => Convert.ToByte(data.Substring(x, 2), 16))
                     .ToArray();

                return Convert.ToBase64String(bytes);
            }
            return string.Empty;
        }

        public static string GetBase64ToHex(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                byte[] bytes = Convert.FromBase64String(data);
                return bytes.Select(x => x.ToString("X2")).Aggregate((b1, b2) => (b1 + b2));
            }
            return string.Empty;
        }

        public static string GetP7BBase64(X509Certificate2Collection Certs)
        {
            return Convert.ToBase64String(Certs.Export(X509ContentType.Pkcs7));
        }

        public static X509Certificate2Collection ConvertChainToCollection(X509ChainElementCollection Certs)
        {
            X509Certificate2Collection coll = new X509Certificate2Collection();
            var enm = Certs.GetEnumerator();

            while (enm.MoveNext())
            {
                X509ChainElement e = enm.Current;
                coll.Add(e.Certificate);
            }

            return coll;
        }

        public static string GetP7BBase64(X509Certificate2 Cert, X509Certificate2Collection extraCerts = null)
        {
            bool isOnline = false;
            X509Chain chain = null;
            // At most two builds: the first passes false to X509Chain's constructor, the second
            // true, which selects the machine context; revocation is checked offline across the
            // whole chain. Before the second build, the first chain's certificates are added to
            // extraCerts, so a caller's collection grows.
            do
            {
                if (chain != null && chain.ChainElements != null)
                {
                    if (extraCerts == null)
                        extraCerts = new X509Certificate2Collection();

                    extraCerts.AddRange(ConvertChainToCollection(chain.ChainElements));
                }

                chain = new X509Chain(isOnline);

                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

                if (extraCerts != null)
                    chain.ChainPolicy.ExtraStore.AddRange(extraCerts);

                // If both builds fail, the second chain's elements, however partial, are still
                // exported.
                if (chain.Build(Cert))
                    break;

            } while ((isOnline = !isOnline));

            if (chain.ChainElements == null)
                return GetP7BBase64(new X509Certificate2Collection(Cert));

            return GetP7BBase64(ConvertChainToCollection(chain.ChainElements));
        }

        public static X509Certificate2Collection GetCertificates(string thumbprint = null, bool? isMachineStore = null)
        {
            // With isMachineStore set only that store is searched; without it the machine store is
            // tried only when the user store finds nothing.
            if (isMachineStore.HasValue)
            {
                if (!isMachineStore.Value)
                    return GetCertificatesFromStore(thumbprint, new X509Store(StoreName.My, StoreLocation.CurrentUser));
                else
                    return GetCertificatesFromStore(thumbprint, new X509Store(StoreName.My, StoreLocation.LocalMachine));
            }

            X509Certificate2Collection certs = GetCertificatesFromStore(thumbprint, new X509Store(StoreName.My, StoreLocation.CurrentUser));
            if ((certs == null || certs.Count == 0))
                certs = GetCertificatesFromStore(thumbprint, new X509Store(StoreName.My, StoreLocation.LocalMachine));

            return certs;
        }

        private static X509Certificate2Collection GetCertificatesFromStore(string thumbprint, X509Store store)
        {
            store.Open(OpenFlags.IncludeArchived);

            // A null or empty thumbprint returns the whole store; the search passes validOnly
            // false, so expired certificates still match.
            X509Certificate2Collection foundCerts = string.IsNullOrEmpty(thumbprint) ? store.Certificates : store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);

            store.Close();

            return foundCerts;
        }

        /// <summary>
        /// Writes a DER length: the int's bytes are reversed to most significant first on
        /// little-endian machines, then trimmed, so 13 gives 0D, 200 gives 81 C8, 256 gives 82 01
        /// 00 and 0x123456 gives 83 12 34 56.
        /// </summary>
        private static byte[] GetASN1Length(int size)
        {
            List<byte> listByte = BitConverter.GetBytes(size).Reverse().ToList<byte>();

            if (size < 127)
                return listByte.Skip(3).ToArray();
            else if (size < 256)
            {
                listByte[2] = 0x81;
                return listByte.Skip(2).ToArray();
            }

            if (size < 0x10000)
            {
                listByte[1] = 0x82;
                return listByte.Skip(1).ToArray();
            }

            if (size < 0x1000000)
            {
                listByte[0] = 0x83;
                return listByte.ToArray();
            }

            listByte.Insert(0, 0x84);
            return listByte.ToArray();
        }

        /// <summary>
        /// Leaves pos on the first content byte: 81 C8 gives 200, 82 01 00 gives 256, a byte below
        /// 0x80 is the length itself; -1 means the needed bytes lie past the end.
        /// </summary>
        private static int GetASN1Length(List<Byte> arr, ref int pos)
        {
            if (arr == null || arr.Count <= 0 || arr.Count <= pos)
                return -1;

            byte tag = arr[pos];
            if ((tag & 0x80) != 0)
            {
                if (tag == 0x81)
                {
                    int sz = arr.Count;
                    if (sz <= ++pos)
                        return -1;
                }
                else if (tag == 0x82)
                {
                    pos += 3;
                    if (arr.Count < pos)
                        return -1;

                    return (arr[pos - 2] << 8) + arr[pos - 1];
                }
            }

            return arr[pos++];
        }

        /// <summary>
        /// Inserts the list's current length at the front and the tag ahead of it, so everything
        /// built so far becomes the content of one element.
        /// </summary>
        private static void AddTag(byte tag, ref List<byte> arr)
        {
            arr.InsertRange(0, GetASN1Length(arr.Count));
            arr.Insert(0, tag);
        }

        private static bool GetNextTag(List<Byte> arr, ref int pos, out byte tag, out byte[] value, ref int deep)
        {
            value = null;
            tag = 0;

            int sz = (arr).Count;
            if (sz <= 0 || sz <= pos)
                return false;

            tag = arr[pos++];
            int nLength = GetASN1Length(arr, ref pos);

            switch (tag)
            {
                case 0x02:
                case 0x04:
                case 0x06:
                    {
                        value = new byte[nLength];
                        arr.CopyTo(pos, value, 0, nLength);
                        pos += nLength;
                        return true;
                    }

                case 0x05:
                    value = new byte[0];
                    return true;

                // Not returned: deep counts it, its declared length must fit, and the call
                // recurses into its first item; deep never goes down, so it counts every SEQUENCE
                // or SET entered so far.
                case 0x30:
                case 0x31:
                    {
                        deep++;

                        if (sz < pos + nLength)
                            throw new Exception("Invalid tag");

                        return GetNextTag(arr, ref pos, out tag, out value, ref deep);
                    }
                default:
                    throw new Exception("Invalid tag");
            }
        }

        public static byte[] GetSignedPolicy(byte[] compiledPolicy, X509Certificate2 cert)
        {
            if (compiledPolicy == null || !compiledPolicy.Any())
                throw new Exception("Invalid tag");

            if (cert == null || cert.PrivateKey == null)
                throw new Exception("Invalid tag");


            byte[] signature = SignData(cert, compiledPolicy);

            // Built back to front: SEQUENCE { INTEGER 1, OCTET STRING policy, SET { SEQUENCE {
            // public key, SEQUENCE { SEQUENCE { OID, NULL }, OCTET STRING signature } } } }.
            List<byte> listBytes = new List<byte>();
            listBytes.Add(0x30);
            // 13 is this SEQUENCE's content: 2 + 9 bytes of OID and 2 bytes of NULL.
            listBytes.AddRange(GetASN1Length(13));
            listBytes.Add(0x06);
            listBytes.AddRange(GetASN1Length(9));
            listBytes.AddRange(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B });
            listBytes.Add(0x05);
            listBytes.AddRange(GetASN1Length(0));
            listBytes.Add(0x04);
            listBytes.AddRange(GetASN1Length(signature.Length));
            listBytes.AddRange(signature);

            AddTag(0x30, ref listBytes);

            // For an RSA certificate these bytes are a SEQUENCE of modulus and exponent INTEGERs,
            // which ParseSignedPolicy reads back.
            listBytes.InsertRange(0, cert.GetPublicKey());

            AddTag(0x30, ref listBytes);
            AddTag(0x31, ref listBytes);


            listBytes.InsertRange(0, compiledPolicy);
            listBytes.InsertRange(0, GetASN1Length(compiledPolicy.Length));
            listBytes.Insert(0, 0x04);

            listBytes.Insert(0, 0x01);
            listBytes.InsertRange(0, GetASN1Length(1));
            listBytes.Insert(0, 0x02);

            AddTag(0x30, ref listBytes);
            return listBytes.ToArray();
        }

        public static List<byte> ParseSignedPolicy(byte[] signedPolicy, bool validatCertificate = true, RSACryptoServiceProvider csp = null)
        {
            if (signedPolicy.Length < 4)
                throw new Exception("Invalid ASN.1 structure");

            List<byte> policyAsnBytes = new List<byte>(signedPolicy);
            int pos = 1;
            byte tag = 0;
            byte[] value = null;

            int version = 0;

            List<byte> Version = null;
            List<byte> modulus = null;
            List<byte> exponent = null;
            List<byte> signature = null;

            // The outer length is read right after the first tag byte; pos then restarts at 0 so
            // GetNextTag begins with the outer SEQUENCE.
            int nLength = GetASN1Length(policyAsnBytes, ref pos);
            pos = 0;

            // version receives the nesting depth: with GetSignedPolicy's layout the INTEGER and
            // policy sit at depth 1, the key INTEGERs at depth 4 and the signature at depth 6.
            while (nLength > pos && GetNextTag(policyAsnBytes, ref pos, out tag, out value, ref version))
            {
                if (value == null || ((tag != 0x05) && !value.Any()) || tag == 0x00)
                {
                    throw new Exception("Unsupported policy ASN.1 structure");
                }
                List<byte> valContent = value.ToList();

                switch (tag)
                {
                    case 0x02:
                        {
                            // The depth-1 INTEGER is the version and a leading zero byte is
                            // rejected; deeper INTEGERs over 4 bytes become the modulus, others
                            // the exponent, such as 01 00 01.
                            if (version == 1)
                            {
                                if (value[0] == 0x00)
                                {
                                    throw new Exception("Invalid policy version");
                                }
                            }
                            else if (value.Length > 0x4)
                            {
                                modulus = valContent;
                            }
                            else
                            {
                                exponent = valContent;
                            }
                        }
                        break;

                    case 0x04:
                        {
                            // Version takes the depth-1 OCTET STRING, the policy bytes; any deeper
                            // one is the signature.
                            if (version == 1)
                                Version = valContent;
                            else
                                signature = valContent;
                        }
                        break;

                    case 0x05:
                        break;

                    case 0x06:
                        break;

                }
            }

            if (signature == null || !signature.Any())
                throw new Exception("Missing signature in ASN.1 policy");

            if (exponent == null || modulus == null)
                throw new Exception("Missing public key in ASN.1 policy");

            if (Version == null || !Version.Any())
                throw new Exception("Invalid policy version");

            RSAParameters param = new RSAParameters();
            param.Exponent = exponent.ToArray();
            // A leading zero, which DER adds when the modulus's high bit is set, is dropped
            // because RSAParameters takes unsigned big-endian bytes.
            param.Modulus = modulus[0] == 0x00 ? modulus.Skip(1).ToArray() : modulus.ToArray();

            RSACryptoServiceProvider csp1 = new RSACryptoServiceProvider();
            csp1.ImportParameters(param);

            // A caller's csp takes precedence over the key read from the structure.
            RSACryptoServiceProvider verifier = csp ?? csp1;

            // With validatCertificate false no signature check is made.
            if (validatCertificate && !ValidateData(verifier, Version.ToArray(), signature.ToArray()))
            {
                throw new Exception("Failed to verify policy signature");
            }

            return Version;
        }
    }
}
