/*
 * Gives each test a temporary home directory, writes self-signed certificates into the certificate
 * store under it, and runs built programs with HOME pointed there so they find those certificates.
 * Add certificates before calling Run; Dispose removes the whole directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Signers.Tests
{
    /// <summary>A HOME of its own, whose CurrentUser/My store holds the test's certificates; runs the programs in it.</summary>
    public sealed class TestHome : IDisposable
    {
        public string Home { get; } = Directory.CreateTempSubdirectory("signers").FullName;
        public string Work => Directory.CreateDirectory(Path.Combine(Home, "work")).FullName;
        /// <summary>
        /// The path where .NET on Unix keeps the CurrentUser/My store, one PFX file per
        /// certificate.
        /// </summary>
        private string Store => Directory.CreateDirectory(Path.Combine(Home, ".dotnet/corefx/cryptography/x509stores/my")).FullName;

        public X509Certificate2 AddCertificate(string commonName, bool withKey = true, int validDays = 30)
        {
            var request = new CertificateRequest("CN=" + commonName + ", O=Teszt Kft, C=HU", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Validity starts ten days back, so validDays -1 gives an already expired certificate.
            var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-10), DateTimeOffset.Now.AddDays(validDays));
            // Reloading from the raw bytes drops the private key, so the PFX then holds only the
            // public certificate.
            var stored = withKey ? certificate : X509CertificateLoader.LoadCertificate(certificate.RawData);
            File.WriteAllBytes(Path.Combine(Store, certificate.Thumbprint + ".pfx"), stored.Export(X509ContentType.Pkcs12));
            return certificate;
        }

        public (int ExitCode, string Output) Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Work, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            start.Environment["HOME"] = Home;
            using var process = Process.Start(start);
            // Reading all output before waiting keeps the child from blocking on a full pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Casting to sbyte turns an exit code of 255 back into -1.
            return ((sbyte)process.ExitCode, output);
        }

        public string WorkFile(string name) => Path.Combine(Work, name);

        public void Dispose() => Directory.Delete(Home, true);
    }
}
