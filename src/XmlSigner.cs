/*
 * Signs an XML file with the certificate the user picks, using RSA-SHA256, and appends the
 * ds:Signature as the last child of the root element. The plain mode signs the whole document
 * through an enveloped reference. The other mode signs the element with Id "data" and adds
 * XAdES-BES signed properties. Those properties sit in a separate XmlDocument inside a ds:Object,
 * so XadesSignedXml is given them before ComputeSignature to resolve their reference.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace DalviLix
{
    public static class XmlSigner
    {
        /// <summary>
        /// Used both as the namespace of the property elements and as the prefix of the
        /// SignedProperties reference Type.
        /// </summary>
        private const string XadesNamespace = "http://uri.etsi.org/01903/v1.1.1#";

        /* Parameters:
         * fileName - the eRačun to sign
         * signedFileName - where the signed eRačun is saved (may be fileName)
         * SloSignMode - false: an enveloped signature over the whole document;
         *               true: the eSLOG 1.6 form, signing the Racun element (Id="data") with XAdES-BES properties
         * the signing certificate is the one the user chose (CertStoreHelper)
         */
        public static void SignXmlFile(string fileName, string signedFileName, bool SloSignMode)
        {
            // If the chosen certificate has no RSA private key, GetRSAPrivateKey gives null and
            // ComputeSignature then fails.
            X509Certificate2 cert = CertStoreHelper.getChoosenCert(CertStoreHelper.getCertSubject());

            XmlDocument xd = new XmlDocument();
            // Whitespace must be kept, and set before Load, because digests cover the text as
            // loaded; reformatting would change them.
            xd.PreserveWhitespace = true;
            // With no resolver, loading fetches no external DTDs or entities.
            xd.XmlResolver = null;
            xd.Load(fileName);

            XadesSignedXml signedXml = new XadesSignedXml(xd);
            signedXml.SigningKey = cert.GetRSAPrivateKey();
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(cert));

            if (!SloSignMode)
            {
                // The empty URI refers to the whole document; the enveloped transform drops the
                // Signature from the digest, which is needed because the signature is appended
                // inside that document.
                Reference reference = new Reference("");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                reference.DigestMethod = SignedXml.XmlDsigSHA256Url;
                signedXml.AddReference(reference);
            }
            else
            {
                // Must equal the Target="#SignatureId" written in QualifyingProperties.
                signedXml.Signature.Id = "SignatureId";
                Reference reference = new Reference("#data");
                reference.DigestMethod = SignedXml.XmlDsigSHA256Url;
                signedXml.AddReference(reference);

                // XAdES-BES: signing time and the signing certificate
                byte[] serial = cert.GetSerialNumber().Concat(new byte[] { 0 }).ToArray();
                XmlDocument properties = new XmlDocument();
                properties.PreserveWhitespace = true;
                // The issuer name is escaped because a distinguished name can contain characters
                // such as & or < that would break this XML.
                properties.LoadXml(
                    "<xds:QualifyingProperties xmlns:xds=\"" + XadesNamespace + "\" xmlns:ds=\"" + SignedXml.XmlDsigNamespaceUrl + "\" Target=\"#SignatureId\">" +
                    "<xds:SignedProperties Id=\"SignedPropertiesId\"><xds:SignedSignatureProperties>" +
                    "<xds:SigningTime>" + XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc) + "</xds:SigningTime>" +
                    "<xds:SigningCertificate><xds:Cert><xds:CertDigest>" +
                    "<ds:DigestMethod Algorithm=\"" + SignedXml.XmlDsigSHA256Url + "\"/>" +
                    "<ds:DigestValue>" + Convert.ToBase64String(SHA256.Create().ComputeHash(cert.RawData)) + "</ds:DigestValue>" +
                    "</xds:CertDigest><xds:IssuerSerial>" +
                    "<ds:X509IssuerName>" + SecurityElement.Escape(cert.Issuer) + "</ds:X509IssuerName>" +
                    "<ds:X509SerialNumber>" + new BigInteger(serial) + "</ds:X509SerialNumber>" +
                    "</xds:IssuerSerial></xds:Cert></xds:SigningCertificate>" +
                    "<xds:SignaturePolicyIdentifier><xds:SignaturePolicyImplied/></xds:SignaturePolicyIdentifier>" +
                    "</xds:SignedSignatureProperties></xds:SignedProperties></xds:QualifyingProperties>");
                // Has to be set before ComputeSignature, which looks up #SignedPropertiesId
                // through GetIdElement.
                signedXml.Properties = properties;

                DataObject dataObject = new DataObject();
                dataObject.Data = properties.ChildNodes;
                signedXml.AddObject(dataObject);

                Reference propertiesReference = new Reference("#SignedPropertiesId");
                // The Type marks this reference as covering the XAdES SignedProperties; exclusive
                // C14N canonicalizes them apart from the surrounding namespaces.
                propertiesReference.Type = XadesNamespace + "SignedProperties";
                propertiesReference.AddTransform(new XmlDsigExcC14NTransform());
                propertiesReference.DigestMethod = SignedXml.XmlDsigSHA256Url;
                signedXml.AddReference(propertiesReference);
            }

            signedXml.ComputeSignature();
            // GetXml builds the signature in its own document, so it is imported before being
            // appended.
            xd.DocumentElement.AppendChild(xd.ImportNode(signedXml.GetXml(), true));
            xd.Save(signedFileName);
        }

        // finds the SignedProperties, which are not in the document until the signature is
        private class XadesSignedXml : SignedXml
        {
            public XmlDocument Properties;

            public XadesSignedXml(XmlDocument xd) : base(xd) { }

            /// <summary>
            /// The base lookup finds Id attributes in the loaded document, such as "data";
            /// "SignedPropertiesId" is only in Properties, so it is found by the XPath fallback,
            /// which is skipped in the plain mode where Properties stays null.
            /// </summary>
            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                XmlElement element = base.GetIdElement(document, idValue);
                if (element == null && Properties != null)
                    element = (XmlElement)Properties.SelectSingleNode("//*[@Id='" + idValue + "']");
                return element;
            }
        }
    }
}
