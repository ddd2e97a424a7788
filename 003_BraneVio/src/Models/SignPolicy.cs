/*
 * Signs compiled policy bytes with a certificate's CNG private key using SHA-256 and PKCS#1
 * padding, then wraps the policy, public key and signature in a hand-built DER structure. It also
 * parses such a blob back and checks the signature against the RSA key the blob carries.
 * GetSignedPolicy builds the blob inside out with the length encoder and AddTag, while
 * ParseSignedPolicy walks it with GetNextTag and the length reader and relies on the order the
 * builder writes. Helpers convert between hex and Base64, pack certificates or a built chain into
 * Base64 PKCS#7, and look certificates up in the user or machine personal store.
 */
using BraneVio.Properties;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace BraneVio.Models
{
    public static class SignPolicy
    {
        public static byte[] SignData(X509Certificate2 cert, byte[] data)
        {
            if (data != null && data.Any())
            {
                SafeNCryptKeyHandle privKey;
                // Returns null rather than throwing when the certificate's private key cannot be
                // opened, the same result as for null or empty data.
                var ret = CryptoCNG.NcryptOpenCertKey(cert.Handle, out privKey);
                if(ret != CryptoCNG.SecurityStatus.ErrorSuccess)
                {
                    return null;
                }
                SHA256Cng sha = new SHA256Cng();
                byte[] hash = sha.ComputeHash(data);
                // The padding info names the hash algorithm so the signature encodes a SHA-256
                // digest; it is marshalled to unmanaged memory because the sign call takes a
                // pointer.
                CryptoCNG.BCRYPT_PKCS1_PADDING_INFO pi = new CryptoCNG.BCRYPT_PKCS1_PADDING_INFO();
                pi.pszAlgId = "SHA256";
                System.IntPtr pinfo = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(pi));
                System.Runtime.InteropServices.Marshal.StructureToPtr(pi, pinfo, false);
                int pcbResultTmp = 0;
                // The first call passes no output buffer to learn the signature size in
                // pcbResultTmp; the second call fills a buffer of that size.
                ret = CryptoCNG.NCryptSignHash(privKey, pinfo, hash, hash.Length, null, 0, out pcbResultTmp, CryptoCNG.Flags.BCRYPT_PAD_PKCS1);
                if (ret != CryptoCNG.SecurityStatus.ErrorSuccess)
                {
                    throw new Exception("Failed to sign with the selected certificate error: " + ret.ToString());
                }
                byte[] result = new byte[pcbResultTmp];
                ret = CryptoCNG.NCryptSignHash(privKey, pinfo, hash, hash.Length, result, result.Length,out pcbResultTmp, CryptoCNG.Flags.BCRYPT_PAD_PKCS1);
                if (ret != CryptoCNG.SecurityStatus.ErrorSuccess)
                {
                    throw new Exception("Failed to sign with the selected certificate error: " + ret.ToString());
                }
                return result;
            }
            return null;
        }
        public static bool ValidateData(AsymmetricAlgorithm publicKey, byte[] data, byte[] sig)
        {
            if (publicKey != null && data != null && data.Any())
            {
                var rsaKey = publicKey as RSACryptoServiceProvider;
                // Only RSACryptoServiceProvider keys are handled; any other key type, a null key
                // or empty data yields false.
                if (rsaKey == null) return false;
                return rsaKey.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), sig);
            }

            return false;
        }
        public static string GetHexToBase64(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                // Parses each pair of hex characters at even offsets into one byte: "0A1B" gives
                // 0x0A, 0x1B and then "Chs=". With an odd length the last pair is a single
                // character, and Substring throws.
                return Convert.ToBase64String(Enumerable.Range(0, data.Length)
                 .Where(x => x % 2 == 0)
                 .Select(x => Convert.ToByte(data.Substring(x, 2), 16))
                 .ToArray());

            }
            return string.Empty;
        }
        public static string GetBase64ToHex(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                // Each byte becomes two upper-case hex digits, joined in order.
                return Convert.FromBase64String(data).Select(x => x.ToString("X2")).Aggregate((b1, b2) => b1 + b2);
            }
            return string.Empty;
        }
        public static X509Certificate2Collection GetP7BCertificates(string p7bBase64)
        {
            byte[] buff = Convert.FromBase64String(p7bBase64);
            SignedCms cms = new SignedCms();
            // Decodes a PKCS#7 signed message and returns the certificates embedded in it.
            cms.Decode(buff);
            return cms.Certificates;
        }
        public static string GetP7BBase64(X509Certificate2Collection Certs)
        {
            return Convert.ToBase64String(Certs.Export(X509ContentType.Pkcs7));
        }
        public static X509Certificate2Collection ConvertChainToCollection(X509ChainElementCollection Certs)
        {
            X509Certificate2Collection result = new X509Certificate2Collection();
            // Copies each chain element's certificate in chain order, end certificate first.
            X509ChainElementEnumerator certEnum = Certs.GetEnumerator();
            while (certEnum.MoveNext())
            {
                X509ChainElement current = certEnum.Current;
                result.Add(current.Certificate);
            }

            return result;
        }
        public static string GetP7BBase64(X509Certificate2 Cert, X509Certificate2Collection extraCerts = null)
        {
            // This flag is passed as the useMachineContext argument of X509Chain, so the first
            // build uses the user context and the retry uses the machine context.
            bool online = false;
            X509Chain chain = null;
            while (true)
            {
                // On the retry, the certificates from the failed first build are added to
                // extraCerts; when the caller passed a collection, that same collection grows.
                if(chain != null && chain.ChainElements != null)
                {
                    if(extraCerts == null)
                    {
                        extraCerts = new X509Certificate2Collection();
                    }
                    extraCerts.AddRange(ConvertChainToCollection(chain.ChainElements));
                }
                chain = new X509Chain(online);
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                // Revocation is checked for every element, but only from cached data, with no
                // network retrieval.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                if (extraCerts != null)
                {
                    chain.ChainPolicy.ExtraStore.AddRange(extraCerts);
                }

                if (chain.Build(Cert))
                {
                    break;
                }
                // Flipping the flag allows exactly one retry: a failed first build switches to
                // machine context, and a failed second flips back to false and stops, leaving that
                // last chain's elements to be exported although it did not validate.
                online = !online;
                if (!online)
                {
                    break;
                }
            }
            if (chain.ChainElements == null)
            {
                return GetP7BBase64(new X509Certificate2Collection(Cert));
            }
            return GetP7BBase64(ConvertChainToCollection(chain.ChainElements));
        }


        public static X509Certificate2Collection GetCertificates(string thumbprint = null, bool? isMachineStore = null)
        {

            // With an explicit flag only that store is searched; with null the current user's
            // store is tried first, and the machine store only when that finds nothing.
            if (isMachineStore != null )
            {
                // Use explicit store
                if (!isMachineStore.Value)
                {
                    return GetCertificatesFromStore(thumbprint, new X509Store("My", StoreLocation.CurrentUser));
                }
                else
                {
                    return GetCertificatesFromStore(thumbprint, new X509Store("My", StoreLocation.LocalMachine));
                }
            }
            // Open All
            var storeCert = GetCertificatesFromStore(thumbprint, new X509Store("My", StoreLocation.CurrentUser));
            if(storeCert == null || storeCert.Count == 0)
            {
                storeCert = GetCertificatesFromStore(thumbprint, new X509Store("My", StoreLocation.LocalMachine));
            }

            return storeCert;
        }

        private static X509Certificate2Collection GetCertificatesFromStore(string thumbprint, X509Store store )
        {
            // IncludeArchived without a write flag opens read-only and also returns archived
            // certificates; an empty thumbprint returns the whole store, and the thumbprint search
            // does not require valid certificates.
            store.Open(OpenFlags.IncludeArchived);
            X509Certificate2Collection FindResults = string.IsNullOrEmpty(thumbprint) ? store.Certificates : store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
            store.Close();
            return FindResults;
        }
        private static byte[] GetASN1Length(int size)
        {
            // On a little-endian machine, reversing gives the size big-endian in four bytes; each
            // branch keeps only the bytes needed and puts 0x8n before n length bytes: 12 gives 0C,
            // 200 gives 81 C8, and 300 (0x12C) gives 82 01 2C.
            List<byte> header = System.BitConverter.GetBytes(size).Reverse().ToList();
            if (size < 0x7F)
            {
                // 127 itself falls through to the two-byte form 81 7F.
                return header.Skip(3).ToArray();
            }

            if (size < 0x100)
            {
                header[2] = 0x81;
                return header.Skip(2).ToArray();
            }

            if (size < 0x10000)
            {
                header[1] = 0x82;
                return header.Skip(1).ToArray();
            }

            if (size < 0x1000000)
            {
                header[0] = 0x83;
                return header.ToArray();
            }

            // Sizes of 0x1000000 and above keep all four bytes behind 84.
            header.Insert(0, 0x84);
            return header.ToArray();
        }
        /// <summary>
        /// Reads a DER length at pos and leaves pos on the first content byte; only the short form
        /// and the 81 and 82 long forms are decoded, and -1 means the data ran out. For 82 01 2C
        /// the result is 0x012C = 300, with pos advanced by three.
        /// </summary>
        private static int GetASN1Length(List<byte> arr, ref int pos)
        {
            if (arr == null || arr.Count <= 0 || arr.Count <= pos) return -1;
            byte len = arr[pos];
            switch (len)
            {
                case 0x81:
                    // Steps past the 81 marker so the shared return below reads the single length
                    // byte that follows.
                    if (arr.Count <= ++pos) return -1;
                    break;
                case 0x82:
                    if ((pos += 3) > arr.Count) return -1;
                    return (arr[pos - 2] << 8) + arr[pos - 1];
            }
            return arr[pos++];
        }
        private static void AddTag(byte tag, ref List<byte> arr)
        {
            // Inserts the length first and then the tag at the front, so the tag ends up ahead of
            // the length and the current contents become its value.
            arr.InsertRange(0, GetASN1Length(arr.Count));
            arr.Insert(0, tag);
        }

        /// <summary>
        /// Yields the next primitive element in document order, descending into SEQUENCE and SET
        /// contents rather than skipping them, so nested structures come out flattened. deep counts
        /// every constructed tag entered so far and is never decremented, so it tells how many
        /// containers have been opened, not the current nesting level.
        /// </summary>
        private static bool GetNextTag(List<byte> arr, ref int pos, out byte tag, out byte[] value, ref int deep)
        {
            value = null;
            tag = 0;
            int len = arr.Count;
            if (len <= 0 || len <= pos) return false;
            tag = arr[pos++];
            
            int curlen = GetASN1Length(arr, ref pos);
            switch (tag)
            {
                case 0x30: // sequence
                case 0x31: // set
                    deep++;
                    // Checks only that the declared container length fits in the buffer before
                    // descending into its first child.
                    if (len < pos + curlen) throw new Exception(Resources.EndOfPolicyReachedUnexpectedly);
                    return GetNextTag(arr, ref pos, out tag, out value, ref deep);
                case 0x02: // integer
                case 0x04: // octet string
                case 0x06: // Object ID
                    value = new byte[curlen];
                    arr.CopyTo(pos, value, 0, curlen);
                    pos += curlen;
                    return true;
                case 0x05: // null - no type
                    // NULL has zero length, so pos is already past it.
                    value = new byte[0];
                    return true;
                case 0x03: // bit string - unsupported
                default:
                    throw new Exception(string.Format(Resources.UnsupportedASN_1TagWasFound_1, arr[pos]));
            }
        }

        public static byte[] GetSignedPolicy(byte[] compiledPolicy, X509Certificate2 cert)
        {
            if (compiledPolicy == null || !compiledPolicy.Any())
            {
                throw new Exception(Resources.InvalidTLVBlob);
            }
            byte[] signature = SignData(cert, compiledPolicy);
            List<byte> packet = new List<byte>();
            //SEQ
            packet.Add(0x30);
            // 13 is the content length of the algorithm identifier: the OID element takes 2 + 9
            // bytes and the NULL element 2.
            packet.AddRange(GetASN1Length(13));
            //Signing algorithm id
            packet.Add(6);
            packet.AddRange(GetASN1Length(9));
            packet.AddRange(new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B }); //OID = SHA256WithRSAEncryption 1.2.840.113549.1.1.11 RSA PKCS #1 SHA-256 with RSA Encryption
            packet.Add(0x05);
            packet.AddRange(GetASN1Length(0));
            //Signature
            packet.Add(4);
            packet.AddRange(GetASN1Length(signature.Length));
            packet.AddRange(signature);
            AddTag(0x30, ref packet);
            // For an RSA certificate, GetPublicKey returns the DER public key, a sequence of
            // modulus and exponent integers, which ParseSignedPolicy reads back as its two inner
            // INTEGER values.
            packet.InsertRange(0, cert.GetPublicKey());
            AddTag(0x30, ref packet);
            AddTag(0x31, ref packet);

            packet.InsertRange(0, compiledPolicy);
            packet.InsertRange(0, GetASN1Length(compiledPolicy.Length));
            packet.Insert(0, 0x4);
            
            // The version integer value 1; ParseSignedPolicy rejects a version byte of 0.
            packet.Insert(0, 1);
            packet.InsertRange(0, GetASN1Length(1));
            packet.Insert(0, 2);
            AddTag(0x30, ref packet);
            return packet.ToArray();
        }

        public static List<byte> ParseSignedPolicy(byte[] signedPolicy, bool validatCertificate = true)
        {
            if (signedPolicy.Length < 4) throw new Exception("Invalid ASN.1 structure");

            List<byte> arr = new List<byte>(signedPolicy);
            byte tag; byte[] value;
            // Reads only the outer length, then restarts at 0 so the first GetNextTag enters the
            // outer sequence and sets deep to 1.
            int pos = 1; // skip container SEQ
            int totalLength = GetASN1Length(arr, ref pos);
            pos = 0;
            int deep = 0; // we need to go deep....
            List<byte> pubkey = null;
            List<byte> exp = null;
            List<byte> signature = null;
            List<byte> policy = null;
            while (totalLength > pos && GetNextTag(arr, ref pos, out tag, out value, ref deep))
            {
                // Every element other than NULL must carry a non-empty value.
                if (value == null || (tag != 0x05 && !value.Any() || tag == 0)) throw new Exception("Unsupported policy ASN.1 structure");
                List<byte> currenValue = value.ToList();
                if (tag == 0x02)
                {
                    // With deep at 1 only the outer sequence has been opened, so this is the
                    // version integer, and an OCTET STRING at this level is the policy; after the
                    // set and inner sequences deep is higher.
                    if (deep == 1) // Version
                    {
                        if (value[0] == 0)
                        {
                            throw new Exception("Invalid policy version");
                        }
                    }
                    else if (value.Length > 4)
                    {
                        pubkey = currenValue;
                    }
                    else
                    {
                        exp = currenValue;
                    }
                }
                else if (tag == 0x04)
                {
                    if (deep == 1)
                    {
                        policy = currenValue;
                    }
                    else
                    {
                        signature = currenValue;
                    }
                }
            }

            if (signature == null || !signature.Any())
                throw new Exception("Missing signature in ASN.1 policy");

            if (pubkey == null || exp == null)
                throw new Exception("Missing public key in ASN.1 policy");

            if (policy == null || !policy.Any())
                throw new Exception("Invalid policy version");

            RSAParameters rsaparam = new RSAParameters();
            rsaparam.Exponent = exp.ToArray();
            // Drops the leading zero byte that DER adds to keep a modulus with its top bit set
            // positive, so 257 bytes become 256.
            rsaparam.Modulus = pubkey[0] == 0 ? pubkey.Skip(1).ToArray() : pubkey.ToArray();

            var rsaPubKey = new RSACryptoServiceProvider();
            rsaPubKey.ImportParameters(rsaparam);
            // Verification uses the key read from this same blob; passing false skips it and
            // returns the policy bytes unchecked.
            if (validatCertificate && !ValidateData(rsaPubKey, policy.ToArray(), signature.ToArray()))
            {
                throw new Exception("Failed to verify policy signature");
            }


            return policy;
        }
    }
}
