/*
 * Appends timestamped entries to PDFSignerConsole.log in the folder of the running assembly. Every
 * call rebuilds the path and writes straight to disk, creating the file if it is missing.
 */
using System.IO;
using System.Reflection;

namespace PAdESClientSideSigner.Logger
{
    static class Logger
    {
        const string logFileName = "PDFSignerConsole.log";
        static string logFullName = string.Empty;
        internal static void WriteLog(string text, bool UjFeladat = false)
        {
            logFullName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + logFileName;
            string logString = string.Empty;

            // UjFeladat puts a separator line before the entry, so a new run stands out in the
            // file.
            if(UjFeladat)
            {
                logString = logString + System.Environment.NewLine + "---------------- Új munkamenet ----------------";
            }

            // The newline goes before the entry, not after it, so the file does not end with a
            // line break after the last entry; the time shown is local time.
            logString = logString + System.Environment.NewLine + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + " " + text;

            File.AppendAllText(logFullName, logString);
        }
    }
}
