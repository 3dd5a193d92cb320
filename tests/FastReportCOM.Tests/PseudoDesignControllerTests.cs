/*
 * Drives PseudoDesignController through IDesigner, as the COM client does. One test opens the
 * modal designer, reads and edits it from a timer, and checks the saved definition. The other
 * prints two tables and reads the PDF files back with the Poppler tools pdftotext and pdfinfo,
 * which must be found on the path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FastReportCOM;
using Xunit;

namespace FastReportCOM.Tests
{
    [Collection("CColumnInfos")]
    public class PseudoDesignControllerTests
    {
        const string ReportXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Report><ReportPage Name=\"Page1\"/></Report>";
        const string DataSetXml = "<Neptun><Hallgatok><Nev>Minta Anna</Nev></Hallgatok></Neptun>";

        /// <summary>
        /// Reads all standard output before WaitForExit, so a tool filling its output pipe cannot
        /// stall waiting for a reader.
        /// </summary>
        static string Poppler(string tool, params string[] args)
        {
            var start = new ProcessStartInfo(tool, string.Join(" ", args)) { RedirectStandardOutput = true, UseShellExecute = false };
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void DesignerShowsTheReportAndSavesItsEditedDefinition()
        {
            CColumnInfos.GetInstance(); // the COM client fills the column infos first: this registers NeptunMethods
            IDesigner designer = new PseudoDesignController();
            designer.SetLanguage("Hungarian");
            designer.LoadFromString(ReportXml, DataSetXml, 0);
            // Loading alone changes nothing: the saved definition is exactly the loaded text.
            Assert.Equal(ReportXml, designer.SaveToString());

            string shown = null;
            // ShowDialog blocks this thread in a modal message loop. A Windows Forms timer ticks
            // on that loop, so it can reach the open form. Stopping it first keeps the tick from
            // running twice.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                Form form = Application.OpenForms[0];
                var box = form.Controls.OfType<TextBox>().Single();
                var tree = form.Controls.OfType<TreeView>().Single();
                // Records the window title and the second-level tree nodes, which are the data
                // tables as "name.table" followed by the function categories.
                shown = form.Text + "|" + string.Join(",", tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Select(n => n.Text));
                // Edits the box as a user would. After the dialog closes, SaveToString must return
                // this edited text.
                box.Text = box.Text.Replace("Page1", "Page2");
                form.Close();
            };
            timer.Start();
            designer.ShowDialog();

            Assert.Equal("FastReport Designer (stand-in) - Hungarian|Neptun.Hallgatok,NeptunMethods", shown);
            Assert.Equal(ReportXml.Replace("Page1", "Page2"), designer.SaveToString());
        }

        [Fact]
        public void PrintLaysOutTheTableWithTheColumnInfos()
        {
            // The column list is a singleton shared with other tests, so it is reset before the
            // columns this table needs are added.
            CColumnInfos.GetInstance().Clear();
            CColumnInfos.GetInstance().Add("Nev", "Név", 200);
            CColumnInfos.GetInstance().Add("Kod", "Neptun kód", 100);
            // Sixty rows are more than one landscape page holds, which lets the test see the
            // header repeated. Rejtett has no column entry, so "titok" must not be printed.
            string table = "<Tabla>" + string.Concat(Enumerable.Range(1, 60).Select(i => "<Sor><Nev>Hallgató " + i + "</Nev><Kod>K" + i + "</Kod><Rejtett>titok</Rejtett></Sor>")) + "</Tabla>";
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // Print announces each file as "Printed to <path>", so the console is captured to find
            // the PDFs. It is restored in finally so that a failing print cannot leave it
            // redirected.
            Console.SetOut(output);
            try
            {
                IDesigner designer = new PseudoDesignController();
                designer.Print(table, true, true, "Hallgatók névsora");
                designer.Print(table, false, false, "Álló");
            }
            finally
            {
                Console.SetOut(console);
            }
            string[] files = Regex.Matches(output.ToString(), @"Printed to (\S+\.pdf)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

            // The -layout option keeps each table row on one text line, so a row such as "60.
            // Hallgató 60 K60" can be matched across its columns.
            string landscape = Poppler("pdftotext", "-layout", files[0], "-");
            Assert.Contains("Hallgatók névsora", landscape);
            Assert.Matches(@"Ssz\.\s+Név\s+Neptun kód", landscape);
            Assert.Matches(@"60\.\s+Hallgató 60\s+K60", landscape);
            Assert.DoesNotContain("titok", landscape);
            // pdfinfo gives the page size in points: 842 x 595 is A4 turned to landscape.
            Assert.Contains("842 x 595", Poppler("pdfinfo", files[0]));
            // the header again on the next page, columns where the widths put them: 10 mm + pixels * 0.75
            Assert.Equal(2, Regex.Matches(landscape, "Neptun kód").Count);
            // The -bbox option lists each word of page 1 with its box in points.
            string words = Poppler("pdftotext", "-bbox", "-f", "1", "-l", "1", files[0], "-");
            Assert.Matches("xMin=\"59\\.[0-9]+\"[^>]*>Név<", words);
            // "Neptun" starts 150 points after "Név", which is Név's 200-pixel width times 0.75.
            Assert.Matches("xMin=\"209\\.[0-9]+\"[^>]*>Neptun<", words);

            string portrait = Poppler("pdftotext", "-layout", files[1], "-");
            // With both flags false the page is portrait, rows start with the name, and there is
            // no "Ssz." numbering column.
            Assert.Matches(@"\n\s*Hallgató 1\s+K1\s", portrait);
            Assert.DoesNotContain("Ssz.", portrait);
            Assert.Contains("595 x 842", Poppler("pdfinfo", files[1]));
        }
    }
}
