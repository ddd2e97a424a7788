/*
 * Wraps an XML payload in an IntelSignedXml envelope and signs it, and reads such envelopes back
 * with a check of their signature. Sign builds a root element with a Version attribute, the copied
 * payload and a PublicKey element holding the Base64 of the RSA public key XML. SignXml then
 * appends an enveloped XML-DSig signature to that root. Load reverses this: it takes the root's
 * first child as the payload, reads the key text, and CheckSignature rebuilds the key and runs
 * VerifyXml over the whole envelope. The outcome is kept in ConfigurationFileLoadStatus, which
 * GetFrindlyStatus turns into text.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Diagnostics;

namespace AuthenticateProfileEditor.Helper
{
    /// <summary>
    /// Certificate + Xml Signing/Verifying helper methods
    /// </summary>
    public class IntelSignedXml
    {
        /// <summary>
        /// Root element name that Sign writes and that Load requires; a document with any other
        /// root fails in ReadStartElement and is marked BadSignature.
        /// </summary>
        public const string XmlDocumentName = "IntelSignedXml";

        /// <summary>
        /// Written as the root's Version attribute by Sign; Load does not read it back.
        /// </summary>
        protected const string Version1 = "1";
        /// <summary>
        /// Gets or sets the underlying XmlDocument.
        /// </summary>
        /// <returns>An instance of XmlDocument.</returns>
        public XmlDocument XmlDocument { get; set; }

        /// <summary>
        /// Set by Load to the result of parsing and verifying; GetFrindlyStatus reads it.
        /// </summary>
        public ConfigurationFileLoadStatus ConfigurationFileLoadStatus { get; set; }

        /// <summary>
        /// Filled only by CheckSignature, and only with public parameters
        /// (ExportParameters(false)), so it holds no private key material.
        /// </summary>
        public RSAParameters PublicKey { get; private set; }

        #region Sign
        /// <summary>
        /// Signs the specified RSA key.
        /// </summary>
        /// <param name="serializedObject">The serialized object.</param>
        /// <param name="key">The RSA key.</param>
        public static XmlDocument Sign(string serializedObject, RSACryptoServiceProvider key)
        {
            // Parses the string with the resolver disabled, then wraps and signs it like the
            // XmlDocument overload.
            return Sign(GetXmlDocumentFromXmlString(serializedObject), key);
        }

        public static XmlDocument Sign(XmlDocument innerXmlDoc, RSACryptoServiceProvider key)
        {
            XmlDocument xmlDoc = new XmlDocument();
            using (XmlWriter xmlWriter = xmlDoc.CreateNavigator().AppendChild())
            {
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement(XmlDocumentName);
                xmlWriter.WriteAttributeString("Version", Version1);
                // Copies the payload document's content as the root's first child, which is
                // exactly the node Load later extracts; true copies default attributes too.
                xmlWriter.WriteNode(innerXmlDoc.CreateNavigator(), true);

                xmlWriter.WriteStartElement("PublicKey");
                // ToXmlString(false) exports only modulus and exponent, so the envelope carries
                // the public key but never the private part.
                xmlWriter.WriteString(Convert.ToBase64String(Encoding.ASCII.GetBytes(key.ToXmlString(false))));
                xmlWriter.WriteEndElement();//PublicKey
                xmlWriter.WriteEndElement();//IntelSignedXml
                xmlWriter.WriteEndDocument();
            }
            // Runs after the using block, so the writer has been disposed and the built tree is in
            // xmlDoc before it is signed.
            SignXml(xmlDoc, key);
            return xmlDoc;
        }


        #endregion

        #region Xml Helper methods

        /// <summary>
        /// Signs the Xml doc with the key.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="key"></param>
        protected static void SignXml(XmlDocument xmlDoc, AsymmetricAlgorithm key)
        {
            // Sign the XML document. 
            if (xmlDoc == null)
            {
                throw new ArgumentNullException("xmlDoc");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // Create a SignedXml object.
            SignedXml signedXml = new SignedXml(xmlDoc);

            // Add the key to the SignedXml document. 
            signedXml.SigningKey = key;

            // Create a reference to be signed.
            Reference reference = new Reference();
            // An empty URI makes the reference cover the whole document, so payload, Version and
            // PublicKey are all under the digest.
            reference.Uri = "";

            // Add an enveloped transformation to the reference.
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
            // The enveloped transform leaves the Signature element out of the digest; without it,
            // appending the signature would change the signed content and verification would
            // always fail.
            reference.AddTransform(env);

            // Add the reference to the SignedXml object.
            signedXml.AddReference(reference);

            // Compute the signature.
            signedXml.ComputeSignature();

            // Add the inner to the XML document. 
            XmlElement inner = signedXml.GetXml();
            // The signature element comes from SignedXml's own document, so it is imported before
            // being appended as the root's last child, after PublicKey.
            xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(inner, true));
        }
        public string GetFrindlyStatus()
        {
            switch (this.ConfigurationFileLoadStatus)
            {
                case ConfigurationFileLoadStatus.BadSignature:
                    return "Bad Signature";
                case ConfigurationFileLoadStatus.CertExpired:
                    return "The certificate is not valid due to an invalid time value";
                case ConfigurationFileLoadStatus.Corrupted:
                    return "The configuration file was corrupted and a new file was created";
                case ConfigurationFileLoadStatus.Deleted:
                    return "The configuration file was deleted and a new file was created";
                case ConfigurationFileLoadStatus.InvalidCertificate:
                    return "Invalid Certificate";
                case ConfigurationFileLoadStatus.InvalidSignature:
                    return "Invalid Signature";
                case ConfigurationFileLoadStatus.LocalizedVersionNotOK:
                    return "Localized Version Not OK";
                case ConfigurationFileLoadStatus.NotCodeSigning:
                    return "The certificate has expired or is not yet valid";
                case ConfigurationFileLoadStatus.OfflineRevocation:
                    return "The certificate revocation list (CRL) the X509 chain relies on is currently offline";
                case ConfigurationFileLoadStatus.Partial:
                    return "The certificate check is partial - an additional check is required ";
                case ConfigurationFileLoadStatus.UntrustedRoot:
                    return "The certificate is invalid due to an untrusted root certificate.";
                case ConfigurationFileLoadStatus.OK:
                // OK and any value without its own case fall through to the enum member's name.
                default:
                    return ConfigurationFileLoadStatus.ToString(); ;
            }
        }

        #endregion

        /// <summary>
        /// Loads the signed XML and verifies its signature.
        /// </summary>
        /// <param name="xml">The signed XML as an XML string</param>
        /// <exception cref="CryptographicException"><c>CryptographicException</c>.</exception>
        public static IntelSignedXml LoadXml(string xml)
        {
            // Parse errors from here propagate to the caller; only errors inside Load are turned
            // into a status.
            XmlDocument xmlDoc = GetXmlDocumentFromXmlString(xml);
            IntelSignedXml intSignedXml = new IntelSignedXml();
            intSignedXml.Load(xmlDoc);
            return intSignedXml;
        }

        public void Load(XmlDocument xmlDoc)
        {
            XmlDocument extractedxmlDoc = new XmlDocument();
            // No external resources are resolved while the payload is reparsed.
            extractedxmlDoc.XmlResolver = null;
            // Set before any check, so on an early return XmlDocument still holds the whole input
            // rather than the payload.
            this.XmlDocument = xmlDoc;
            // An empty document has no root, so it is reported as Corrupted without reading
            // further.
            if (xmlDoc.DocumentElement == null)
            {
                ConfigurationFileLoadStatus = ConfigurationFileLoadStatus.Corrupted;
                return;
            }

            string publicKey = string.Empty;
            using (XmlTextReader reader = new XmlTextReader(new StringReader(xmlDoc.DocumentElement.OuterXml)))
            {
                reader.XmlResolver = null;
                try
                {

                    // Throws XmlException unless the root is named IntelSignedXml; MoveToContent
                    // then skips whitespace to the first child, whose outer XML becomes the
                    // payload.
                    reader.ReadStartElement(XmlDocumentName);
                    reader.MoveToContent();
                    extractedxmlDoc.LoadXml(reader.ReadOuterXml());

                }
                catch (XmlException xex)
                {
                    Trace.WriteLine(xex);
                    ConfigurationFileLoadStatus = ConfigurationFileLoadStatus.BadSignature;
                    return;
                }
                // From here on XmlDocument holds only the payload, not the envelope.
                XmlDocument = extractedxmlDoc;
                try
                {
                    // On failure publicKey stays empty; there is no return, so the signature check
                    // below still runs and its result replaces this status.
                    reader.Read(); //Should be PublicKey
                    publicKey = reader.ReadString();
                }
                catch (XmlException xex)
                {
                    Trace.WriteLine(xex);
                    ConfigurationFileLoadStatus = ConfigurationFileLoadStatus.BadSignature;
                }

            }
            try
            {
                // Verification runs over xmlDoc, the full envelope including the Signature
                // element, not the extracted payload.
                ConfigurationFileLoadStatus = CheckSignature(publicKey, xmlDoc);
            }
            catch (XmlException xex)
            {
                Trace.WriteLine(xex);
                ConfigurationFileLoadStatus = ConfigurationFileLoadStatus.BadSignature;
            }
            catch (FormatException fex)
            {
                Trace.WriteLine(fex);
                ConfigurationFileLoadStatus = ConfigurationFileLoadStatus.BadSignature;
            }
            catch (CryptographicException cex)
            {
                Trace.WriteLine(cex);
                ConfigurationFileLoadStatus = ConfigurationFileLoadStatus.BadSignature;
            }
        }

        /// <summary>
        /// Signs the XML with the RSA key.
        /// </summary>
        /// <param name="xmlAsString">The XML doc as a strign</param>
        public static void SignXml(string xmlAsString, RSACryptoServiceProvider rsaAlg)
        {
            // Parses the string and signs the resulting document in place.
            SignXml(GetXmlDocumentFromXmlString(xmlAsString), rsaAlg);
        }



        public static bool VerifyXml(XmlDocument doc, AsymmetricAlgorithm Key)
        {

            try
            {
                // Check arguments.
                if (doc == null)
                    throw new ArgumentException("Doc");
                // These exceptions are caught below, so null arguments yield false rather than an
                // exception.
                if (Key == null)
                    throw new ArgumentException("Key");


                SignedXml signedXml = new SignedXml(doc);
                //Get the signature node
                XmlNodeList nodeList = doc.GetElementsByTagName("Signature");
                if (nodeList.Count <= 0)
                {
                    return false;
                }
                // Exactly one Signature element is accepted; two or more, for example a payload
                // that itself contains one, give false.
                if (nodeList.Count >= 2)
                {
                    return false;
                }
                signedXml.LoadXml((XmlElement)nodeList[0]);

                // and verify the signature
                return signedXml.CheckSignature(Key);

            }
            catch (Exception ex)
            {
                // Any failure while loading or checking the signature is logged and reported as an
                // invalid signature.
                Trace.WriteLine(ex);
                return false;
            }
        }



        virtual public ConfigurationFileLoadStatus CheckSignature(string publicKey, XmlDocument xmlDoc)
        {

            using (RSACryptoServiceProvider rsacsp = new RSACryptoServiceProvider())
            {
                // Reverses the encoding in Sign: Base64 to ASCII bytes to key XML. Bad Base64
                // raises FormatException, which Load maps to BadSignature.
                rsacsp.FromXmlString(Encoding.ASCII.GetString(Convert.FromBase64String(publicKey)));
                this.PublicKey = rsacsp.ExportParameters(false); // export the key
                // The key used is the one taken from the document's own PublicKey element.
                return VerifyXml(xmlDoc, rsacsp) ? ConfigurationFileLoadStatus.OK : ConfigurationFileLoadStatus.InvalidSignature;
            }
        }

        public static XmlDocument GetXmlDocumentFromXmlString(string xml)
        {
            // The string is encoded as UTF-8 bytes and loaded from a stream; a null string makes
            // GetBytes throw ArgumentNullException.
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            ms.Flush();
            ms.Position = 0;
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched during Load.
            doc.XmlResolver = null;
            doc.Load(ms);
            return doc;
        }
    }
}
