// Stand-in for FastReport's PDF export (not the vendor's code): lays out the report's bands on A4 pages
// (a page header again on every new page) and writes them through PDFsharp.
using System.Linq;
using FastReport.Utils;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace FastReport.Export.Pdf
{
    public class PDFExport
    {
        private const double PixelsToPoints = 0.75;
        private const double Margin = 28.35;

        static PDFExport()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new FailsafeFontResolver();
        }

        public void Export(Report report, string fileName)
        {
            var document = new PdfDocument();
            // Every text is drawn in this one 8-point black Arial from its cell's top left,
            // whereas FastReport's export uses each TextObject's own font, color and alignment.
            var font = new XFont("Arial", 8);
            foreach (ReportPage reportPage in report.Pages)
            {
                XGraphics gfx = null;
                double y = 0;
                foreach (BandBase band in reportPage.Bands)
                {
                    if (gfx == null || y + band.Height * PixelsToPoints > gfx.PageSize.Height - Margin)
                    {
                        bool continued = gfx != null;
                        gfx?.Dispose();
                        PdfPage page = document.AddPage();
                        // Pages are always A4 (595 by 842 points, swapped for landscape), whereas
                        // FastReport takes each page's own paper size.
                        page.Width = XUnit.FromPoint(reportPage.Landscape ? 842 : 595);
                        page.Height = XUnit.FromPoint(reportPage.Landscape ? 595 : 842);
                        gfx = XGraphics.FromPdfPage(page);
                        y = Margin;
                        if (continued && !(band is PageHeaderBand))
                            foreach (BandBase header in reportPage.Bands.OfType<PageHeaderBand>())
                                y = Draw(gfx, header, y, font);
                    }
                    y = Draw(gfx, band, y, font);
                }
                gfx?.Dispose();
            }
            document.Save(fileName);
        }

        private static double Draw(XGraphics gfx, BandBase band, double y, XFont font)
        {
            foreach (TextObject text in band.Objects.Where(o => o.Width > 0))
            {
                var rect = new XRect(Margin + text.Left * PixelsToPoints, y, text.Width * PixelsToPoints, band.Height * PixelsToPoints);
                XGraphicsState state = gfx.Save();
                gfx.IntersectClip(rect);
                gfx.DrawString(text.Text ?? string.Empty, font, XBrushes.Black, rect.X + 1, rect.Y + 1, XStringFormats.TopLeft);
                gfx.Restore(state);
            }
            return y + band.Height * PixelsToPoints;
        }
    }
}
