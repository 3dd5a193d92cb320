/*
 * Command-line tool that either lists signing certificates from the Windows "MY" stores into a
 * Base64-encoded XML file or signs an XML document with an enveloped XAdES signature. Main
 * registers the library license and reads an optional serial-number filter from the last argument
 * into regCertList. It then dispatches on the first argument: ListAll and any other command build
 * the certificate list, and SignFile parses key=value arguments and signs. Listing and signing
 * share static state: errorlog collects store failures, found records whether any certificate was
 * added, and ErrorCode becomes the process exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using nsoftware.SecureBlackbox;

namespace FirSigner
{
    class Program
    {
        /// <summary>
        /// Collects store-enumeration failures and the not-found message; it is never cleared, so
        /// ListAll reports everything appended so far in the process.
        /// </summary>
        static StringBuilder errorlog = new StringBuilder();
        /// <summary>
        /// Stays 0 on success; each failure path overwrites it with a negative value, and the last
        /// write wins as the exit code.
        /// </summary>
        static int ErrorCode = 0;
        const string rtl = "YOUR_SECUREBLACKBOX_RUNTIME_LICENSE";
        /// <summary>
        /// Filter used by GetNextXmlNode, which adds a certificate only when its upper-case hex
        /// serial is a substring of some entry; with the list empty, no certificate is added.
        /// </summary>
        static string[] regCertList = new string[0];

        static void Main(string[] args)
        {
            // Registers the runtime license before any library component is created below.
            InitSB();
            if (args.Length != 0)
            {
                string file = string.Empty;
                // Cleared so that ListAll reports not-found unless GetNextXmlNode adds a node.
                found = false;
                try
                {
                    // Example: ListAll out.xml sno=0AFF,12AB gives regCertList {"0AFF","12AB"}; a
                    // last argument with neither a comma nor "sno=" leaves the list empty.
                    if (args.Length > 1 && args[args.Length - 1] != null && (args[args.Length - 1].Contains(',') || args[args.Length - 1].Contains("sno=")))
                        regCertList = args[args.Length - 1].Trim().Replace("sno=", string.Empty).Split(new char[] { ',' });

                    // The second argument becomes the output file only if it contains ".xml" in
                    // any letter case; otherwise file stays empty and the listing methods fall
                    // back to a temp file name.
                    if (args.Length > 1 && args[1] != null && args[1].ToLower().Contains(".xml"))
                        file = args[1];

                    // Any command other than ListAll and SignFile, including none recognised, runs
                    // List.
                    switch (args[0])
                    {
                        case "ListAll":
                            ListAll(file);
                            break;
                        case "SignFile":
                            // args[1] is the document path; signing needs at least three arguments
                            // and an argument carrying sno=, and fmx is passed on as the PIN.
                            if (args.Length >= 3 && GetSignParams(args))
                                SignFile(args[1], certSno, fmx);
                            else
                            {
                                string res = string.Format("Dokumentum aláírásához a paraméterek száma nem megfelelő: SignFile ({0}/5)  Dokumentum teljes elérési útja névvel együtt, tanúsítványkibocsájtójának neve, tanúsítvány széria száma és a tanúsítvány tárolójának neve pl.: My", args.Length);
                                Console.WriteLine(res);
                                Logger.WriteLog(res);
                            }
                            break;
                        default:
                            List(file);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions not handled inside the commands, such as a failed output write in
                    // List, end here with exit code -20.
                    string res = "Hiba: " + ex.Message;
                    ErrorCode = -20;
                    Console.WriteLine(res);
                    Logger.WriteLog(res);
                }
            }
            // With no arguments nothing runs and the exit code stays 0.
            Environment.ExitCode = ErrorCode;
        }

        private static string certSno;
        private static string store;
        private static string fmx;

        /// <summary>
        /// Scans every argument for fmx=, sno= and str= and stores the text from index 4 in the
        /// matching field, so the key must start the argument; sno=0AFF sets certSno to "0AFF". A
        /// later duplicate overwrites an earlier one, and the result is true only if sno= was seen.
        /// </summary>
        static bool GetSignParams(string[] args)
        {
            bool res = false;
            for (int i = 0; i < args.Length; i++)
            {
                int subLen = 4;
                if (args[i].Contains("fmx="))
                    fmx = args[i].Substring(subLen);
                else if (args[i].Contains("sno="))
                {
                    certSno = args[i].Substring(subLen);
                    res = true;
                }
                else if (args[i].Contains("str="))
                    store = args[i].Substring(subLen);
            }
            return res;
        }

        /// <summary>
        /// Reads the file, signs it through Sign and writes the Base64 text of the signed XML next
        /// to the input. Returns that output path, or an empty string on any failure, with
        /// ErrorCode set and the message printed and logged.
        /// </summary>
        public static string SignFile(string docName, string serialNumber, string pn)
        {
            Logger.WriteLog("Dokumenum aláírás kezdeményezése fájlból");
            string signedDocName = string.Empty;
            try
            {
                var certID = new CertificateIdentifier();
                certID.SerialNumber = serialNumber;
                certID.StoreType = "CurrentUser";
                certID.StoreName = "MY";
                certID.CertPIN = pn;
                var doc = File.ReadAllBytes(docName);
                // Sign returns null with an empty error when no certificate matches, which leads
                // to code -6. Provider exceptions escape Sign and land in the general catch below.
                var signDoc = Sign(certID, doc, out string error, true);
                if (error.Length > 0 || signDoc == null)
                {
                    if (error.Length > 0)
                    {
                        Console.WriteLine(error);
                        ErrorCode = -5;
                        // The log gets at most 15000 characters of the error, while the console
                        // gets all of it.
                        Logger.WriteLog(error.Length > 15000 ? error.Substring(0, 15000) : error);
                    }
                    else
                    {
                        string res = "Dokumentum aláírása sikertelen";
                        ErrorCode = -6;
                        Console.WriteLine(res);
                        Logger.WriteLog(res);
                    }
                }
                else
                {
                    // Example: C:\in\doc.xml becomes C:\in\doc_signed.xml, holding Base64 text
                    // rather than raw XML.
                    signedDocName = Path.Combine(Path.GetDirectoryName(docName), Path.GetFileNameWithoutExtension(docName) + "_signed" + Path.GetExtension(docName));
                    File.WriteAllText(signedDocName, Convert.ToBase64String(signDoc));
                    string res = "Dokumenum aláírva";
                    Console.WriteLine(res);
                    Logger.WriteLog(res);
                    res = "Az aláírt dokumentum helye és neve: " + signedDocName;
                    Console.WriteLine(res);
                    Logger.WriteLog(res);
                }
            }
            catch (IOException ioe)
            {
                // Failures reading the input, including a missing file, or writing the output end
                // here with code -10.
                string res = "File írás hiba: " + ioe.Message;
                Console.WriteLine(res);
                Logger.WriteLog(res);
                ErrorCode = -10;
            }
            catch (Exception e)
            {
                // Maps the provider message to exit codes: -1 and -2 for the two specific Win32
                // codes, -3 or -4 for other Win32 errors, -5 or -6 for other provider failures,
                // and -7 for anything else.
                string res;
                string errorCodeFixComment = " belső hibakód: ";
                if (e.Message.Contains("SBCryptoProvWin32"))
                {
                    if (e.Message.Contains("Win32 error:"))
                    {
                        if (e.Message.Contains("error: 1223"))
                        {
                            ErrorCode = -1;
                            res = "Hibás PIN";
                        }
                        else if (e.Message.Contains("error: 1004"))
                        {
                            ErrorCode = -2;
                            res = "Error 1004";
                        }
                        else
                        {
                            // Example: "... Win32 error: 5 (text)" gives "Win32 error: 5" plus the
                            // internal-code suffix with -3. Without a following " (", the rest of
                            // the message is kept with -4.
                            int firstPos = e.Message.IndexOf("Win32 error:");
                            int endPos = e.Message.IndexOf(" (", firstPos);
                            if (endPos > firstPos)
                            {
                                ErrorCode = -3;
                                res = e.Message.Substring(firstPos, endPos - firstPos) + errorCodeFixComment + ErrorCode.ToString();
                            }
                            else
                            {
                                ErrorCode = -4;
                                res = e.Message.Substring(firstPos) + errorCodeFixComment + ErrorCode.ToString();
                            }
                        }
                    }
                    else
                    {
                        // The same cut, starting from "Signing failed:" up to the next " (", with
                        // codes -5 and -6.
                        int firstPos = e.Message.IndexOf("Signing failed:");
                        int endPos = e.Message.IndexOf(" (", firstPos);
                        if (endPos > firstPos)
                        {
                            ErrorCode = -5;
                            res = e.Message.Substring(firstPos, endPos - firstPos) + errorCodeFixComment + ErrorCode.ToString();
                        }
                        else
                        {
                            ErrorCode = -6;
                            res = e.Message.Substring(firstPos) + errorCodeFixComment + ErrorCode.ToString();
                        }
                    }
                }
                else
                {
                    ErrorCode = -7;
                    res = e.Message + errorCodeFixComment + ErrorCode.ToString();
                }
                Console.WriteLine(res);
                Logger.WriteLog(res);
            }
            return signedDocName;
        }

        /// <summary>
        /// Builds the filtered certificate XML via List(out) and prints its length, or the error
        /// cut to 15000 characters. Writes it as Base64 of its UTF-16 bytes, even when an error was
        /// reported.
        /// </summary>
        public static void List(string fileNev)
        {
            string xmldoc, error;
            xmldoc = List(out error);
            string written = "Válasz xml hossza: " + xmldoc.Length.ToString();
            if (error.Length > 0)
                written = error.Length > 15000 ? error.Substring(0, 15000) : error;
            string fn = fileNev;
            // A name shorter than two characters is replaced by Tanusitvanyok_ plus a
            // yyyyMMddHHmmss timestamp in the temp folder, so names differ per second.
            if (fn.Length < 2)
                fn = Path.GetTempPath() + @"\Tanusitvanyok_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml";
            Console.WriteLine(written);
            Logger.WriteLog(written);
            File.WriteAllText(fn, Convert.ToBase64String(Encoding.Unicode.GetBytes(xmldoc)));
        }

        /// <summary>
        /// Same output as List, but ListAll writes its own session header, and the length line is
        /// printed only when there is no error.
        /// </summary>
        public static void ListAll(string fileNev)
        {
            string error = string.Empty;
            var xmldoc = ListAll("My", ref error);
            if (error.Length > 0)
            {
                var res = error.Length > 15000 ? error.Substring(0, 15000) : error;
                Console.WriteLine(res);
                Logger.WriteLog(res);
            }
            else
            {
                string written = "Válasz xml hossza: " + xmldoc.Length.ToString();
                Console.WriteLine(written);
                Logger.WriteLog(written);
            } 
            string fn = fileNev;
            if (fn.Length < 2)
                fn = Path.GetTempPath() + @"\Tanusitvanyok_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml";
            File.WriteAllText(fn, Convert.ToBase64String(Encoding.Unicode.GetBytes(xmldoc)));
        }

        /// <summary>
        /// Registers rtl with the library's license manager; every component created later also
        /// receives rtl directly.
        /// </summary>
        static void InitSB()
        {
            var license = new SBLicenseManager.TElSBLicenseManager();
            license.RuntimeLicense = rtl;
        }

        /// <summary>
        /// Starts a new log session, then passes onlyMy so ListAll does not write a second header.
        /// </summary>
        internal static string List(out string error)
        {
            Logger.WriteLog("Tnúsítványok összegyűjtése List metódussal.", true);
            error = string.Empty;
            return ListAll("My", ref error, true);
        }

        /// <summary>
        /// Creates a fir:Certificates root with version 1.0, fills it from the stores and returns
        /// it as indented text. error is set only when errorlog holds more than ten characters, and
        /// then it carries every failure collected so far.
        /// </summary>
        internal static string ListAll(string storeName, ref string error, bool onlyMy = false)
        {
            if (!onlyMy)
                Logger.WriteLog("Tnúsítványok összegyűjtése ListAll metódussal.", true);
            var doc = new XmlDocument();
            var root = doc.CreateNode(XmlNodeType.Element, "fir:Certificates", "http://www.ixrira.example/Cryptography/CertificateIdentifier/v1.0#");
            XmlAttribute atr = doc.CreateAttribute("version");
            atr.Value = "1.0";
            root.Attributes.Append(atr);
            doc.AppendChild(root);

            GetStoredCertXml(doc, root);
            // found spans all stores searched, so the message is added only when no certificate
            // was added at all.
            if (!found)
            {
                string regCertSnoToString = GetRegCertSnoToString();
                // More than one filter entry selects the plural wording.
                if (regCertList.Count() > 1)
                    errorlog.Append("Hiba: A " + regCertSnoToString + " tanúsítványok egyikét sem találtam meg a tárolókban.");
                else
                    errorlog.Append("Hiba: A " + regCertSnoToString + " tanúsítványt nem talátam meg a tárolókban.");
            }
            if (errorlog.Length > 10)
                error = errorlog.ToString();

            return XmlDocToString(doc);
        }

        /// <summary>
        /// Joins the non-empty entries with commas: {"0AFF","","12AB"} gives "0AFF,12AB", and an
        /// empty list gives "".
        /// </summary>
        private static string GetRegCertSnoToString()
        {
            string res = string.Empty;
            foreach (var item in regCertList)
                if (!string.IsNullOrEmpty(item))
                    res += string.IsNullOrEmpty(res) ? item : "," + item;
            return res;
        }

        /// <summary>
        /// Writes the document's nodes with indentation into a StringWriter and returns the
        /// accumulated text.
        /// </summary>
        internal static string XmlDocToString(XmlDocument doc)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
                xmlTextWriter.Formatting = Formatting.Indented;
                doc.WriteContentTo(xmlTextWriter);
                return stringWriter.GetStringBuilder().ToString();
            }
        }
        
        /// <summary>
        /// Set by GetNextXmlNode when a node is added and cleared in Main; ListAll reads it after
        /// the search.
        /// </summary>
        private static bool found;
        /// <summary>
        /// Enumerates the default local MY store read-only, and only if nothing was added retries
        /// MY under each StoreLocation value. A failure in one store is logged and appended to
        /// errorlog without stopping the next attempt. Each finally closes the store, so the same
        /// object can be reopened.
        /// </summary>
        private static void GetStoredCertXml(XmlDocument xmlDoc, XmlNode root)
        {
            using (Certificatestorage certStore = new Certificatestorage())
            {
                certStore.RuntimeLicense = rtl;
                try
                {
                    certStore.Open("system://localhost/?store=MY&readonly=1");
                    foreach (Certificate cert in certStore.Certificates)
                    {
                        // Keeps certificates that have a private key, a ValidTo later than now and
                        // a KeyUsage other than the two excluded values; GetNextXmlNode then
                        // applies the serial filter.
                        if (cert.PrivateKeyExists && IsValid(cert.ValidTo) && cert.KeyUsage != 1025 &&
                                                                              cert.KeyUsage != 4100) 
                            GetNextXmlNode(xmlDoc, root, cert, certStore.StorageLocation, "My");
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLog("Tnúsítványok összegyűjtése exception (localhost): " + e.Message + System.Environment.NewLine + e.StackTrace);
                    errorlog.AppendLine("GetStoredCertXml exception: " + e.Message);
                }
                finally
                {
                    if (certStore.Opened)
                        certStore.Close(false);
                }
                if (!found)
                {
                    string actualLocation = string.Empty;
                    // Each location name is lower-cased into the URI, for example
                    // currentuser@localhost.
                    foreach (var item in Enum.GetValues(typeof(System.Security.Cryptography.X509Certificates.StoreLocation)))
                    {
                        try
                        {
                            actualLocation = item.ToString().ToLower();
                            certStore.Open("system://" + actualLocation + "@localhost/?store=MY&readonly=1");
                            foreach (Certificate cert in certStore.Certificates)
                            {
                                if (cert.PrivateKeyExists && IsValid(cert.ValidTo) && cert.KeyUsage != 1025 &&
                                                                                                      cert.KeyUsage != 4100)
                                    GetNextXmlNode(xmlDoc, root, cert, certStore.StorageLocation, "My");
                            }
                        }
                        catch(Exception ex) 
                        {
                            Logger.WriteLog("Tnúsítványok összegyűjtése exception (" + actualLocation + "): " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                            errorlog.AppendLine("GetStoredCertXml exception: " + ex.Message);
                        }
                        finally
                        {
                            if (certStore.Opened)
                                certStore.Close(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses ValidTo with the current culture and is true while the expiry lies after now.
        /// Text that does not parse throws, which ends that store's enumeration through its catch.
        /// </summary>
        private static bool IsValid(string toDate)
        {
            return (DateTime.Compare(DateTime.Parse(toDate), DateTime.Now) > 0);
        }

        /// <summary>
        /// Each byte becomes two upper-case hex digits: {0x0A, 0xFF} gives "0AFF", and an empty
        /// array gives "".
        /// </summary>
        private static string GetHexaSNo(byte[] serialNumber)
        {
            string res = string.Empty;
            foreach (var item in serialNumber)
                res += (item.ToString("X2"));
            return res;
        }

        /// <summary>
        /// Appends one CertificateIdentifier element with store, issuer, hex serial and subject
        /// names, then sets found.
        /// </summary>
        private static void GetNextXmlNode(XmlDocument doc, XmlNode root, Certificate certSelected, string storeName, string location)
        {
            string sno = GetHexaSNo(certSelected.SerialNumber);
            // Skips a certificate if both its issuer and serial already appear anywhere in the
            // document's text, or if no regCertList entry contains its serial; the && binds before
            // the ||.
            if (doc.InnerText.Contains(certSelected.Issuer) && doc.InnerText.Contains(sno) || !regCertList.Any(x => x.Contains(sno)))
                return;

            XmlNode newNode = doc.CreateElement("CertificateIdentifier");
            root.AppendChild(newNode);
            XmlNode child = doc.CreateElement("Store");
            XmlNode storeLoc = doc.CreateElement("Location");
            storeLoc.InnerText = location;
            child.AppendChild(storeLoc);
            storeLoc = doc.CreateElement("Name");
            storeLoc.InnerText = storeName;
            child.AppendChild(storeLoc);
            newNode.AppendChild(child);
            child = doc.CreateElement("IssuerSimpleName");
            child.InnerText = certSelected.Issuer;
            newNode.AppendChild(child);
            child = doc.CreateElement("IssuerDistinguishedName");
            child.InnerText = certSelected.IssuerRDN;
            newNode.AppendChild(child);
            child = doc.CreateElement("SerialNumber");
            child.InnerText = sno;
            newNode.AppendChild(child);
            child = doc.CreateElement("SubjectSimpleName");
            // Example: subject "C=HU, CN=Signer, O=Org" gives "CN=Signer". Without CN the cut
            // starts at 0, and without a following comma the rest is kept.
            int startPos = certSelected.Subject.IndexOf("CN");
            string simpl = certSelected.Subject.Substring(startPos > 0 ? startPos : 0);
            startPos = simpl.IndexOf(',');
            simpl = simpl.Substring(0, startPos > 0 ? startPos : simpl.Length);
            child.InnerText = simpl;
            newNode.AppendChild(child);
            child = doc.CreateElement("SubjectDistinguishedName");
            child.InnerText = certSelected.Subject;
            newNode.AppendChild(child);
            found = true;
        }

        /// <summary>
        /// Produces an enveloped XAdES-BES 1.4.1 signature using SHA-256 and canonical XML 1.1, and
        /// returns the signed XML as UTF-8 bytes. It returns null with no error when no certificate
        /// matches, and null with error set for other library failures. Exceptions whose message
        /// names SBCryptoProvWin32 are not caught here and reach the caller.
        /// </summary>
        internal static byte[] Sign(CertificateIdentifier certID, byte[] document, out string error, bool fromFile = false)
        {
            error = string.Empty;
            using (var signer = new Xadessigner())
            {
                Logger.WriteLog("Az aláíró API inicializálása.");
                signer.RuntimeLicense = rtl;
                signer.NewSignature.SignatureType = XMLSignatureTypes.cxstEnveloped;
                signer.NewSignature.CanonicalizationMethod = XMLCanonicalizationMethods.cxcmCanon_v1_1;
                signer.NewSignature.HashAlgorithm = "SHA256";
                using (MemoryStream ms = new MemoryStream(document))
                {
                    signer.InputStream = ms;
                    // Rewinds so the signer reads from the first byte.
                    signer.InputStream.Position = 0;
                    Certificate cert = null;
                    using (var certStore = new Certificatestorage())
                    {
                        certStore.RuntimeLicense = rtl;
                        try
                        {
                            Logger.WriteLog("A tanúsítvány keresése.");
                            // On a match the store is left open until the finally below closes it.
                            FindCertificate(certID, ref cert, certStore);
                            if (cert == null)
                            {
                                Logger.WriteLog("Cert not found, sought cert serial: " + certID.SerialNumber + ", issuer: " + certID.IssuerSimpleName);
                                return null;
                            }
                            Logger.WriteLog("A tanúsítvány beállítása.");
                            signer.Config("KeyName=");
                            signer.Config("IncludeKey=true");
                            var manager = new Certificatemanager();
                            // With a PIN, the certificate goes through a certificate manager
                            // configured with SignaturePIN, and the manager's certificate is used
                            // for signing; without one, the found certificate is used as is.
                            if (!string.IsNullOrEmpty(certID.CertPIN))
                            {
                                manager.RuntimeLicense = rtl;
                                manager.Certificate = cert;
                                manager.Config("SignaturePIN=" + certID.CertPIN);
                                signer.SigningCertificate = manager.Certificate;
                            }
                            else
                                signer.SigningCertificate = cert;

                            //the xades config
                            signer.NewSignature.XAdESVersion = XAdESVersions.xav141;
                            signer.NewSignature.XAdESForm = XAdESForms.xafBES;
                            Logger.WriteLog("Az XML node beállítása.");
                            // The empty URI with TargetXMLElement selects the
                            // FIRBejelentesKontener element, and the enveloped transform applies
                            // to it. The ID must match the DataObjectFormatObjectReference
                            // configured below.
                            XMLReference reference = new XMLReference() { HashAlgorithm = "SHA256", ID = "reference-id-1", URI = string.Empty, TargetXMLElement = "FIRBejelentesKontener", UseEnvelopedSignatureTransform = true };
                            Logger.WriteLog("Az aláírás referenciák beállítása.");
                            signer.References.Add(reference);
                            signer.Config("DataObjectFormatObjectReference=#reference-id-1");
                            signer.Config("DataObjectFormatDescription=description");
                            signer.Config("DataObjectFormatMimeType=text/xml");

                            // The signer writes into this stream, whose bytes are returned once
                            // Sign completes.
                            using (MemoryStream stream = new MemoryStream())
                            {
                                signer.OutputStream = stream;
                                signer.Encoding = "utf-8";
                                Logger.WriteLog("Az előkészített és beállított paraméterekkel az API hívása.");
                                signer.Sign();
                                Logger.WriteLog("Az aláírás létrejött.");
                                return stream.ToArray();
                            }
                        }
                        catch (Exception ex) when (!ex.Message.Contains("SBCryptoProvWin32"))
                        {
                            // After logging, execution falls through to return null with this
                            // error text set.
                            error = "Hiba az aláírás közben: " + ex.Message;
                            Logger.WriteLog(error);
                        }
                        finally
                        {
                            if (certStore.Opened)
                                certStore.Close(false);
                            Logger.WriteLog("Az aláíráshoz használt tanúsítványtár lezárva.");
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the local MY store read-only and returns the first certificate whose hex serial
        /// equals the requested one after trimming, removing spaces and upper-casing, so " 0a ff"
        /// matches "0AFF". The result is also written through cert. The store is closed here only
        /// when nothing matched, and a failure to open it propagates to Sign.
        /// </summary>
        private static Certificate FindCertificate(CertificateIdentifier certID, ref Certificate cert, Certificatestorage certStore)
        {
            try
            {
                certStore.Open(@"system://localhost/?store=MY&readonly=1");
                for (int i = 0; i < certStore.Certificates.Count; i++)
                {
                    if (GetHexaSNo(certStore.Certificates[i].SerialNumber).Equals(certID.SerialNumber.Trim().Replace(" ", string.Empty).ToUpper()))
                    {
                        cert = certStore.Certificates[i];
                        Logger.WriteLog("A " + certID.SerialNumber + " számú tanúsítvány megtalálva.");
                        break;
                    }
                }
            }
            finally
            {
                if (cert == null && certStore.Opened)
                    certStore.Close(false);
            }
            return cert;
        }
    }
}
