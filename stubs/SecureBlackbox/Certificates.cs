// Stand-in for the certificate classes of the commercial SecureBlackbox library (not the vendor's code):
// the system certificate stores read through X509Store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.SecureBlackbox
{
    public class Certificate
    {
        public Certificate(X509Certificate2 x509)
        {
            X509 = x509;
        }

        public X509Certificate2 X509 { get; }
        public byte[] SerialNumber => Convert.FromHexString(X509.SerialNumber);
        public string ValidFrom => X509.NotBefore.ToString();
        public string ValidTo => X509.NotAfter.ToString();
        public string Subject => X509.Subject;
        public string Issuer => X509.Issuer;
        public string SubjectRDN => ToRDN(X509.SubjectName);
        public string IssuerRDN => ToRDN(X509.IssuerName);
        public bool PrivateKeyExists => X509.HasPrivateKey;
        public int KeyUsage => (int)(X509.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault()?.KeyUsages ?? X509KeyUsageFlags.None);
        public string KeyAlgorithm => X509.PublicKey.Oid.FriendlyName ?? X509.PublicKey.Oid.Value;

        private static string ToRDN(X500DistinguishedName name)
        {
            return string.Join("/", name.EnumerateRelativeDistinguishedNames().Select(rdn => (rdn.GetSingleElementType().FriendlyName ?? rdn.GetSingleElementType().Value) + "=" + rdn.GetSingleElementValue()));
        }
    }

    public class Certificatemanager
    {
        public string RuntimeLicense { get; set; }
        public Certificate Certificate { get; set; }
        public string SignaturePIN { get; private set; }

        public string Config(string configurationString)
        {
            // Only SignaturePIN is kept and the return is always empty, whereas the library's
            // Config also reads a setting back when given its name alone.
            if (configurationString.StartsWith("SignaturePIN="))
                SignaturePIN = configurationString.Substring("SignaturePIN=".Length);
            return string.Empty;
        }
    }

    public class Certificatestorage : IDisposable
    {
        public string RuntimeLicense { get; set; }
        public List<Certificate> Certificates { get; } = new List<Certificate>();
        public bool Opened { get; private set; }
        public string StorageLocation { get; private set; } = string.Empty;

        /// <summary>system://[currentuser|localmachine@]localhost/?store=NAME&amp;readonly=1</summary>
        public void Open(string storageLocation)
        {
            var uri = new Uri(storageLocation);
            var location = string.IsNullOrEmpty(uri.UserInfo) ? StoreLocation.CurrentUser : Enum.Parse<StoreLocation>(uri.UserInfo, true);
            var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
            using (var store = new X509Store(query["store"] ?? "MY", location))
            {
                store.Open(query["readonly"] == "1" ? OpenFlags.ReadOnly : OpenFlags.ReadWrite);
                Certificates.Clear();
                Certificates.AddRange(store.Certificates.Select(x => new Certificate(x)));
            }
            StorageLocation = storageLocation;
            Opened = true;
        }

        /// <summary>
        /// The save flag is ignored, so nothing is written back to the store.
        /// </summary>
        public void Close(bool save)
        {
            Certificates.Clear();
            StorageLocation = string.Empty;
            Opened = false;
        }

        public void Dispose()
        {
            Close(false);
        }
    }
}
