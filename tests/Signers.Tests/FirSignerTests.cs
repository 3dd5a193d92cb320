/*
 * Runs FirSigner as a separate process inside a TestHome that holds generated certificates and is
 * disposed after each test. The tests check exit codes, Hungarian messages and output files. Each
 * output file is Base64 text: the listing decodes to UTF-16 XML, and the signed report decodes to
 * the XML document itself.
 */
using System;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Xunit;

namespace Signers.Tests
{
    public class FirSignerTests
    {
        const string Program = "FirSigner";

        [Fact]
        public void ListAllAndListWriteTheRegisteredCertificates()
        {
            using var home = new TestHome();
            var registered = home.AddCertificate("Minta Anna");
            var other = home.AddCertificate("Masik Bela");

            // a single serial needs no trailing comma
            foreach (var (command, serials) in new[] { ("ListAll", registered.SerialNumber + ","), ("List", registered.SerialNumber) })
            {
                var (exitCode, _) = home.Run(Program, command, "out.xml", "sno=" + serials);

                Assert.Equal(0, exitCode);
                var xml = new XmlDocument();
                // Encoding.Unicode is UTF-16 little-endian, which is what the listing decodes as.
                xml.LoadXml(Encoding.Unicode.GetString(Convert.FromBase64String(File.ReadAllText(home.WorkFile("out.xml")))));
                var identifier = (XmlElement)xml.DocumentElement.SelectSingleNode("CertificateIdentifier");
                Assert.Single(xml.DocumentElement.SelectNodes("CertificateIdentifier"));
                Assert.Equal(registered.SerialNumber, identifier["SerialNumber"].InnerText);
                Assert.Equal("CN=Minta Anna, O=Teszt Kft, C=HU", identifier["IssuerSimpleName"].InnerText);
                Assert.Equal("CN=Minta Anna", identifier["SubjectSimpleName"].InnerText);
                Assert.Contains("store=MY", identifier["Store"]["Name"].InnerText);
            }
        }

        [Fact]
        public void ListAllReportsSerialsThatNoStoreHolds()
        {
            using var home = new TestHome();
            home.AddCertificate("Minta Anna");

            // Neither serial matches a certificate, and the message repeats the given list
            // unchanged.
            var (_, output) = home.Run(Program, "ListAll", "out.xml", "sno=0A0B,0C0D");

            Assert.Contains("Hiba: A 0A0B,0C0D tanúsítványok egyikét sem találtam meg a tárolókban.", output);
        }

        [Fact]
        public void SignFileWritesAnEnvelopedSignatureOfTheReport()
        {
            using var home = new TestHome();
            var certificate = home.AddCertificate("Minta Anna");
            // the folder's name holds the file's name: only the file gets "_signed"
            Directory.CreateDirectory(home.WorkFile("reports"));
            // The signature must end up inside FIRBejelentesKontener, as checked below. The folder
            // is named "reports" while the file is report.xml.
            File.WriteAllText(home.WorkFile("reports/report.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<FIR xmlns=\"urn:fir\"><Fejlec>2026</Fejlec>\n  <FIRBejelentesKontener><Adat>123</Adat></FIRBejelentesKontener>\n</FIR>");

            var (exitCode, output) = home.Run(Program, "SignFile", home.WorkFile("reports/report.xml"), "sno=" + certificate.SerialNumber);

            Assert.True(exitCode == 0, output);
            // Whitespace is preserved because the text nodes between elements are part of the
            // signed content. Dropping them would break verification.
            var signed = new XmlDocument { PreserveWhitespace = true };
            signed.Load(new MemoryStream(Convert.FromBase64String(File.ReadAllText(home.WorkFile("reports/report_signed.xml")))));
            var signature = (XmlElement)signed.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
            Assert.Equal("FIRBejelentesKontener", signature.ParentNode.LocalName);
            var signedXml = new SignedXml(signed);
            signedXml.LoadXml(signature);
            // Passing true checks only the signature value and its references, not the
            // certificate's chain.
            Assert.True(signedXml.CheckSignature(certificate, true));

            // Changing one value inside the signed element must break the signature, showing that
            // the content is covered.
            signed.GetElementsByTagName("Adat")[0].InnerText = "124";
            signedXml = new SignedXml(signed);
            signedXml.LoadXml(signature);
            Assert.False(signedXml.CheckSignature(certificate, true));
        }

        [Fact]
        public void SignFileErrorPaths()
        {
            using var home = new TestHome();
            home.AddCertificate("Minta Anna");
            File.WriteAllText(home.WorkFile("report.xml"), "<FIRBejelentesKontener/>");

            // A serial that no store holds makes signing fail with exit code -6.
            var (exitCode, output) = home.Run(Program, "SignFile", home.WorkFile("report.xml"), "sno=0A0B");
            Assert.Equal(-6, exitCode);
            Assert.Contains("Dokumentum aláírása sikertelen", output);

            // Without an sno= argument the call is refused as having the wrong parameters. Neither
            // failure may leave a signed file.
            Assert.Contains("paraméterek száma nem megfelelő", home.Run(Program, "SignFile", home.WorkFile("report.xml"), "fmx=1234").Output);
            Assert.False(File.Exists(home.WorkFile("report_signed.xml")));
        }
    }
}
