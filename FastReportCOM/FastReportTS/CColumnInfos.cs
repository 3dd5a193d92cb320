/*
 * Holds a per-column heading and width, keyed by column name, in one lazily created CColumnInfos
 * instance, and exposes them to report expressions through FRMethods. The first GetInstance call
 * also registers FRMethods.GetHeaderText and GetWidth as report functions, and because those two
 * wrappers call GetInstance themselves, any lookup makes sure the registration has happened.
 * Callers fill the registry with Add, and reset it with Clear, before a report reads it. FRMethods
 * also carries formatting helpers that reports can call: number and month words, date suffixes,
 * semester text, and splitting of slash-separated hour strings such as "2/1/0".
 */
using System;
using System.Collections.Generic;
using FastReport.Utils;

namespace FastReportCOM
{
    public class CColumnInfos
    {
        /// <summary>
        /// Immutable pair of width and heading, stored as the Hashtable value for one column.
        /// </summary>
        private sealed class CProperties
        {
            public CProperties(int width, string headertext)
            {
                HeaderText = headertext;
                Width = width;
            }
            public int Width
            {
                get;
                private set;
            }
            public string HeaderText
            {
                get;
                private set;
            }
        }
        /// <summary>
        /// Created on the first GetInstance call and kept for the life of the process; Clear
        /// empties its table but keeps the instance.
        /// </summary>
        static CColumnInfos rInstance = null;
        /// <summary>
        /// Keys are column names compared exactly, so "Name" and "name" are separate entries.
        /// </summary>
        System.Collections.Hashtable rTable;
        /// <summary>
        /// Protected, so outside subclasses the only way to get an instance is GetInstance.
        /// </summary>
        protected CColumnInfos()
        {
            rTable = new System.Collections.Hashtable();
        }
        public static CColumnInfos GetInstance()
        {
            if (rInstance == null)
            {
                rInstance = new CColumnInfos();
                //Neptun metódus regisztrálás FastReportban
                RegisteredObjects.AddFunction(typeof(FRMethods).GetMethod("GetHeaderText"), "NeptunMethods");
                RegisteredObjects.AddFunction(typeof(FRMethods).GetMethod("GetWidth"), "NeptunMethods");
            }
            return rInstance;
        }
        public void Clear()
        {
            rTable.Clear();
        }
        /// <summary>
        /// The first entry for a name wins and later duplicates are ignored, so changing a width
        /// needs Clear and then Add again.
        /// </summary>
        public void Add(string ColumnName, string HeaderText, int Width)
        {
            if (!rTable.ContainsKey(ColumnName))
                rTable.Add(ColumnName, new CProperties(Width, HeaderText));
        }
        public string GetHeaderText(string ColumnName)
        {
            // An unknown column gives an empty heading rather than an error.
            return rTable.ContainsKey(ColumnName) ? ((CProperties)rTable[ColumnName]).HeaderText : string.Empty;
        }
        public int GetWidth(string ColumnName)
        {
            // An unknown column gives width 0, which Print then lays out as a zero-width cell.
            return rTable.ContainsKey(ColumnName) ? ((CProperties)rTable[ColumnName]).Width : 0;
        }
    }
    public static class FRMethods
    {
        /// <summary>
        /// Calling this creates the registry and registers the report functions if that has not
        /// happened yet.
        /// </summary>
        public static string GetHeaderText(string ColumnName)
        {
            return CColumnInfos.GetInstance().GetHeaderText(ColumnName);
        }
        public static int GetWidth(string ColumnName)
        {
            return CColumnInfos.GetInstance().GetWidth(ColumnName);
        }
        public static string ToWordsInt(int Value) { return " "; }
        public static string ToWordsLong(long Value) { return ""; }
        public static string ToWordsDouble(double Value) { return ""; }
        private static int Search(string[] Array, string Value)
        {
            return 0;
        }
        public static string Translate(string Value, string LanguageFrom, string LanguageTo,
            string TableName = "", string FieldName = "")
        { return ""; }

        public static string Translate(string Value, int LanguageFrom, int LanguageTo,
            string TableName = "", string FieldName = "")
        { return ""; }
        public static string Translate(long Id, int LanguageTo)
        { return ""; }
        public static string EIndexTranslator(string Value, int LanguageTo, string TableName = "", string FieldName = "")
        { return ""; }
        public static string EIndexTranslator(string Value, int LanguageTo, string TableName = "", string FieldName = "", string Type = "")
        { return ""; }
        public static string GetDay(DateTime Date)
        {
            return "";
        }
        public static string GetWeekDay(int weekdayNumber)
        {
            return "";
        }
        public static string Dekan(long OrganizationId)
        {
            return "";
        }
        public static string Rektor(long OrganizationId)
        {
            return "";
        }
        public static string Fotitkar(long OrganizationId)
        {
            return "";
        }
        public static string KariFotitkar(long OrganizationId)
        {
            return "";
        }

        /// <summary>
        /// Maps 1 to 12 to month names in order; any other index gives an empty string.
        /// </summary>
        public static string RomanHonapok(int Index) {
            switch (Index) {
                case 1: return "ianuarie"; 
                case 2: return "februarie"; 
                case 3: return "martie"; 
                case 4: return "aprilie"; 
                case 5: return "mai"; 
                case 6: return "iunie"; 
                case 7: return "iulie"; 
                case 8: return "august"; 
                case 9: return "septembrie";
                case 10: return "octombrie";
                case 11: return "noiembrie";
                case 12: return "decembrie";
                default: return string.Empty;
            }
        }
        /// <summary>
        /// Gives words only for 0 to 10; any other value gives an empty string.
        /// </summary>
        public static string RomanSzamok(int Value) {
            switch (Value) {
                case 0: return "zero"; 
                case 1: return "unu"; 
                case 2: return "doi"; 
                case 3: return "trei"; 
                case 4: return "patru"; 
                case 5: return "cinci"; 
                case 6: return "şase";
                case 7: return "şapte";
                case 8: return "opt";
                case 9: return "nouă";
                case 10:return "zece";
                default:return string.Empty;
    }
        }
        /// <summary>
        /// For 3.456 the value rounds to 3.46, the whole part is 3 and the fraction 0.46 becomes
        /// 46, giving the word for 3 followed by " 46/100". A whole part above 10, such as in 12.5,
        /// gives an empty word and the text " 50/100". Math.Round uses round-half-to-even here.
        /// </summary>
        public static string RomanNormalAlak(double Value) {
            double egeszResz = Math.Floor(Math.Round(Value, 2));
            return string.Format("{0} {1}/100", RomanSzamok((int)egeszResz), System.Convert.ToInt32(Math.Round(Value - egeszResz, 2)*100.0));
        }
        public static string GetWeekDayStr(int weekDayNumber, bool shortName, string lng)
        { return ""; }
        /// <summary>
        /// The suffix depends only on the day of the month: day 1 has its own suffix, the listed
        /// days share a second one, and every other day gets a third.
        /// </summary>
        public static string DatePostfix(DateTime Date)
        {
            switch(Date.Day)
            {
                case 1: return "-jén";
                case 2:
                case 3:
                case 6:
                case 8:
                case 13:
                case 16:
                case 18:
                case 20:
                case 23:
                case 26:
                case 28:
                case 30: return "-án";
                default: return "-én";
            }
        }
        /// <summary>
        /// For "2/1/0" this gives "2". Without a slash, IndexOf returns -1 and Substring throws, so
        /// the catch returns the whole string.
        /// </summary>
        private static string ElmeletiOraszam(string Oraszamok)
        {
            string eredmeny = "";
            try
            {
                int k = Oraszamok.IndexOf('/');
                eredmeny = Oraszamok.Substring(0, k);
            }
            catch
            {
                eredmeny = Oraszamok;
            }
            return eredmeny;
        }
        /// <summary>
        /// Takes the text between the first and the last slash: "2/1/0" gives "1" and "2/1/0/3"
        /// gives "1/0". With one slash or none, Substring gets a negative length and throws, and
        /// the result stays empty.
        /// </summary>
        private static string GyakorlatiOraszam(string Oraszamok)
        {
            string eredmeny = "";
            try
            {
                int k = Oraszamok.IndexOf('/');
                int k2 = Oraszamok.LastIndexOf('/');
                eredmeny = Oraszamok.Substring(k + 1, k2 - k - 1);
            }
            catch
            {

            }
            return eredmeny;
        }
        /// <summary>
        /// Takes the text after the last slash, so "2/1/0" gives "0"; without a slash the result is
        /// empty.
        /// </summary>
        private static string LaborOraszam(string Oraszamok)
        {
            string eredmeny = "";
            try
            {
                int k = Oraszamok.LastIndexOf('/');
                if (k >= 0)
                    eredmeny = Oraszamok.Substring(k + 1);
            }
            catch
            {

            }
            return eredmeny;
        }
        /// <summary>
        /// Adds up the parts that parse as integers and skips the rest, so "2/x/3" gives 5. Null
        /// input throws here; the public overload checks for it first.
        /// </summary>
        private static int OraszamokOsszege(string Oraszamok)
        {
            int eredmeny = 0;
            string[] splited = Oraszamok.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in splited)
            {
                int temp = 0;
                if (int.TryParse(item, out temp))
                    eredmeny += temp;
            }
            return eredmeny;
        }
        /// <summary>
        /// The semester string is used whenever it is non-empty, even if its first part is empty,
        /// and the weekly string is only a fallback. A result of "0" is turned into an empty string
        /// so that zero hours print as blank.
        /// </summary>
        public static string ElmeletiOraszam(string FelevesOraszamok, string HetiOraszamok)
        {

            string eredmeny = "";
            if (!string.IsNullOrEmpty(FelevesOraszamok))
                eredmeny = ElmeletiOraszam(FelevesOraszamok);
            else
                if (!string.IsNullOrEmpty(HetiOraszamok))
                    eredmeny = ElmeletiOraszam(HetiOraszamok);

            return eredmeny.Equals("0") ? "" : eredmeny;
        }
        public static string GyakorlatiOraszam(string FelevesOraszamok, string HetiOraszamok)
        {
            string eredmeny = "";
            if (!string.IsNullOrEmpty(FelevesOraszamok))
                eredmeny = GyakorlatiOraszam(FelevesOraszamok);
            else
                if (!string.IsNullOrEmpty(HetiOraszamok))
                eredmeny = GyakorlatiOraszam(HetiOraszamok);

            return eredmeny.Equals("0") ? "" : eredmeny;
        }
        public static string LaborOraszam(string FelevesOraszamok, string HetiOraszamok)
        {
            string eredmeny = "";
            if (!string.IsNullOrEmpty(FelevesOraszamok))
                eredmeny = LaborOraszam(FelevesOraszamok);
            else
                if (!string.IsNullOrEmpty(HetiOraszamok))
                eredmeny = LaborOraszam(HetiOraszamok);

            return eredmeny.Equals("0") ? "" : eredmeny;
        }
        /// <summary>
        /// Unlike the three string overloads, a total of 0 is returned as is, and 0 is also the
        /// result when both inputs are empty.
        /// </summary>
        public static int OraszamokOsszege(string FelevesOraszamok, string HetiOraszamok)
        {
            int eredmeny = 0;
            if (!string.IsNullOrEmpty(FelevesOraszamok))
                eredmeny = OraszamokOsszege(FelevesOraszamok);
            else
                if (!string.IsNullOrEmpty(HetiOraszamok))
                eredmeny = OraszamokOsszege(HetiOraszamok);
            return eredmeny;
        }
        /// <summary>
        /// For a nine-character value, the first seven characters become the year part and the
        /// character at index 8 picks the season word: exactly "1" picks the first word, anything
        /// else the second. With Felkoveresitve the parts are wrapped in &lt;b&gt; tags. Shorter
        /// values are inserted whole, and the catch is reached only for null, where Length throws.
        /// </summary>
        public static string FelevFelbontasa(string Felev, bool Felkoveresitve)
        {
            string eredmeny = "{0} félév";
            try
            {
                if (Felev.Length >= 9)
                    eredmeny = string.Format(eredmeny, string.Format(Felkoveresitve ? "<b>{0}</b> tanév <b>{1}</b>" : "{0} tanév {1}", Felev.Remove(7, 2), (Felev.Remove(0, 8).Equals("1") ? "őszi" : "tavaszi")));
                else
                    eredmeny = string.Format(eredmeny, Felkoveresitve ? string.Format("<b>{0}</b>", Felev) : Felev);
            }
            catch
            {
                eredmeny = string.Format(eredmeny, Felkoveresitve ? string.Format("<b>{0}</b>", Felev) : Felev);
            }
            return eredmeny;
        }
        /// <summary>
        /// Returns the first seven characters; a shorter string makes Substring throw and is
        /// returned unchanged.
        /// </summary>
        public static string TanevKibontasa(string Felev)
        {
            try
            {
                return Felev.Substring(0, 7);
            }
            catch
            {
                return Felev;
            }
        }
        public static string FelevElsoHonap(int FelevId, bool Felkoveresitve)
        {
            return "";
        }
        public static string FelevUtolsoHonap(int FelevId, bool Felkoveresitve)
        {
            return "";
        }
        public static long LastTermId(long StudentTrainingId)
        {
            return 0;
        }
        public static string VezetoNeveVezetoiMegbizasTipusAlapjan(long OrganizationId, string CommissionType) { return "No Name"; }
        public static string Forditas(string EredetiSzoveg, string Nyelv) { return "No Name"; }
        public static string HtmlToRtf(string Value) { return "No Name"; }
        public static string HtmlToText(string Value) { return "No Name"; }
        public static string GetSzakkepzettsegek(FastReport.Data.DataComponentBase dcb, string ColName) { return "No Name"; }
        public static string ValtozoErtekei(FastReport.Data.DataComponentBase dcb, string fieldDef, string Filter, string OrderBy) { return "No Name"; }
        public static string ValtozoErtekei(FastReport.Data.DataComponentBase dcb, string fieldDef) { return "No Name"; }
        public static string TranslateID(long Id, string LanguageTo) { return "No Name"; }
        public static string Szamok(int Szam, string Oszlopnev) { return "No Name"; }
        public static string Valasz(int KervenyID, int MezoSorszam) { return "No Name"; }
    }
}
