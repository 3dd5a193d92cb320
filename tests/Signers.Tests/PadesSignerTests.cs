/*
 * Runs PAdESClientSideSigner as a process and covers help texts, certificate listings, signing and
 * error codes. The listings are Base64 of UTF-16 text with 'Name':'value' fields, and each value
 * is itself Base64 of UTF-16. The signing test starts MelvolinTsa on a free loopback port and
 * verifies the PDF signature and its timestamp with .NET's CMS classes. One test calls
 * SSLValidator in this process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Signers.Tests
{
    public class PadesSignerTests
    {
        const string Program = "PAdESClientSideSigner";

        static string Field(string listing, string name)
        {
            // Takes the first 'name':'...' match in the listing and decodes its value as Base64 of
            // UTF-16.
            var value = Regex.Match(listing, "'" + name + "':'([^']*)'").Groups[1].Value;
            return Encoding.Unicode.GetString(Convert.FromBase64String(value));
        }

        static string Listing(string file) => Encoding.Unicode.GetString(Convert.FromBase64String(File.ReadAllText(file)));

        /// <summary>
        /// Builds a real two-page PDF with PdfSharp so the signer has a document with more than one
        /// page to place its signature on.
        /// </summary>
        static string MakePdf(TestHome home)
        {
            var document = new PdfSharp.Pdf.PdfDocument();
            document.AddPage();
            document.AddPage();
            document.Save(home.WorkFile("doc.pdf"));
            return home.WorkFile("doc.pdf");
        }

        [Fact]
        public void HelpAndUnknownCommandPrintTheirTexts()
        {
            using var home = new TestHome();
            // No arguments, -Help and an unknown command each print their own text.
            Assert.Contains("Paraméterek megadása kötelező!", home.Run(Program).Output);
            Assert.Contains("SignFile [Aláírandó PDF neve]", home.Run(Program, "-Help").Output);
            Assert.Contains("Érvénytelen paraméter!", home.Run(Program, "Sign").Output);
        }

        [Fact]
        public void ListAllWritesTheOwnValidCertificatesWithAPrivateKey()
        {
            using var home = new TestHome();
            var certificate = home.AddCertificate("Minta Anna");
            // An expired certificate and one without a private key must both be left out, so
            // exactly one serial is listed.
            home.AddCertificate("Lejart Lajos", validDays: -1);
            home.AddCertificate("Kulcs Nelkul", withKey: false);

            var (exitCode, _) = home.Run(Program, "ListAll", "out.json");

            Assert.Equal(0, exitCode);
            var listing = Listing(home.WorkFile("out.json"));
            Assert.Single(Regex.Matches(listing, "'SerialNumber'"));
            Assert.Equal(certificate.SerialNumber, Field(listing, "SerialNumber"));
            Assert.Equal("CN=Minta Anna", Field(listing, "SubjectSimpleName"));
            Assert.Equal("CN=Minta Anna, O=Teszt Kft, C=HU", Field(listing, "IssuerSimpleName"));
            // Allows up to one second between the listed ToDate and the certificate's NotAfter.
            Assert.Equal(certificate.NotAfter, DateTime.Parse(Field(listing, "ToDate")), TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void ListWithoutUsableCertificateReportsIt()
        {
            using var home = new TestHome();
            home.AddCertificate("Kulcs Nelkul", withKey: false);

            var (exitCode, output) = home.Run(Program, "List", "out.json");

            // When no certificate is usable, List exits with -9 and writes the error text into the
            // output file instead of a listing.
            Assert.Equal(-9, exitCode);
            Assert.Contains("Nincs elérhető tanúsítvány.", output);
            Assert.Equal("HIBA: Nincs elérhető tanúsítvány.", Listing(home.WorkFile("out.json")));
        }

        [Fact]
        public void CheckCertListsOnlyTheRegisteredCertificates()
        {
            using var home = new TestHome();
            var registered = home.AddCertificate("Minta Anna");
            home.AddCertificate("Masik Bela");

            // Only serials that are both given and held are listed. 0A0B matches nothing, and
            // Masik Bela's serial is not given.
            var (exitCode, _) = home.Run(Program, "CheckCert", "out.json", "sno=" + registered.SerialNumber + ",0A0B");

            Assert.Equal(0, exitCode);
            var listing = Listing(home.WorkFile("out.json"));
            Assert.Single(Regex.Matches(listing, "'SerialNumber'"));
            Assert.Equal(registered.SerialNumber, Field(listing, "SerialNumber"));
        }

        [Fact]
        public void SignFileWritesATimestampedPadesSignature()
        {
            using var home = new TestHome();
            var certificate = home.AddCertificate("Minta Anna");
            // the folder's name holds the file's name: only the file gets "_signed"
            string pdf = home.WorkFile("docs/doc.pdf");
            Directory.CreateDirectory(home.WorkFile("docs"));
            File.Move(MakePdf(home), pdf);
            int port = FreePort();
            using var tsa = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "MelvolinTsa.dll") + " http://127.0.0.1:" + port + "/") { RedirectStandardOutput = true });
            try
            {
                // Waiting for the "listening" line makes sure the listener has started before the
                // signer calls it.
                Assert.Contains("listening", tsa.StandardOutput.ReadLine());

                var (exitCode, output) = home.Run(Program, "SignFile", pdf, "isn=Minta Anna", "sno=" + certificate.SerialNumber, "str=My", "fmx=", "wpg=last", "wps=4", "url=http://127.0.0.1:" + port);

                Assert.True(exitCode == 0, output);
                byte[] signed = File.ReadAllBytes(home.WorkFile("docs/doc_signed.pdf"));
                string text = Encoding.Latin1.GetString(signed);
                // The signed bytes are the two spans of /ByteRange [a b c d]. For [0 1000 9194
                // 500] these are bytes 0–999 and 9194–9693.
                var range = Regex.Match(text, @"/ByteRange\s*\[\s*(\d+)\s+(\d+)\s+(\d+)\s+(\d+)\s*\]").Groups.Values.Skip(1).Select(g => int.Parse(g.Value)).ToArray();
                var cms = new SignedCms(new ContentInfo(signed.Skip(range[0]).Take(range[1]).Concat(signed.Skip(range[2]).Take(range[3])).ToArray()), true);
                // The gap holds the signature as hex between "<" and ">". It starts at b+1 and is
                // c-b-2 long: 1001 and 8192 in that example.
                cms.Decode(Convert.FromHexString(text.Substring(range[1] + 1, range[2] - range[1] - 2)));
                // Passing true checks the signature only, not the signer's chain.
                cms.CheckSignature(true);
                var signer = cms.SignerInfos[0];
                Assert.Equal(certificate.SerialNumber, signer.Certificate.SerialNumber);
                Assert.Contains(cms.Certificates.Cast<System.Security.Cryptography.X509Certificates.X509Certificate2>(), c => c.Thumbprint == certificate.Thumbprint);
                // The timestamp token is carried as the unsigned signer attribute with this OID,
                // and its value is the token's encoded bytes.
                var token = signer.UnsignedAttributes.Cast<CryptographicAttributeObject>().Single(a => a.Oid.Value == "1.2.840.113549.1.9.16.2.14").Values[0].RawData;
                Assert.True(Rfc3161TimestampToken.TryDecode(token, out var timestamp, out _));
                // This proves the token timestamps this signer's signature value, not some other
                // data.
                Assert.True(timestamp.VerifySignatureForSignerInfo(signer, out _));
            }
            finally
            {
                tsa.Kill();
            }
        }

        [Fact]
        public void ValidationOverriddenOnOneThreadIsRestoredOnAnother()
        {
            // as after an asynchronous timestamp request
            IDisposable context = null;
            // OverrideValidation is called on one thread and disposed on another. A later call on
            // a pool thread must still finish within ten seconds, and Wait returns false on
            // timeout.
            var thread = new Thread(() => context = PAdESClientSideSigner.SSLValidator.OverrideValidation());
            thread.Start();
            thread.Join();
            context.Dispose();

            Assert.True(Task.Run(() => PAdESClientSideSigner.SSLValidator.OverrideValidation().Dispose()).Wait(TimeSpan.FromSeconds(10)));
        }

        /// <summary>
        /// The four cases are a valid but unknown hex serial, a serial that is not hex, and the
        /// right certificate with no timestamp service answering (-7). The last is a file that does
        /// not exist (-10), where the file name appears in the output.
        /// </summary>
        [Theory]
        [InlineData("doc.pdf", "0A0B0C", -15, "nem található érvényes tanúsítvány")]
        [InlineData("doc.pdf", "XYZW", -15, "széria száma hibás")]
        [InlineData("doc.pdf", null, -7, "belső hibakód: -7")]
        [InlineData("nincs.pdf", null, -10, "nincs.pdf")]
        public void SignFileFailsWithoutASignedFile(string file, string serial, int expectedCode, string expectedText)
        {
            using var home = new TestHome();
            var certificate = home.AddCertificate("Minta Anna");
            MakePdf(home);

            // no timestamp service listens on port 9
            var (exitCode, output) = home.Run(Program, "SignFile", home.WorkFile(file), "isn=Minta Anna", "sno=" + (serial ?? certificate.SerialNumber), "str=My", "fmx=", "url=http://127.0.0.1:9");

            Assert.Equal(expectedCode, exitCode);
            Assert.Contains(expectedText, output);
            Assert.False(File.Exists(home.WorkFile("doc_signed.pdf")));
        }

        [Fact]
        public void SignFileWithTooFewParametersSaysSo()
        {
            using var home = new TestHome();
            // Three arguments are given here, and the message reports them against the count
            // SignFile needs as "(3/5)".
            Assert.Contains("paraméterek száma nem megfelelő: SignFile (3/5)", home.Run(Program, "SignFile", "doc.pdf", "sno=0A").Output);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
