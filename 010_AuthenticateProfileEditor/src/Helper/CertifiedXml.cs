/*
 * Wraps an XML document in a signed envelope that carries the signer's certificate, and later
 * checks such files. Sign copies the original document into a new root element, appends the
 * certificate as base64, signs the whole envelope with the certificate's private key and
 * overwrites the file. Load parses a file and hands it to the base class. CheckSignature decodes
 * the embedded certificate, verifies the XML signature with its public key and then checks the
 * certificate chain through ValidateCertificate. That check accepts only code-signing certificates
 * and maps chain errors to ConfigurationFileLoadStatus values.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Diagnostics;

namespace AuthenticateProfileEditor.Helper
{
    /// <summary>
    /// A helper class to ease verification certified xml
    /// </summary>
    public class CertifiedXml : IntelSignedXml
    {
        /// <summary>
        /// Holds the certificate decoded from the file's embedded data; Load leaves it null and
        /// only CheckSignature sets it.
        /// </summary>
        public X509Certificate2 X509Certificate2
        {
            get;
            private set;
        }



        /// <summary>
        /// Checks the arguments, reads the file and delegates to the three-argument overload, which
        /// writes the signed envelope back over the same file.
        /// </summary>
        public static void Sign(string filename, X509Certificate2 cert)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException("filename");
            }
            if (cert == null)
            {
                throw new ArgumentNullException("cert");
            }
            if (!cert.HasPrivateKey)
            {
                throw new ArgumentException("The supplied certificate does not contains a private key", "cert");
            }
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources such as DTDs are not fetched while loading;
            // keeping whitespace keeps the original text nodes in the content that gets signed.
            xmlDoc.XmlResolver = null;
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.Load(filename);
            Sign(filename, cert, xmlDoc);
            return;
        }

        /// <summary>
        /// Does no argument checks of its own, so callers must pass a non-null document and a
        /// certificate with a private key. The resulting file has the root element, a Version
        /// attribute, the copied document and a Certificate element, in that order.
        /// </summary>
        public static void Sign(string filename, X509Certificate2 cert, XmlDocument innerXmlDoc)
        {
            XmlDocument xmlDoc = new XmlDocument();
            using (XmlWriter xmlWriter = xmlDoc.CreateNavigator().AppendChild())
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement(XmlDocumentName);
                xmlWriter.WriteAttributeString("Version", Version1);
                // Copies the whole inner document, including default attributes, as the envelope's
                // first child.
                xmlWriter.WriteNode(innerXmlDoc.CreateNavigator(), true);
                xmlWriter.WriteStartElement("Certificate");
                // Stores the DER bytes as base64; CheckSignature later reads this text back to
                // rebuild the certificate.
                xmlWriter.WriteString(Convert.ToBase64String(cert.GetRawCertData()));
                xmlWriter.WriteEndElement(); //Certificate
                xmlWriter.WriteEndElement(); //IntelSignedXml
                xmlWriter.WriteEndDocument();
            }
            // Signing happens after the Certificate element is written, so the signature also
            // covers the embedded certificate.
            IntelSignedXml.SignXml(xmlDoc, cert.PrivateKey);
            xmlDoc.Save(filename);
            return;

        }

        /// <summary>
        /// Never throws for malformed XML: a parse error or an empty document gives a CertifiedXml
        /// whose status is Corrupted. Otherwise the base class's Load sets the status.
        /// </summary>
        public static CertifiedXml Load(string filename)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            CertifiedXml certxml = new CertifiedXml();
            certxml.X509Certificate2 = null;
            certxml.XmlDocument = xmlDoc;
            try
            {
                xmlDoc.Load(filename);
            }
            catch (XmlException xex)
            {
                Trace.WriteLine(xex);
                certxml.ConfigurationFileLoadStatus = ConfigurationFileLoadStatus.Corrupted;
                return certxml;
            }
            if (xmlDoc.DocumentElement == null)
            {
                certxml.ConfigurationFileLoadStatus = ConfigurationFileLoadStatus.Corrupted;
                return certxml;
            }
            certxml.Load(xmlDoc);
            return certxml;

        }

        private static bool IsCodeSigningCert(X509Certificate2 cert)
        {
            X509ExtensionEnumerator list = cert.Extensions.GetEnumerator();
            while (list.MoveNext())
            {
                X509Extension ext = list.Current;
                if (ext.Oid.Value.Equals("2.5.29.37"))
                {
                    var s = (X509EnhancedKeyUsageExtension)ext;
                    OidEnumerator enumerator = s.EnhancedKeyUsages.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Current.Value.Equals("1.3.6.1.5.5.7.3.3"))//CodeSigning 
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        public static ConfigurationFileLoadStatus ValidateCertificate(X509Certificate2 cert)
        {
            return ValidateCertificate(cert, false);
        }
        /// <summary>
        /// Returns NotCodeSigning before any chain work is done. Any exception, including one from
        /// a null certificate, becomes InvalidCertificate.
        /// </summary>
        public static ConfigurationFileLoadStatus ValidateCertificate(X509Certificate2 cert, bool checkRevocation)
        {
            try
            {
                if (!IsCodeSigningCert(cert))
                {
                    return ConfigurationFileLoadStatus.NotCodeSigning;
                }
                // Uses the machine context and a 30-second limit for URL retrieval; revocation is
                // checked online only when checkRevocation is true.
                X509Chain chain = new X509Chain(true); // use a chain with default X509ChainPolicy which uses the machine store
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromSeconds(30);
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                chain.ChainPolicy.VerificationTime = DateTime.Now;
                chain.ChainPolicy.RevocationMode = checkRevocation ? X509RevocationMode.Online : X509RevocationMode.NoCheck;
                ConfigurationFileLoadStatus status = ConfigurationFileLoadStatus.OK;
                // A successful build leaves status at OK.
                if (chain.Build(cert)) // if false is returned, the specific error can be examined from the ChainStatus array
                {

                }
                else
                {
                    // Later entries can overwrite earlier ones, except that NotTimeValid only
                    // replaces OK. For example, [NotTimeValid, UntrustedRoot] ends as
                    // UntrustedRoot, and [UntrustedRoot, NotTimeValid] also stays UntrustedRoot.
                    foreach (var chainStatus in chain.ChainStatus)
                    {
                        switch (chainStatus.Status)
                        {
                            case X509ChainStatusFlags.NoError:
                                status = ConfigurationFileLoadStatus.OK;
                                break;
                            case X509ChainStatusFlags.NotTimeValid:
                                if (status == ConfigurationFileLoadStatus.OK)
                                    status = ConfigurationFileLoadStatus.CertExpired;
                                break;
                            case X509ChainStatusFlags.UntrustedRoot:
                                status = ConfigurationFileLoadStatus.UntrustedRoot;
                                break;
                            case X509ChainStatusFlags.RevocationStatusUnknown:
                            case X509ChainStatusFlags.OfflineRevocation:
                                status = ConfigurationFileLoadStatus.OfflineRevocation;
                                break;
                            // A chain missing intermediates is rebuilt with a fresh chain in the
                            // default context. When revocation is off, revocation scope is limited
                            // to the end certificate.
                            case X509ChainStatusFlags.PartialChain:
                                X509Chain chainForIntermediateCerts = new X509Chain();
                                chainForIntermediateCerts.ChainPolicy.UrlRetrievalTimeout = TimeSpan.FromSeconds(30);
                                chainForIntermediateCerts.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                                chainForIntermediateCerts.ChainPolicy.VerificationTime = DateTime.Now;
                                if (checkRevocation)
                                {
                                    chainForIntermediateCerts.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                                    chainForIntermediateCerts.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                                }
                                else
                                {
                                    chainForIntermediateCerts.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
                                    chainForIntermediateCerts.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                                }
                                if (!chainForIntermediateCerts.Build(cert))
                                {
                                    foreach (var c in chainForIntermediateCerts.ChainStatus)
                                    {
                                        switch (c.Status)
                                        {
                                            case X509ChainStatusFlags.NoError:
                                                status = ConfigurationFileLoadStatus.OK;
                                                break;
                                            case X509ChainStatusFlags.NotTimeValid:
                                                if (status == ConfigurationFileLoadStatus.OK)
                                                    status = ConfigurationFileLoadStatus.CertExpired;
                                                break;
                                            case X509ChainStatusFlags.UntrustedRoot:
                                                status = ConfigurationFileLoadStatus.UntrustedRoot;
                                                break;
                                            case X509ChainStatusFlags.RevocationStatusUnknown:
                                            case X509ChainStatusFlags.OfflineRevocation:
                                                status = ConfigurationFileLoadStatus.OfflineRevocation;
                                                break;
                                            // Any other flag in the second build, including
                                            // another PartialChain, rejects the certificate at
                                            // once.
                                            default:
                                                return ConfigurationFileLoadStatus.InvalidCertificate;
                                        }
                                    }
                                }
                                // If the second build succeeds, status keeps its current value.
                                break;
                            // Unmapped chain flags, such as a revoked certificate, return
                            // InvalidCertificate immediately instead of continuing the loop.
                            default:
                                return ConfigurationFileLoadStatus.InvalidCertificate;

                        }
                        // Stops at the first entry that leaves status at OK, so any entries after
                        // it are not examined.
                        if (status == ConfigurationFileLoadStatus.OK)
                        {
                            break;
                        }
                    }
                }
                return status;
            }
            catch (Exception)
            {
                return ConfigurationFileLoadStatus.InvalidCertificate;
            }
        }
        /// <summary>
        /// Runs validation with online revocation checks and discards the result. A non-certificate
        /// argument becomes null, which ValidateCertificate turns into InvalidCertificate through
        /// its catch.
        /// </summary>
        private static void ValidateCertificateWithCrlCheck(object cert)
        {
            ValidateCertificate(cert as X509Certificate2, true);
        }

       

        /// <summary>
        /// publicKey holds the base64 certificate data written by Sign, not just a key. Text that
        /// is not valid base64 gives BadSignature.
        /// </summary>
        public override ConfigurationFileLoadStatus CheckSignature(string publicKey, XmlDocument xmlDoc)
        {

            try
            {
                X509Certificate2 = new X509Certificate2(Convert.FromBase64String(publicKey));
            }
            catch (FormatException)
            {
                return ConfigurationFileLoadStatus.BadSignature;
            }

            ConfigurationFileLoadStatus status;
            // The signature is checked first, so a tampered file reports InvalidSignature even
            // when its certificate would also fail validation.
            if (!VerifyXml(xmlDoc, X509Certificate2.PublicKey.Key))
            {
                status = ConfigurationFileLoadStatus.InvalidSignature;
            }
            else
            {
                status = ValidateCertificate(X509Certificate2, true);
                // Expiry alone is accepted, but an expiry status that a later chain error
                // overwrote is still reported as that error.
                if (status == ConfigurationFileLoadStatus.CertExpired)//an expired certificate is still accepted
                {
                    status = ConfigurationFileLoadStatus.OK;
                }
            }
            return status;
        }
    }
}
