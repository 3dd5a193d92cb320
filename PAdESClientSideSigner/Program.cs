/*
 * Command-line front end. The first argument chooses the action: list the certificates available
 * for signing, filter them by serial number, sign a PDF, or print help. For SignFile,
 * GetSignParams first copies the key=value options into static fields, and SignFile then builds
 * the PadesSigner from those fields, so the parse must always run first. Listings are written to a
 * file as Base64 of UTF-16 text. Each failure path sets ErrorCode, and Main copies it into the
 * process exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PAdESClientSideSigner.Exceptions;
using PAdESClientSideSigner.Logger;
using PAdESClientSideSigner.Model;

namespace PAdESClientSideSigner
{
    class Program
    {
        /// <summary>
        /// 0 means success, and each failure path stores its own negative code here; Main resets it
        /// at the start of a run and copies it into Environment.ExitCode at the end.
        /// </summary>
        private static int ErrorCode = 0;
        private static List<MELVOLINCert> certList = new List<MELVOLINCert>();
        /// <summary>
        /// GetSignParams resets these to 10, 20, 1 and "first" before it scans, so these initial
        /// values never reach the signer.
        /// </summary>
        static int ofsetX = 0;
        static int ofsetY = 0;
        static int wPosition = 0;
        static string wPges = string.Empty;
        static string signReason = string.Empty;

        /// <summary>
        /// Filled by GetSignParams from isn=, sno=, str= and fmx=; each keeps its current value
        /// when its option is absent.
        /// </summary>
        static string issuer = string.Empty;
        static string certSno = string.Empty;
        static string store = string.Empty;
        static string fmx = string.Empty;

        /// <summary>
        /// Defaults used when cid=, did=, dgu=, dtp=, tstm=, tsts= or url= is not given; SignFile
        /// hands them to the PadesSigner constructor.
        /// </summary>
        static string clientid = string.Empty;
        static string docId = "-1";
        static string docGuid = "-1";
        static string docTyp = "PDF";
        static bool tstMode = false;
        static bool tstServer = false;
        static string tsaUrlr = "http://service1.timestamp.example:8081";

        public static void Main(string[] args)
        {
            // With no arguments only the usage hint is printed, and the exit code stays 0.
            if(args.Length == 0)
            {
                Console.WriteLine("Paraméterek megadása kötelező!");
                Console.WriteLine("Segítséghez: -? vagy -Help");
            }
            else
            {
                ErrorCode = 0;
                try
                {
                    string parameter = args[0].Trim();
                    switch(parameter)
                    {
                        case "List":
                        case "ListAll":
                            // List and ListAll run the same code. The optional second argument is
                            // the output path, and an empty path falls back to a temporary file.
                            if(args.Length > 1)
                            {
                                ListAll(args[1]);
                            }
                            else
                            {
                                ListAll("");
                            }
                            break;
                        case "CheckCert":
                            // args[1] is the output path, so a missing path throws here, and the
                            // outer catch turns that into -20.
                            CheckCerts(args[1], GetParamByName(args, "sno"));
                            break;
                        case "SignFile":
                            // Needs more than five arguments in all, command and path included,
                            // and at least five recognised options; thanks to short-circuiting,
                            // GetSignParams runs only when the count passes.
                            if(args.Length > 5 && GetSignParams(args))
                            {
                                SignFile(args[1], tstMode, issuer, certSno, store, fmx);
                            }
                            else
                            {
                                string helpStr = string.Format("Dokumentum aláírásához a paraméterek száma nem megfelelő: SignFile ({0}/5)  {1}", args.Length,
                                    "Dokumentum teljes elérési útja névvel együtt, tanúsítványkibocsájtójának neve, tanúsítvány széria száma és a tanúsítvány tárolójának neve pl.: My");
                                Console.WriteLine(helpStr);
                                Logger.Logger.WriteLog(helpStr);
                            }
                            break;
                        case "-?":
                        case "-H":
                        case "-Help":
                            Console.WriteLine("A következő parancsokat használhatod:");
                            Console.WriteLine("List: a My tanúsítványtárban lévő tanúsítványok listázása.");
                            Console.WriteLine("ListAll: a tanúsítványtárakban lévő tanúsítványok listázása.");
                            Console.WriteLine("SignFile [Aláírandó PDF neve] [Az aláíró tanúsítvány kibocsájtója] [Az aláíró tanúsítvány sorozat száma] [Az aláíró tanúsítvány tárolójának neve, pl.: My]: a PDF aláírása a megadott tanúsítvánnyal.");
                            break;
                        default:
                            Console.WriteLine("Érvénytelen paraméter!");
                            Console.WriteLine("Segítséghez: -? vagy -Help");
                            break;
                    }
                }
                catch(Exception e)
                {
                    // Catches whatever a command does not handle itself, such as a missing
                    // argument.
                    ErrorCode = -20;
                    string errorStr = "Hiba: " + e.Message;
                    Console.WriteLine(errorStr);
                    Logger.Logger.WriteLog(errorStr);
                }
            }
            Environment.ExitCode = ErrorCode;
        }

        /// <summary>
        /// Sets the layout defaults and then checks every argument against the keys in this order.
        /// A key counts if it appears anywhere in the argument, and the first branch that matches
        /// wins. The value is whatever follows the first four characters. Returns whether at least
        /// five arguments were recognised.
        /// </summary>
        private static bool GetSignParams(string[] args)
        {
            int i = 0;
            ofsetX = 10;
            ofsetY = 20;
            wPosition = 1;
            wPges = "first";
            signReason = string.Empty;
            for(int o = 0;o < args.Length;o++)
            {
                // Four characters cover a three-letter key plus '='; for example "sno=0A1B" yields
                // "0A1B".
                int prefixeLength = 4;
                if(args[o].Contains("tstm="))
                {
                    // Only the exact text "tstm=true" turns the mode on; "tstm=TRUE" or "tstm=1"
                    // turns it off.
                    tstMode = args[o].Equals("tstm=true");
                    i++;
                }
                else if(args[o].Contains("tsts="))
                {
                    tstServer = args[o].Equals("tsts=true");
                    i++;
                }
                else if(args[o].Contains("isn="))
                {
                    issuer = args[o].Substring(prefixeLength);
                    i++;
                }
                else if(args[o].Contains("fmx="))
                {
                    fmx = args[o].Substring(prefixeLength);
                    i++;
                }
                else if(args[o].Contains("sno="))
                {
                    certSno = args[o].Substring(prefixeLength);
                    i++;
                }
                else if(args[o].Contains("cid="))
                {
                    clientid = args[o].Substring(prefixeLength);
                    i++;
                }
                else if(args[o].Contains("str="))
                {
                    store = args[o].Substring(prefixeLength);
                    i++;
                }
                else if(args[o].Contains("did="))
                {
                    docId = args[o].Substring(prefixeLength);
                    i++;
                }
                else if(args[o].Contains("dgu="))
                {
                    docGuid = args[o].Substring(prefixeLength);
                    i++;
                }
                else if(args[o].Contains("dtp="))
                {
                    docTyp = args[o].Substring(prefixeLength);
                    i++;
                }
                else if(args[o].Contains("osx="))
                {
                    // When parsing fails, int.TryParse writes 0, so "osx=abc" replaces the default
                    // of 10 with 0.
                    int.TryParse(args[o].Substring(prefixeLength), out ofsetX);
                    i++;
                }
                else if(args[o].Contains("osy="))
                {
                    int.TryParse(args[o].Substring(prefixeLength), out ofsetY);
                    i++;
                }
                else if(args[o].Contains("wps="))
                {
                    // No range check is made here; SignFile later casts this number to
                    // ESignWidgetPositionEnum, which defines 0 to 4.
                    int.TryParse(args[o].Substring(prefixeLength), out wPosition);
                    i++;
                }
                else if(args[o].Contains("wpg="))
                {
                    wPges = args[o].Substring(prefixeLength);
                    i++;
                }
                else if(args[o].Contains("sgr="))
                {
                    // Turns the characters into bytes with the system default encoding, then reads
                    // those bytes as UTF-8; when the default encoding is UTF-8 the text comes back
                    // unchanged.
                    signReason = Encoding.UTF8.GetString(Encoding.Default.GetBytes(args[o].Substring(prefixeLength)));
                    i++;
                }
                else if(args[o].Contains("url="))
                {
                    tsaUrlr = args[o].Substring(prefixeLength);
                    i++;
                }
            }
            // Repeated keys are each counted, so five recognised arguments are enough even if
            // isn=, sno= or str= never appeared.
            return i >= 5;
        }

        /// <summary>
        /// Returns whatever follows the first four characters of the first argument that contains
        /// pmName anywhere, or an empty string if none does; for example "sno=A1,B2" gives "A1,B2".
        /// </summary>
        private static string GetParamByName(string[] args, string pmName)
        {
            string findValue = string.Empty;
            foreach(string parametere in args)
            {
                if(parametere.Contains(pmName))
                {
                    findValue = parametere.Substring(4);
                    break;
                }
            }
            return findValue;
        }

        /// <summary>
        /// True only for "true", whatever its case and surrounding spaces; a null string throws.
        /// </summary>
        private static bool ToBool(string bl)
        {
            return (bl.Trim().ToLower().Equals("true"));
        }

        /// <summary>
        /// A megadott sorozatszámok alapján kiválasztja az aláíráshoz használható tanúsítványokat, és az eredményt fájlba írja.
        /// </summary>
        /// <param name="fileNev">A kimeneti állomány teljes elérési útja névvel</param>
        /// <param name="registeredCertSerialNoList">A keresett tanúsítványok vesszővel elválasztott sorozatszámai (sno=...)</param>
        /// 
        private static void CheckCerts(string fileNev, string registeredCertSerialNoList)
        {

            // A second "sno=" is removed only if one is still there after GetParamByName. Example:
            // "sno=A1,B2" arrives as "A1,B2" and splits into A1 and B2, while an empty list
            // becomes a single empty entry.
            int iStart = registeredCertSerialNoList.Trim().StartsWith("sno=") ? 4 : 0;
            string[] certListAll = registeredCertSerialNoList.Trim().Substring(iStart).Split(',');
            string error = string.Empty;
            StringBuilder data = new StringBuilder();
            PadesSigner padesSigner = new PadesSigner("", false, false, false, true, "", "", "", "", "", "", "");
            string dataP = padesSigner.SelectCertToSign(ref error, certListAll);

            // A result shorter than five characters counts as no certificates: the error text is
            // written to the file instead, and the code becomes -9.
            if(string.IsNullOrEmpty(dataP) || dataP.Length < 5)
            {
                error = "Nincs elérhető tanúsítvány.";
                data.Append("HIBA: " + error);
                ErrorCode = -9;
            }
            else
            {
                data.Append("{");
                data.Append(dataP);
                data.Append("}");
            }
            FinalizingListAll(fileNev, error, data.ToString());
        }
        /// <summary>
        /// Shared final step of the two listing commands. An error is echoed and logged, and sets
        /// -10 only if no code is set yet, so an earlier -9 stays; otherwise the length of the
        /// response is logged. The file always gets the data, error text included.
        /// </summary>
        private static void FinalizingListAll(string fileNev, string error, string data)
        {
            if(error.Length > 0)
            {
                // The 15000-character limit applies only to the console and log copies, not to the
                // file.
                string errorStr = (error.Length > 15000) ? error.Substring(0, 15000) : error;
                Console.WriteLine(errorStr);
                Logger.Logger.WriteLog(errorStr);
                if(ErrorCode == 0)
                {
                    ErrorCode = -10;
                }
            }
            else
            {
                string wLog = "Válasz hossza: " + data.Length.ToString();
                Console.WriteLine(wLog);
                Logger.Logger.WriteLog(wLog);
            }

            string fileName = fileNev;
            // Names shorter than two characters fall back to a temporary file whose name carries a
            // timestamp to the second, so two runs within the same second write to the same file.
            if(fileName.Length < 2)
            {
                fileName = Path.GetTempPath() + "Tanusitvanyok_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".json";
            }
            // Any existing file is overwritten. Example: "{x}" gives six UTF-16 bytes, which
            // become eight Base64 characters.
            File.WriteAllText(fileName, Convert.ToBase64String(Encoding.Unicode.GetBytes(data)));
        }

        /// <summary>
        /// Saját tanúsítványaim listázása a bennük levő adatokkal
        /// </summary>
        /// <param name="fileNev">A fájl neve, ahová a lista kerül; üres név esetén ideiglenes fájl készül</param>
        /// 
        public static void ListAll(string fileNev)
        {
            // Does the same as CheckCerts, except that ListAllUSBCert supplies the data and no
            // serial-number filter applies.
            string error = string.Empty;
            StringBuilder data = new StringBuilder();
            PadesSigner padesSigner = new PadesSigner("", false, false, false, true, "", "", "", "", "", "", "");
            string dataP = padesSigner.ListAllUSBCert(ref error);
            if(string.IsNullOrEmpty(dataP) || dataP.Length < 5)
            {
                error = "Nincs elérhető tanúsítvány.";
                data.Append("HIBA: " + error);
                ErrorCode = -9;
            }
            else
            {
                data.Append("{");
                data.Append(dataP);
                data.Append("}");
            }
            FinalizingListAll(fileNev, error, data.ToString());
        }

        /// <summary>
        /// Reads the whole PDF into memory, builds the signer from the static options, and copies
        /// the widget layout to it before SignData runs. On success the output goes next to the
        /// input, for example "C:\docs\a.pdf" becomes "C:\docs\a_signed.pdf", and the method
        /// returns that path; any failure returns an empty string.
        /// </summary>
        public static string SignFile(string docName, bool tstm, string issuer, string serialNumber, string storename, string pn)
        {
            string fileName = String.Empty;
            Logger.Logger.WriteLog("Dokumenum aláírás:" + docName + ", serialNumber: " + serialNumber + ", issuerName: " + issuer + ", storeName: " + storename);
            try
            {
                byte[] inputPdf = File.ReadAllBytes(docName);
                PadesSigner pSigner = new PadesSigner(clientid, tstServer, tstm, false, true, docGuid, docId, docTyp, issuer, serialNumber, storename, tsaUrlr);
                var signatureIndex = 0;
                pSigner.OfsetX = ofsetX;
                pSigner.OfsetY = ofsetY;
                pSigner.WidgetPos = (ESignWidgetPositionEnum)wPosition;
                pSigner.WidgetPages = wPges;
                // A blank reason leaves the signer's SignReason as it was.
                if(!string.IsNullOrEmpty(signReason.Trim()))
                {
                    pSigner.SignReason = signReason;
                }
                byte[] output = pSigner.SignData(1, inputPdf, ref signatureIndex, pn, true);
                // Success requires both no error and a timestamp; otherwise no file is written,
                // and the code is -6.
                if(pSigner.HasError || !pSigner.IsTimestamped)
                {
                    string logStr = "Dokumentum aláírása sikertelen.";
                    ErrorCode = -6;
                    Console.WriteLine(logStr);
                    Logger.Logger.WriteLog(logStr);
                }
                else
                {
                    // WriteAllBytes overwrites an existing file of the same name.
                    fileName = Path.Combine(Path.GetDirectoryName(docName), Path.GetFileNameWithoutExtension(docName) + "_signed" + Path.GetExtension(docName));
                    File.WriteAllBytes(fileName, output);
                    string cnStr = "Dokumenum aláírva";
                    Console.WriteLine(cnStr);
                    Logger.Logger.WriteLog(cnStr);
                    string signFileName = string.Format("Az aláírt dokumentum helye és neve: {0:S}", fileName);
                    Console.WriteLine(signFileName);
                    Logger.Logger.WriteLog(signFileName);
                }
            }
            catch(IOException ioe)
            {
                // FileNotFoundException is an IOException, so a missing input ends up here with
                // -10; its message is shown alone when it looks like a not-found message, and with
                // the prefix otherwise.
                string ioFail = "File írás hiba: " + ioe.Message;
                if(ioe.Message.ToLower().Contains("nem található") || ioe.Message.ToLower().Contains("file not found"))
                {
                    ioFail = ioe.Message;
                }
                Console.WriteLine(ioFail);
                Logger.Logger.WriteLog(ioFail);
                ErrorCode = -10;
            }
            catch(InvoiceCreatorPadesException pIce)
            {
                // This exception type gets its own code, -15, and its message is shown unchanged.
                Console.WriteLine(pIce.Message);
                Logger.Logger.WriteLog(pIce.Message);
                ErrorCode = -15;
            }
            catch(Exception e)
            {
                string errorMsg;
                string intErrorCode = " belső hibakód: ";
                // Messages that mention SBCryptoProvWin32 are mapped to codes -1 to -6 by text
                // matching: Win32 error 1223 gives -1, and error 1004 gives -2.
                if(e.Message.Contains("SBCryptoProvWin32"))
                {
                    if(e.Message.Contains("Win32 error:"))
                    {
                        if(e.Message.Contains("error: 1223"))
                        {
                            ErrorCode = -1;
                            errorMsg = "Hibás PIN";
                        }
                        else
                            if(e.Message.Contains("error: 1004"))
                        {
                            ErrorCode = -2;
                            errorMsg = "Error 1004";
                        }
                        else
                        {
                            // Keeps the text from "Win32 error:" up to the next " ("; for example
                            // "...Win32 error: 5 (x)" becomes "Win32 error: 5 belső hibakód: -3".
                            // Without a " (" the rest of the message is kept, and the code is -4.
                            int posarray = e.Message.IndexOf("Win32 error:");
                            int pos = e.Message.IndexOf(" (", posarray);
                            if(pos > posarray)
                            {
                                ErrorCode = -3;
                                errorMsg = e.Message.Substring(posarray, pos - posarray) + intErrorCode + ErrorCode.ToString();
                            }
                            else
                            {
                                ErrorCode = -4;
                                errorMsg = e.Message.Substring(posarray) + intErrorCode + ErrorCode.ToString();
                            }
                        }
                    }
                    else
                    {
                        // Starts from "Signing failed:" if present, or from the start of the
                        // message; -6 here is the same code the unsuccessful-result branch uses.
                        int posarray = e.Message.IndexOf("Signing failed:");
                        if(posarray < 0)
                        {
                            posarray = 0;
                        }
                        int pos = e.Message.IndexOf(" (", posarray);
                        if(pos > posarray)
                        {
                            ErrorCode = -5;
                            errorMsg = e.Message.Substring(posarray, pos - posarray) + intErrorCode + ErrorCode.ToString();
                        }
                        else
                        {
                            ErrorCode = -6;
                            errorMsg = e.Message.Substring(posarray) + intErrorCode + ErrorCode.ToString();
                        }
                    }
                }
                else
                {
                    // Any other failure keeps its full message and gets -7.
                    ErrorCode = -7;
                    errorMsg = e.Message + intErrorCode + ErrorCode.ToString();
                }
                Console.WriteLine(errorMsg);
                Logger.Logger.WriteLog(errorMsg);
            }
            // Exceptions caught in this method never reach the catch in Main, so the code set here
            // is the one that becomes the exit code.
            return fileName;
        }

    }
}
