// Stand-in for the commercial FastReport engine (not the vendor's code): a report keeps its definition as XML
// text and its registered data, shows the designer window, and lays out and prints the bands it is given.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using FastReport.Export.Pdf;
using FastReport.Utils;

namespace FastReport
{
    public class Report : IDisposable
    {
        private string definition = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Report/>";

        public List<ReportPage> Pages { get; } = new List<ReportPage>();
        public Dictionary<string, DataSet> RegisteredData { get; } = new Dictionary<string, DataSet>();

        public void LoadFromString(string reportXml)
        {
            definition = reportXml;
        }

        public string SaveToString()
        {
            return definition;
        }

        public void RegisterData(DataSet data, string name)
        {
            RegisteredData[name] = data;
        }

        /// <summary>Shows the designer window modally; what it holds when closed is the report's definition.</summary>
        public void Design()
        {
            using (var designer = new DesignerForm(this))
            {
                designer.ShowDialog();
                definition = designer.Definition;
            }
        }

        /// <summary>The printer stand-in: prints the pages into a PDF file and says where.</summary>
        public void Print()
        {
            string fileName = Path.Combine(Path.GetTempPath(), "FastReport_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".pdf");
            new PDFExport().Export(this, fileName);
            Console.WriteLine("Printed to " + fileName);
        }

        public void Dispose()
        {
        }
    }

    public class ReportPage
    {
        public bool Landscape { get; set; }
        public List<BandBase> Bands { get; } = new List<BandBase>();
    }

    /// <summary>A band and its text objects; sizes are in pixels (96 per inch) as in FastReport.</summary>
    public abstract class BandBase
    {
        public float Height { get; set; } = 18.9f;
        public List<TextObject> Objects { get; } = new List<TextObject>();
    }

    /// <summary>Printed once, at the top of the first page.</summary>
    public class ReportTitleBand : BandBase
    {
    }

    /// <summary>Printed at the top of every page.</summary>
    public class PageHeaderBand : BandBase
    {
    }

    public class DataBand : BandBase
    {
    }

    public class TextObject
    {
        public float Left { get; set; }
        public float Width { get; set; }
        public string Text { get; set; }
    }
}
