// Stand-in for the MELVOLIN timestamp web service (not the real service): a small SOAP 1.1 server that answers
// the one call the signer makes, RequestTimeStamp, with a real RFC 3161 TimeStampToken signed by a key and
// certificate made at start. Usage: MelvolinTsa [http://127.0.0.1:8082/]
using System;
using System.Formats.Asn1;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace MelvolinTsa
{
    public static class Program
    {
        private static X509Certificate2 tsaCertificate;
        private static long serialNumber = DateTime.UtcNow.Ticks;

        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8082/";
            var request = new CertificateRequest("CN=MELVOLIN TSA stand-in", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.8") }, true));
            tsaCertificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));

            var listener = new HttpListener();
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            Console.WriteLine("MelvolinTsa listening on " + url);
            while (true)
            {
                var context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(Envelope(Answer(body)));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private static string Answer(string soapBody)
        {
            try
            {
                var envelope = new XmlDocument();
                envelope.LoadXml(soapBody);
                var request = new XmlDocument();
                request.LoadXml(envelope.GetElementsByTagName("requestxml")[0].InnerText);
                var hashOid = Oid.FromFriendlyName(request.SelectSingleNode("//hashtype").InnerText, OidGroup.HashAlgorithm);
                byte[] hash = Convert.FromBase64String(request.SelectSingleNode("//hashvalue").InnerText);
                if (hash.Length == 0)
                    throw new ArgumentException("empty hashvalue");
                return "<OK><rawresult>" + Convert.ToBase64String(CreateToken(hashOid, hash)) + "</rawresult></OK>";
            }
            catch (Exception ex)
            {
                return "ERROR: " + ex.Message;
            }
        }

        private static byte[] CreateToken(Oid hashOid, byte[] hash)
        {
            var tstInfo = new AsnWriter(AsnEncodingRules.DER);
            using (tstInfo.PushSequence())
            {
                tstInfo.WriteInteger(1);
                tstInfo.WriteObjectIdentifier("2.5.29.32.0");
                using (tstInfo.PushSequence())
                {
                    using (tstInfo.PushSequence())
                        tstInfo.WriteObjectIdentifier(hashOid.Value);
                    tstInfo.WriteOctetString(hash);
                }
                tstInfo.WriteInteger(System.Threading.Interlocked.Increment(ref serialNumber));
                tstInfo.WriteGeneralizedTime(DateTimeOffset.UtcNow);
            }
            var signingCertificateV2 = new AsnWriter(AsnEncodingRules.DER);
            using (signingCertificateV2.PushSequence())
            using (signingCertificateV2.PushSequence())
            using (signingCertificateV2.PushSequence())
                signingCertificateV2.WriteOctetString(SHA256.HashData(tsaCertificate.RawData));

            var cms = new SignedCms(new ContentInfo(new Oid("1.2.840.113549.1.9.16.1.4"), tstInfo.Encode()));
            var signer = new CmsSigner(tsaCertificate) { IncludeOption = X509IncludeOption.EndCertOnly };
            signer.SignedAttributes.Add(new AsnEncodedData("1.2.840.113549.1.9.16.2.47", signingCertificateV2.Encode()));
            cms.ComputeSignature(signer);
            return cms.Encode();
        }

        private static string Envelope(string result)
        {
            return "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><RequestTimeStampResponse xmlns=\"http://tempuri.org/\"><RequestTimeStampResult>"
                + System.Security.SecurityElement.Escape(result) + "</RequestTimeStampResult></RequestTimeStampResponse></s:Body></s:Envelope>";
        }
    }
}
