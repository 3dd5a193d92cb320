/*
 * Runs the calls a COM client makes, in the order they are needed. It fills the shared column
 * list, sets the designer language and loads a report with its data. It then shows the designer,
 * writes the edited definition to the console and prints a table.
 */
using System;
using FastReportCOM;

namespace FastReportExample
{
    /// <summary>
    /// Példaprogram a COM kliens szerepében: oszlopadatok, nyelv, riport és adatok betöltése, tervező, mentés, nyomtatás.
    /// </summary>
    class Program
    {
        const string ReportXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Report ReportInfo.Name=\"Névsor\">\r\n  <ReportPage Name=\"Page1\">\r\n    <DataBand Name=\"Data1\" DataSource=\"Hallgatok\"/>\r\n  </ReportPage>\r\n</Report>";
        const string DataSetXml = "<Neptun><Hallgatok><Nev>Minta Anna</Nev><Neptun>ABC123</Neptun><Kredit>30</Kredit></Hallgatok></Neptun>";
        const string TableXml = "<Tabla><Sor><Nev>Minta Anna</Nev><Neptun>ABC123</Neptun><Kredit>30</Kredit><Megjegyzes>-</Megjegyzes></Sor>"
            + "<Sor><Nev>Kovács Őrs</Nev><Neptun>XYZ789</Neptun><Kredit>28</Kredit><Megjegyzes>-</Megjegyzes></Sor></Tabla>";

        /// <summary>
        /// Windows Forms expects the thread that shows the modal designer to be single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            CColumnInfos columns = CColumnInfos.GetInstance();
            // The column list is shared, and the tests show that adding a name already present
            // keeps the first entry, so stale entries would win without this Clear.
            columns.Clear();
            columns.Add("Nev", "Név", 200);
            columns.Add("Neptun", "Neptun kód", 100);
            columns.Add("Kredit", "Kredit", 60);
            IDesigner designer = new PseudoDesignController();
            designer.SetLanguage("Hungarian");
            designer.LoadFromString(ReportXml, DataSetXml, 0);
            designer.ShowDialog();
            Console.WriteLine(designer.SaveToString());
            // Megjegyzes has no column entry, so it is not printed. The tests show this for a
            // field without an entry.
            designer.Print(TableXml, true, true, "Hallgatók névsora");
        }
    }
}
