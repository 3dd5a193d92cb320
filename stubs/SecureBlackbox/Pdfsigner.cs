// Stand-in for the PDF signer of the commercial SecureBlackbox library (not the vendor's code):
// a detached CMS signature through PDFsharp's signature support and System.Security.Cryptography.Pkcs,
// timestamped through the OnNotification handler. No chain or revocation validation is made.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Threading.Tasks;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Signatures;
using PdfSharp.Snippets.Font;

namespace nsoftware.SecureBlackbox
{
    public enum PDFSignatureLevels { pslLTV }

    public enum PdfsignerRevocationChecks { crcAnyOCSPOrCRL }

    public enum PDFWidgetPositionAnchors { wpaBottomLeft, wpaTopLeft, wpaBottomRight, wpaTopRight }

    public enum PDFWidgetBackgroundStyles { pwbsDefault }

    public class PdfsignerNotificationEventArgs : EventArgs
    {
        public PdfsignerNotificationEventArgs(string eventID, string eventParam)
        {
            EventID = eventID;
            EventParam = eventParam;
        }

        public string EventID { get; }
        public string EventParam { get; }
    }

    public class PDFSignature
    {
        public string HashAlgorithm { get; set; } = "SHA256";
        public PDFSignatureLevels Level { get; set; }
        public string SignatureName { get; set; }
        public string AuthorName { get; set; }
        public string Reason { get; set; }
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public int Width { get; set; } = 180;
        public int Height { get; set; } = 50;
        public string ValidationLog { get; internal set; } = string.Empty;
    }

    public class PDFWidget
    {
        public bool Invisible { get; set; }
        public string SignerInfo { get; set; }
        public bool ShowVisualStatus { get; set; }
        public string PagesToPlaceOn { get; set; } = "first";
        public PDFWidgetPositionAnchors PositionAnchor { get; set; }
        public PDFWidgetBackgroundStyles BackgroundStyle { get; set; }
        public string DateFormat { get; set; }
        public string Header { get; set; }
    }

    public class Pdfsigner : IDisposable, IDigitalSigner, IAnnotationAppearanceHandler
    {
        public delegate void OnNotificationHandler(object sender, PdfsignerNotificationEventArgs e);

        public event OnNotificationHandler OnNotification;

        private readonly Dictionary<string, string> config = new Dictionary<string, string>();

        static Pdfsigner()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FailsafeFontResolver();
        }

        public string RuntimeLicense { get; set; }
        public byte[] InputBytes { get; set; }
        public byte[] OutputBytes { get; private set; }
        public Certificate SigningCertificate { get; set; }
        public PDFSignature NewSignature { get; } = new PDFSignature();
        public PDFWidget Widget { get; } = new PDFWidget();
        public bool IgnoreChainValidationErrors { get; set; }
        public PdfsignerRevocationChecks RevocationCheck { get; set; }
        public string TimestampServer { get; set; }

        public string Config(string configurationString)
        {
            int pos = configurationString.IndexOf('=');
            config[configurationString.Substring(0, pos)] = configurationString.Substring(pos + 1);
            return string.Empty;
        }

        public void Sign()
        {
            // No chain or revocation check is made and no revocation data is embedded, so
            // IgnoreChainValidationErrors, RevocationCheck and the LTV level change nothing,
            // whereas the library validates the chain and embeds that data for LTV.
            NewSignature.ValidationLog = "Stand-in: no chain or revocation validation was made.";
            using (var input = new MemoryStream(InputBytes))
            using (var output = new MemoryStream())
            {
                var document = PdfReader.Open(input, PdfDocumentOpenMode.Modify);
                int pageIndex = Widget.PagesToPlaceOn == "last" ? document.PageCount - 1 : 0;
                var page = document.Pages[pageIndex];
                double x = NewSignature.OffsetX, y = NewSignature.OffsetY;
                if (Widget.PositionAnchor == PDFWidgetPositionAnchors.wpaBottomRight || Widget.PositionAnchor == PDFWidgetPositionAnchors.wpaTopRight)
                    x = page.Width.Point - NewSignature.OffsetX - NewSignature.Width;
                if (Widget.PositionAnchor == PDFWidgetPositionAnchors.wpaTopLeft || Widget.PositionAnchor == PDFWidgetPositionAnchors.wpaTopRight)
                    y = page.Height.Point - NewSignature.OffsetY - NewSignature.Height;
                DigitalSignatureHandler.ForDocument(document, this, new DigitalSignatureOptions
                {
                    Reason = NewSignature.Reason,
                    PageIndex = pageIndex,
                    Rectangle = Widget.Invisible ? new XRect() : new XRect(x, y, NewSignature.Width, NewSignature.Height),
                    AppearanceHandler = this
                });
                document.Save(output);
                OutputBytes = output.ToArray();
            }
        }

        // The appearance is drawn into its own form: rect is where the form stands on the page.
        void IAnnotationAppearanceHandler.DrawAppearance(XGraphics gfx, XRect rect)
        {
            gfx.DrawRectangle(XPens.Black, 0.5, 0.5, rect.Width - 1, rect.Height - 1);
            var font = new XFont("Arial", 7);
            // ShowVisualStatus, Header, DateFormat and BackgroundStyle are not used, and the time
            // has the default format, whereas the library's widget draws them.
            string text = NewSignature.AuthorName + Environment.NewLine + Widget.SignerInfo + Environment.NewLine + DateTime.Now;
            double lineY = 9;
            foreach (var line in text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries))
            {
                gfx.DrawString(line, font, XBrushes.Black, 3, lineY);
                lineY += 8;
            }
        }

        string IDigitalSigner.CertificateName => SigningCertificate.Subject;

        // A fixed room for the CMS: the certificate, the signature value and the timestamp token.
        Task<int> IDigitalSigner.GetSignatureSizeAsync() => Task.FromResult(16384);

        Task<byte[]> IDigitalSigner.GetSignatureAsync(Stream stream)
        {
            var content = new byte[stream.Length];
            stream.Read(content, 0, content.Length);
            var cms = new SignedCms(new ContentInfo(content), true);
            cms.ComputeSignature(new CmsSigner(SigningCertificate.X509)
            {
                DigestAlgorithm = Oid.FromFriendlyName(NewSignature.HashAlgorithm, OidGroup.HashAlgorithm),
                IncludeOption = System.Security.Cryptography.X509Certificates.X509IncludeOption.EndCertOnly
            });
            // TimestampServer is never contacted: the handler gets the hex SHA-256 of the
            // signature value and must store the token as hex through
            // Config("TimestampResponse=..."), or the lookup below throws, whereas the library
            // asks the server itself.
            if (!string.IsNullOrEmpty(TimestampServer) && OnNotification != null)
            {
                try
                {
                    OnNotification(this, new PdfsignerNotificationEventArgs("TimestampRequest", Convert.ToHexString(SHA256.HashData(cms.SignerInfos[0].GetSignature()))));
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to timestamp signature (error 83970)", ex);
                }
                cms.SignerInfos[0].AddUnsignedAttribute(new AsnEncodedData("1.2.840.113549.1.9.16.2.14", Convert.FromHexString(config["TimestampResponse"])));
            }
            return Task.FromResult(cms.Encode());
        }

        public void Dispose()
        {
        }
    }
}
