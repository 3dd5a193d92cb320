/*
 * Holds the values that identify a certificate and unlock its key; SignFile fills the serial
 * number, store fields and PIN, and Sign looks the certificate up by serial alone.
 */
using System.Security.Cryptography.X509Certificates;

namespace FirSigner
{
    public class CertificateIdentifier
    {
        public string SerialNumber { get; set; }
        public string IssuerDistinguishedName { get; set; }
        public string IssuerSimpleName { get; set; }
        public string SubjectSimpleName { get; set; }
        public string SubjectDistinguishedName { get; set; }
        public string StoreName { get; set; } = "CurrentUser";
        public string StoreType { get; set; }
        public string CertPIN { get; set; }
    }
}
