/*
 * Lets callers load a FastReport layout with a DataSet given as XML, edit it in the designer and
 * read the edited layout back, all through the single rReport field, so LoadFromString must run
 * before ShowDialog or SaveToString. Print works apart from that field: it builds a one-off table
 * report from XML data, taking each column's width and heading from the CColumnInfos registry
 * through FRMethods.
 */
using FastReport;
using FastReport.Utils;
using FastReport.Data;
using FastReport.Export.Pdf;
using System.Windows.Forms;

namespace FastReportCOM
{
    public interface IDesigner
    {
        void LoadFromString(string ReportXml, string DataSetXml, int SubType);
        void ShowDialog();
        string SaveToString();
        void SetLanguage(string Language);
        void Print(string DataTable, bool Landscape, bool Numbered, string Caption);
    }
    public class PseudoDesignController : IDesigner
    {
        /// <summary>
        /// Shared by LoadFromString, ShowDialog and SaveToString; Print never touches it.
        /// </summary>
        Report rReport = new Report();
        int rSubType;
        public void LoadFromString(string ReportXml, string DataSetXml, int SubType)
        {
            rReport.LoadFromString(ReportXml);
            System.Data.DataSet data = new System.Data.DataSet();
            data.ReadXml(new System.IO.StringReader(DataSetXml));
            // The data is registered under the DataSet's own name as read from the XML, so report
            // expressions must use that name to reach its tables.
            rReport.RegisterData(data, data.DataSetName);
            rSubType = SubType;
        }
        public void ShowDialog()
        {
            // Changes made in the designer stay in rReport, which is why SaveToString called
            // afterwards returns them.
            rReport.Design();
        }
        public string SaveToString()
        {
            return rReport.SaveToString();
        }
        public void SetLanguage(string Language)
        {
            Res.LocaleName = Language;
        }
        public void Print(string DataTable, bool Landscape, bool Numbered, string Caption)
        {
            System.Data.DataSet data = new System.Data.DataSet();
            data.ReadXml(new System.IO.StringReader(DataTable));
            // Only the first table is printed, and the XML must produce at least one table or this
            // index throws.
            System.Data.DataTable table = data.Tables[0];
            const int numberWidth = 40;
            using (Report report = new Report())
            {
                ReportPage page = new ReportPage();
                page.Landscape = Landscape;
                report.Pages.Add(page);
                ReportTitleBand title = new ReportTitleBand();
                title.Objects.Add(new TextObject() { Width = 1000, Text = Caption });
                page.Bands.Add(title);
                //Fejléc: oszlopnevek és szélességek a CColumnInfos-ból
                PageHeaderBand header = new PageHeaderBand();
                // With numbering and column widths 100 and 60, the number cell spans 0–40, the
                // first column starts at 40 and the second at 140.
                float left = Numbered ? numberWidth : 0;
                if (Numbered)
                    header.Objects.Add(new TextObject() { Width = numberWidth, Text = "Ssz." });
                foreach (System.Data.DataColumn column in table.Columns)
                {
                    // A column never added to CColumnInfos gets width 0 and an empty heading, so
                    // the caller has to fill that registry before printing.
                    header.Objects.Add(new TextObject() { Left = left, Width = FRMethods.GetWidth(column.ColumnName), Text = FRMethods.GetHeaderText(column.ColumnName) });
                    left += FRMethods.GetWidth(column.ColumnName);
                }
                page.Bands.Add(header);
                //Adatsorok, sorszámmal, ha kérték
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataBand band = new DataBand();
                    // Reset for each row so that the row's cells line up under the header cells.
                    left = Numbered ? numberWidth : 0;
                    if (Numbered)
                        band.Objects.Add(new TextObject() { Width = numberWidth, Text = (i + 1).ToString() + "." });
                    foreach (System.Data.DataColumn column in table.Columns)
                    {
                        // Each row gets its own DataBand holding fixed text, so the bands are not
                        // bound to any registered data source.
                        band.Objects.Add(new TextObject() { Left = left, Width = FRMethods.GetWidth(column.ColumnName), Text = table.Rows[i][column].ToString() });
                        left += FRMethods.GetWidth(column.ColumnName);
                    }
                    page.Bands.Add(band);
                }
                // The report is printed here and then disposed by the using block.
                report.Print();
            }
        }
    }
}
