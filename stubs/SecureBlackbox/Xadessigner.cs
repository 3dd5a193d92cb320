// Stand-in for the XAdES signer of the commercial SecureBlackbox library (not the vendor's code):
// an enveloped XML signature through System.Security.Cryptography.Xml, with the XAdES-BES signing time
// and signing certificate digest as a signed object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace nsoftware.SecureBlackbox
{
    public enum XMLSignatureTypes { cxstEnveloped }

    public enum XMLCanonicalizationMethods { cxcmCanon_v1_1 }

    public enum XAdESVersions { xav141 }

    public enum XAdESForms { xafBES }

    public class XMLReference
    {
        public string HashAlgorithm { get; set; }
        public string ID { get; set; }
        public string URI { get; set; }
        public string TargetXMLElement { get; set; }
        public bool UseEnvelopedSignatureTransform { get; set; }
    }

    public class XAdESSignature
    {
        public XMLSignatureTypes SignatureType { get; set; }
        public XMLCanonicalizationMethods CanonicalizationMethod { get; set; }
        public string HashAlgorithm { get; set; }
        public XAdESVersions XAdESVersion { get; set; }
        public XAdESForms XAdESForm { get; set; }
    }

    public class Xadessigner : IDisposable
    {
        private const string XadesNamespace = "http://uri.etsi.org/01903/v1.3.2#";

        private readonly Dictionary<string, string> config = new Dictionary<string, string>();

        public string RuntimeLicense { get; set; }
        public XAdESSignature NewSignature { get; } = new XAdESSignature();
        public Stream InputStream { get; set; }
        public Stream OutputStream { get; set; }
        public string Encoding { get; set; } = "utf-8";
        public Certificate SigningCertificate { get; set; }
        public List<XMLReference> References { get; } = new List<XMLReference>();

        public string Config(string configurationString)
        {
            int pos = configurationString.IndexOf('=');
            config[configurationString.Substring(0, pos)] = configurationString.Substring(pos + 1);
            return string.Empty;
        }

        public void Sign()
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(InputStream);
            X509Certificate2 certificate = SigningCertificate.X509;
            var properties = new XmlDocument();
            // Only an RSA key is taken, so a certificate with another key type leaves SigningKey
            // null and signing fails, whereas the library also signs with ECDSA keys.
            var signedXml = new PropertiesSignedXml(document, properties) { SigningKey = certificate.GetRSAPrivateKey() };
            signedXml.Signature.Id = "signature-id-1";
            // SignedXml has no Canonical XML 1.1: the inclusive 1.0 form is the closest one.
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
            XmlElement target = null;
            foreach (XMLReference item in References)
            {
                // Every reference is digested with SHA-256, whatever item.HashAlgorithm or
                // NewSignature.HashAlgorithm say, whereas the library uses the algorithm that is
                // set.
                var reference = new Reference(item.URI) { Id = item.ID, DigestMethod = SignedXml.XmlDsigSHA256Url };
                if (item.UseEnvelopedSignatureTransform)
                    reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);
                target = (XmlElement)document.SelectSingleNode("//*[local-name()='" + item.TargetXMLElement + "']")
                    ?? throw new InvalidOperationException("The " + item.TargetXMLElement + " element is not in the document.");
            }
            // Of the stored settings only IncludeKey is read, and only the exact value true puts
            // the certificate into KeyInfo.
            if (config.GetValueOrDefault("IncludeKey") == "true")
            {
                signedXml.KeyInfo = new KeyInfo();
                signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
            }

            properties.LoadXml("<xades:QualifyingProperties xmlns:xades=\"" + XadesNamespace + "\" Target=\"#signature-id-1\"><xades:SignedProperties Id=\"signed-properties-1\"><xades:SignedSignatureProperties>"
                + "<xades:SigningTime>" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "</xades:SigningTime><xades:SigningCertificate><xades:Cert><xades:CertDigest>"
                + "<ds:DigestMethod xmlns:ds=\"" + SignedXml.XmlDsigNamespaceUrl + "\" Algorithm=\"" + SignedXml.XmlDsigSHA256Url + "\"/><ds:DigestValue xmlns:ds=\"" + SignedXml.XmlDsigNamespaceUrl + "\">"
                + Convert.ToBase64String(SHA256.HashData(certificate.RawData)) + "</ds:DigestValue></xades:CertDigest></xades:Cert></xades:SigningCertificate>"
                + "</xades:SignedSignatureProperties></xades:SignedProperties></xades:QualifyingProperties>");
            signedXml.AddObject(new DataObject { Data = properties.ChildNodes });
            var propertiesReference = new Reference("#signed-properties-1") { Type = "http://uri.etsi.org/01903#SignedProperties", DigestMethod = SignedXml.XmlDsigSHA256Url };
            propertiesReference.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(propertiesReference);

            signedXml.ComputeSignature();
            target.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            var writer = new StreamWriter(OutputStream, System.Text.Encoding.GetEncoding(Encoding));
            document.Save(writer);
            writer.Flush();
        }

        // SignedXml finds an Id only in the document or on a whole Object: this finds the signed properties inside one.
        private sealed class PropertiesSignedXml : SignedXml
        {
            private readonly XmlDocument properties;

            public PropertiesSignedXml(XmlDocument document, XmlDocument properties) : base(document)
            {
                this.properties = properties;
            }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                return base.GetIdElement(document, idValue) ?? base.GetIdElement(properties, idValue);
            }
        }

        public void Dispose()
        {
        }
    }
}
