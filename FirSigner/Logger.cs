/*
 * Appends timestamped lines to a log file in the running assembly's folder, recomputing the path
 * on every call. A true second argument first writes a session separator. Each entry starts with a
 * line break.
 */
using System;
using System.IO;
using System.Reflection;

namespace FirSigner
{
    static class Logger
    {
        private const string logFileName = "FIRSignerConsole.log";
        private static string logFullName = string.Empty;

        internal static void WriteLog(string text, bool UjFeladat = false)
        {
            logFullName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\" + logFileName;
            string log = string.Empty;
            if(UjFeladat)
                log += Environment.NewLine + "---------------- Új munkamenet ----------------";
            log += Environment.NewLine + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " " + text;
            File.AppendAllText(logFullName, log);
        }
    }
}
