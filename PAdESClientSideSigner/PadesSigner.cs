/*
 * Signs a PDF with SecureBlackbox's Pdfsigner at the LTV level, using a certificate found by
 * serial number in the local certificate stores. The timestamp is obtained through the component's
 * virtual timestamp server: during Sign the component raises a TimestampRequest notification, and
 * the handler passes the hash to MelvolinTsaClient and feeds the returned token back. The
 * constructor stores the settings and turns the configured serial into bytes. SignData then finds
 * the certificate, configures the signer, optionally adds a visible widget and signs. signerLog
 * collects progress across all calls on an instance, m_isTimestamped records the timestamp
 * outcome, and the static ThrowedException carries the handler's exception back to SignData.
 * Separate listing methods enumerate the usable certificates for a caller to choose from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PAdESClientSideSigner.Exceptions;
using PAdESClientSideSigner.Model;
using SecureBlackbox = nsoftware.SecureBlackbox;

namespace PAdESClientSideSigner
{
  public sealed class PadesSigner
  {
    
    /// <summary>
    /// Static, so it is shared by every instance. It is cleared before Sign, set by the
    /// notification handler on failure, and read in SignData's catch block.
    /// </summary>
    static Exception ThrowedException = null;

    /// <summary>
    /// Combined with m_timeStampTestserver in signer_OnNotification to choose the TSA type.
    /// </summary>
    private bool m_timeStampTestMode;
    private bool m_timeStampTestserver;

    /// <summary>
    /// Set to true before Sign and reset to false by the handler when the timestamp request fails.
    /// </summary>
    private bool m_isTimestamped;
    private bool m_hasError;

    private string m_clientId = String.Empty;
    private string m_issuerName = String.Empty;
    private string m_serialNumber = String.Empty;
    private string m_storeName = String.Empty;
    private string m_tsUri = String.Empty;

    private string m_docId = String.Empty;
    private string m_docTyp = String.Empty;
    private string m_invNumber = String.Empty;

    ESignWidgetPositionEnum widgetPos;
    private int ofsetX;
    private int ofsetY;

    private string signReason = "Hitelesítés";
    private string widgetPages;

    private bool m_SaveDetailedLogInAllCases;

    private bool m_createSignedDocument;
    private bool m_IgnoreTimestampFailure;

    private StringBuilder signerLog;
    private StringBuilder certErrLog;

    /// <summary>
    /// The configured serial as bytes, compared byte by byte with each store certificate's serial.
    /// </summary>
    private byte[] sNoBytes;
    public bool checkCrl { get; set; } = true;
    public bool checkOcsp { get; set; } = true;
    private bool m_IgnoreChainValidationErrors;

    #region ConfigVars
    /// <summary>
    /// Used both for the global SBUtils licence in InitSB and for each component's RuntimeLicense.
    /// </summary>
    readonly string m_sbbrtl = "YOUR_SECUREBLACKBOX_RUNTIME_LICENSE";

    #endregion

    /// <summary>Konstruktor
    /// </summary>
    /// <param name="cid">Client ID</param>
    /// <param name="ignTSFailulre">Időbélyegzés hibájának kezelés</param>
    public PadesSigner(string cid, bool tSTestServer, bool tSTestMode, bool ignTSFailulre, bool createSignedDocument, string dguid, string dcid, string dctp, string isn, string sno, string storename, string url)
    {
      try
      {
        InitSB();
        if (signerLog == null)
          signerLog = new StringBuilder();
        m_timeStampTestMode = tSTestMode;
        m_IgnoreTimestampFailure = ignTSFailulre;
        m_createSignedDocument = createSignedDocument;
        m_timeStampTestserver = tSTestServer;
        m_issuerName = isn;
        m_serialNumber = sno;
        // Must run after signerLog exists, because invalid serial characters are logged into it; a
        // null sno fails here and is wrapped above.
        sNoBytes = GetSerialFromString();
        m_clientId = cid;

        m_docId = dcid;
        m_docTyp = dctp;
        m_invNumber = dguid;
        m_storeName = storename;
        m_IgnoreChainValidationErrors = false;
        this.m_tsUri = url;

      }
      catch (Exception ex)
      {
        throw new InvoiceCreatorPadesException(ex.Message);
      }


    }

    #region ParamsforVisibleSign
    /// <summary>Elhelyezkedés oldalon belül X irányban
    /// </summary>
    public int OfsetX { get => ofsetX; set => ofsetX = value; }
    public int OfsetY { get => ofsetY; set => ofsetY = value; }
    public string SignReason { get => signReason; set => signReason = value; }
    public string WidgetPages { get => widgetPages; set => widgetPages = value; }
    public ESignWidgetPositionEnum WidgetPos { get => widgetPos; set => widgetPos = value; }
    #endregion

    /// <summary>
    /// Returns the createSignedDocument constructor flag, not whether SignData succeeded.
    /// </summary>
    public bool IsSigned
    {
      get { return m_createSignedDocument; }
    }
    public bool IsTimestamped
    {
      get { return m_isTimestamped; }
    }

    public bool HasError
    {
      get
      {
        return this.m_hasError;
      }
      private set
      {
        this.m_hasError = value;
      }
    }
    public bool SaveDetailedLogInAllCases { get => m_SaveDetailedLogInAllCases; set => m_SaveDetailedLogInAllCases = value; }

    /// <summary>
    /// The text grows across every SignData call on the same instance.
    /// </summary>
    public string GetSignerLog { get => signerLog.ToString(); }
    

    /// <summary>Aláírás + időbélyegzés
    /// </summary>
    /// <param name="n">Kreált digest adatvesztesége miatt kiegészítendő byte-ok száma</param>
    /// <param name="data">Az aláírandó PDF dokumentum</param>
    /// <returns>Az aláírt dokumentum</returns>
    public byte[] SignData(int n, byte[] data, ref int signatureIndex, string pn, bool isVisible = false)
    {
      byte[] signedData;
      int cpIndex = 1;
      if (signatureIndex < 0)
        signatureIndex = 0;
      signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + ": Az aláírás inicializálása.");
      using (SecureBlackbox.Pdfsigner signer = new SecureBlackbox.Pdfsigner())
      {
        signer.InputBytes = data; 
        signer.RuntimeLicense = m_sbbrtl;
        SecureBlackbox.Certificate cert = null;
        using (SecureBlackbox.Certificatestorage certStore = new SecureBlackbox.Certificatestorage())
        {
          signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + ": Tanúsítvány keresése.");
          certStore.RuntimeLicense = m_sbbrtl;
          System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
          stopwatch.Start();
          // Searches the stores in a fixed order and leaves certStore open when a match is found.
          // The finally block below closes it only after signing, while the certificate is still
          // in use.
          cert = FindCertificate(cert, certStore);
          stopwatch.Stop();
          var elapsedMs = stopwatch.ElapsedMilliseconds;
          if (cert == null)
          {
            signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + $": ... befejeződött {elapsedMs} ezredmásodperc alatt, a tanúsítvány nincs meg.");
            signerLog.AppendLine(certErrLog.ToString());
            throw new InvoiceCreatorPadesException(string.Format("A megadott adatokkal (kibocsájtó: {0}, sorozatszám: {1}) nem található érvényes tanúsítvány!", m_issuerName, m_serialNumber));
          }
          else
          {
            signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + $": ... megtalálva {elapsedMs} ezredmásodperc alatt");
          }
          signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + ": Aláírás paramétereinek beállítása.");
          signer.Widget.Invisible = !isVisible;
          signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + $": PAdES komponens paramétereinek beállítása, {cpIndex++}. ellenőrző pont.");
          signer.Config("UseLegacyVisualStyle=false");
          SecureBlackbox.Certificatemanager certManager = new SecureBlackbox.Certificatemanager();
          if (!String.IsNullOrEmpty(pn))
          {
            certManager.RuntimeLicense = m_sbbrtl;
            certManager.Certificate = cert;
            certManager.Config("SignaturePIN=" + pn);
            signer.SigningCertificate = certManager.Certificate;
          }
          else
          {
            signer.SigningCertificate = cert;
          }
          // Certificates with DSA keys sign with SHA1 and all others with SHA256.
          if (signer.SigningCertificate.KeyAlgorithm.Contains("id-dsa"))
            signer.NewSignature.HashAlgorithm = @"SHA1";
          else
            signer.NewSignature.HashAlgorithm = @"SHA256";

          signer.IgnoreChainValidationErrors = m_IgnoreChainValidationErrors;
          signer.NewSignature.Level = SecureBlackbox.PDFSignatureLevels.pslLTV;
          signer.RevocationCheck = SecureBlackbox.PdfsignerRevocationChecks.crcAnyOCSPOrCRL;
          signer.Widget.DateFormat = "L";
          signer.Config("DeepValidation=true");
          signer.Config("ForceCompleteChainValidation=true");
          signer.Config("IncludeRevocationInfoToAdbeAttribute=true");
          signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + $": PAdES komponens paramétereinek beállítása, {cpIndex++}. ellenőrző pont.");
          // Reserves n × 8192 extra bytes, so n = 2 gives 16384.
          signer.Config(string.Format("ExtraSpace={0}", n * 8192));
          signer.Config("AutoCollectRevocationInfo=false");
          signer.Config("IncludeKnownRevocationInfoToSignature=false");
          signer.Config("IgnoreTimestampFailure=" + (m_IgnoreTimestampFailure ? "true" : "false"));
          // No real server is contacted here. The component raises a TimestampRequest notification
          // with the hash in hex, and expects a TimestampResponse config value to be set before
          // the handler returns.
          signer.TimestampServer = "virtual://localhost?hashonly=true&includecerts=true";
          signer.OnNotification += new SecureBlackbox.Pdfsigner.OnNotificationHandler(signer_OnNotification);
          signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + $": PAdES komponens paramétereinek beállítása, {cpIndex++}. ellenőrző pont.");
          if (isVisible)
          {
            ///aláírás azonosítása
            string signName = this.signReason;
            string reason = this.signReason;
            string subject = cert.Subject;
            string subjectRdn = this.GetCertSubject(cert.SubjectRDN.Split('/'));
            ///aláírás vizuális megjelenítése
            //font mérete
            int titleFSize = 11;
            //dátum alábet.
            int dateFSize = 6;
            //számla aláírója:
            int sectiontitleFSize = 8;
            int sectiontextFSize = 7;
            ///aláírt dokumentumon a dátum elhelyezkedése
            SecureBlackbox.PDFWidgetPositionAnchors posAnc = SecureBlackbox.PDFWidgetPositionAnchors.wpaBottomLeft;
            ///aláírás háttereinek a beállításai
            SecureBlackbox.PDFWidgetBackgroundStyles bgStyle = SecureBlackbox.PDFWidgetBackgroundStyles.pwbsDefault;
            // Bottom-left is the default anchor, and any enum value without a case below keeps it.
            if (widgetPos != ESignWidgetPositionEnum.Bal_also_sarok)
            {
              switch (widgetPos)
              {
                case ESignWidgetPositionEnum.Bal_felso_sarok:
                  posAnc = SecureBlackbox.PDFWidgetPositionAnchors.wpaTopLeft;
                  break;
                case ESignWidgetPositionEnum.Jobb_also_sarok:
                  posAnc = SecureBlackbox.PDFWidgetPositionAnchors.wpaBottomRight;
                  break;
                case ESignWidgetPositionEnum.Jobb_felso_sarok:
                  posAnc = SecureBlackbox.PDFWidgetPositionAnchors.wpaTopRight;
                  break;
              }
            }
            ///aláírás azonosítójának a beállítása
            signer.NewSignature.SignatureName = signName;
            ///aláírt documentum tulajdonosa
            signer.NewSignature.AuthorName = subject;
            signer.NewSignature.Reason = reason;
            ///aláírás kiírt tartalma
            signer.Widget.SignerInfo = subjectRdn;
            ///meghatározza, hogy a látható aláírás a megadott érték szerinti távolságról hol helyezkedjen el
            signer.NewSignature.OffsetX = ofsetX;
            ///meghatározza, hogy a látható aláírás a megadott érték szerinti távolságról hol helyezkedjen el
            signer.NewSignature.OffsetY = ofsetY;
            signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + $": PAdES komponens paramétereinek beállítása, {cpIndex++}. ellenőrző pont.");
            ///aláírt dokumenban a az  aláírás látható részének engedélyezése
            signer.Widget.ShowVisualStatus = true;
            ///aláírás oldalpozicóinak beállítása
            signer.Widget.PagesToPlaceOn = widgetPages;
            ///aláírt dokumenban az  aláírás elhelyezkedése
            signer.Widget.PositionAnchor = posAnc;
            ///aláírt dokumenban az  aláírás panelgörbülete ill. a panel grafikai kialakítása:
            signer.Widget.BackgroundStyle = bgStyle;
            signer.Config(string.Format("TitleFontSize={0}", titleFSize));
            signer.Config(string.Format("DateFontSize={0}", dateFSize));
            signer.Config(string.Format("SectionTitleFontSize={0}", sectiontitleFSize));
            signer.Config(string.Format("SectionTextFontSize={0}", sectiontextFSize));
            //Dinamikus aláírás panel szélesség beállítása, a legutóbbi használt fontméret szerint 
            double widthL = String.IsNullOrEmpty(signer.NewSignature.AuthorName) ? 18 * titleFSize * 0.65 : signer.NewSignature.AuthorName.Length * titleFSize * 0.65;
            signer.NewSignature.Width = Convert.ToInt32(widthL);
            // Enlarges the component's current height by 30%, truncating the fraction.
            signer.NewSignature.Height = (int)(signer.NewSignature.Height * 1.30);
          }
          signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + $": PAdES komponens paramétereinek beállítása, {cpIndex++}. ellenőrző pont.");
          signer.Widget.Header = "#auto";
          try
          {
            signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + ": PDF aláírása, az SBB komponens által (aláírási lánc ellenőrzése és időbélyeg kérés is).");
            // Set before signing because the handler can only clear it. With
            // IgnoreTimestampFailure on, Sign may still succeed while this ends up false.
            m_isTimestamped = true;
            // Clears any exception left by an earlier call so that it cannot be rethrown for this
            // one.
            ThrowedException = null;
            signer.Sign();
            signedData = signer.OutputBytes;
          }
          catch (Exception ex)
          {
            this.m_hasError = true;
            // When the component reports its timestamp failure code and the handler recorded its
            // own exception, that original exception is rethrown instead of the component's
            // generic one.
            if (ex.Message.Contains("Failed to timestamp signature (error 83970)") && PadesSigner.ThrowedException != null)
              throw PadesSigner.ThrowedException;
            throw;
          }
          finally
          {
            // The validation log is appended only after an error, or on every call when
            // SaveDetailedLogInAllCases is set.
            if (m_hasError || m_SaveDetailedLogInAllCases)
            {
              signerLog.AppendLine(signer.NewSignature.ValidationLog);
            }
            if (certStore.Opened)
              certStore.Close(false);
            cert = null;
          }
        }
        signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + ": Az SBB elkészült a PDF aláírásával.");
      }
      return signedData;
    }

    /// <summary>
    /// Keeps each RDN part except those starting with "E=", one per line. For example,
    /// "CN=X/E=a/O=Y" gives the lines "CN=X" and "O=Y".
    /// </summary>
    private string GetCertSubject(string[] vs)
    {
      StringBuilder sb = new StringBuilder();
      foreach (string item in vs)
      {
        if (!item.StartsWith("E="))
          sb.AppendLine(item);
      }
      return sb.ToString();
    }



    /// <summary>
    /// Dumps at most three levels: the exception, its inner exception and that one's inner
    /// exception. Deeper levels are not shown.
    /// </summary>
    public static string DumpException(Exception ex)
    {
      var exceptionDump = new StringBuilder();
      exceptionDump.AppendLine("--------- külső hiba adatok ---------");
      WriteExInfo(ex, exceptionDump);
      ex = ex.InnerException;
      if (ex != null)
      {
        exceptionDump.AppendLine("--------- belső hiba adatok ---------");
        WriteExInfo(ex, exceptionDump);
        exceptionDump.AppendLine("--------- legbelső hiba adatok ---------");
        if (ex.InnerException != null)
          WriteExInfo(ex.InnerException, exceptionDump);
        else
          exceptionDump.AppendLine("Nincs megjeleníthető adat");
      }
      else
        exceptionDump.AppendLine("Nincs megjeleníthető belső adat");

      return exceptionDump.ToString();
    }

    private static void WriteExInfo(Exception ex, StringBuilder exceptionDump)
    {
      exceptionDump.AppendLine("Message: " + ex.Message);
      exceptionDump.AppendLine("Exception Type: " + ex.GetType().FullName);
      exceptionDump.AppendLine("Source: " + ex.Source);
      exceptionDump.AppendLine("StrackTrace: " + ex.StackTrace);
      exceptionDump.AppendLine("TargetSite: " + ex.TargetSite);
    }

    #region private
    /// <summary>
    /// Sets the global licence key again each time an instance is constructed.
    /// </summary>
    private void InitSB()
    {
      SBUtils.__Global.SetLicenseKey(this.m_sbbrtl);
    }

    /// <summary>
    /// Pads m_serialNumber in place, so later error messages show the padded value. "1A2" becomes
    /// "01A2" and then {0x01, 0xA2}. For each pair only the first bad character is logged, and
    /// Byte.Parse then throws, which the constructor wraps.
    /// </summary>
    private byte[] GetSerialFromString()
    {
      if (m_serialNumber.Length % 2 == 1)
        m_serialNumber = "0" + m_serialNumber;
      var arr = new byte[m_serialNumber.Length % 2 == 0 ? m_serialNumber.Length / 2 : m_serialNumber.Length / 2 + 1];
      var index = 0;
      for (var i = 0; i <= m_serialNumber.Length - 2; i += 2)
      {
        var byteCharacters = new string(new[] { m_serialNumber[i], m_serialNumber[i + 1] });
        if ((m_serialNumber[i] < '0' || m_serialNumber[i] > '9') && (m_serialNumber[i] < 'A' || m_serialNumber[i] > 'F') && (m_serialNumber[i] < 'a' || m_serialNumber[i] > 'f'))
        {
          var msg = $"A konfigban lévő tanúsítvány széria száma hibás! Legalább egy érvénytelen karaktert tartalmaz, a(z) {i} pozícióban, a karakter kódja: {(Byte)m_serialNumber[i]}.";
          Console.WriteLine(msg);
          signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + msg);
        }
        else if ((m_serialNumber[i + 1] < '0' || m_serialNumber[i + 1] > '9') && (m_serialNumber[i + 1] < 'A' || m_serialNumber[i + 1] > 'F') && (m_serialNumber[i + 1] < 'a' || m_serialNumber[i + 1] > 'f'))
        {
          var msg = $"A konfigban lévő tanúsítvány széria száma hibás! Legalább egy érvénytelen karaktert tartalmaz, a(z) {i + 1} pozícióban, a karakter kódja: {(Byte)m_serialNumber[i + 1]}.";
          Console.WriteLine(msg);
          signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + msg);
        }
        var result = System.Byte.Parse(byteCharacters, System.Globalization.NumberStyles.HexNumber);
        arr[index++] = result;
      }
      return arr;
    }

    /// <summary>
    /// Eseményfigyelő az SBB komponens időbélyegzési eseményére (figyelendő a hálozati késleltetés).
    /// </summary>
    /// <param name="sender">Az esemény kezdeményezője.</param>
    /// <param name="e">Esemény paraméterek.</param>
    private void signer_OnNotification(object sender, SecureBlackbox.PdfsignerNotificationEventArgs e)
    {
      // Only TimestampRequest is handled. The hex hash in EventParam becomes bytes, is sent to the
      // service, and the token is returned to the component as hex.
      if ("TimestampRequest".Equals(e.EventID))
      {
       
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();
        try
        {
          string clientOm = String.Empty;
          // Test server plus test mode gives MELVOLINOnline, and test server alone gives
          // MELVOLINOffline. Test mode alone gives Online, and neither gives Offline. Because
          // testSrv receives the same flag, these choices always pass GenerateXMLRequest's checks.
          TsaTypeEnum tsaType = m_timeStampTestserver ? (m_timeStampTestMode ? TsaTypeEnum.MELVOLINOnline : TsaTypeEnum.MELVOLINOffline) : (m_timeStampTestMode ? TsaTypeEnum.Online : TsaTypeEnum.Offline);

          // clientOm is empty, so no <clientom> element is sent, and NET is never set, so the
          // production Online type uses the non-NET provider id.
          MelvolinTsaClient tsaClient = new MelvolinTsaClient(m_tsUri, m_clientId, "N", m_invNumber, clientOm, m_docId, m_docTyp, HashAlgorithmEnum.SHA256, tsaType);
          tsaClient.testSrv = m_timeStampTestserver;
          tsaClient.Priority = 1;
          tsaClient.IncludeProviderCertificate = true;

          byte[] dataBytes = e.EventParam.FromBase16();
          var tstResponse = tsaClient.SendCustomTSPRequest(dataBytes).ToBase16();
          ((SecureBlackbox.Pdfsigner)sender).Config("TimestampResponse=" + tstResponse);
        }
        catch (Exception ex)
        {            
            this.m_isTimestamped = false;
            // Exceptions whose message mentions SBCMS are not stored. All others are kept for
            // SignData to rethrow, and the rethrow here lets the component see that the timestamp
            // failed.
            if (!ex.Message.Contains("SBCMS"))
              ThrowedException = ex;
            throw;
        }
        finally
        {
            stopwatch.Stop();
            var elapsedMs = stopwatch.ElapsedMilliseconds;
            if (signerLog != null)
              signerLog.AppendLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + $": Az időbélyeg kérés {elapsedMs} ezredmásodpercig tartott.");
        }

      }
    }

    /// <summary>
    /// Keresés logikája: először a Felhasználónál (a Felhasználó áruházának
    /// a saját nevével megadott helyén, ha létezik ilyen), ellenőrzöm, hogy
    /// talál-e megfelelő eredményt, és azt kiválasztom; ha nem talál, akkor
    /// megnézi, hogy a gépre telepített tanúsítványok közt tet-e ilyet, s ha
    /// talál egyet, azt kiválasztom a Helyi gép nevezetű helyről; ha egyetlen
    /// helyen sincs ilyen tanúsítvány, akkor hibaüzenet.
    /// </summary>
    private SecureBlackbox.Certificate FindCertificate(SecureBlackbox.Certificate cert, SecureBlackbox.Certificatestorage certStore)
    {
      // The search order is the named store under the current user first, then the MY store in
      // each StoreLocation value in turn. Errors while opening a store are swallowed, and the
      // search continues.
      certErrLog = new StringBuilder();

      if (!String.IsNullOrEmpty(m_storeName))
      {
        try
        {
          signerLog.AppendLine("... currentuser helyen");
          certStore.Open("system://currentuser@localhost/?store=" + m_storeName.ToUpper() + "&readonly=1");
          cert = GetCerificate(cert, certStore);
        }
        catch
        {
          if (certStore.Opened)
            certStore.Close(false);
      }
      }
      if (cert == null)
      {
        if (certStore.Opened)
          certStore.Close(false);
        foreach (var item in Enum.GetValues(typeof(System.Security.Cryptography.X509Certificates.StoreLocation)))
        {
          signerLog.AppendLine("... " + item.ToString().ToUpper() + " helyen");
          try
          {
            string str = item.ToString().ToLower();
            certStore.Open("system://" + str + "@localhost/?store=MY&readonly=1");
            cert = GetCerificate(cert, certStore);
            if (cert == null)
              certStore.Close(false);
            else
            {
              // Leaves the store open, because the certificate found belongs to it.
              break;
            }
          }
          catch
          {
          }
        }
      }
      return cert;
    }

    /// <summary>
    /// Returns the first certificate whose serial matches and which has not expired. If none
    /// matches, the passed-in value is returned unchanged.
    /// </summary>
    private SecureBlackbox.Certificate GetCerificate(SecureBlackbox.Certificate cert, SecureBlackbox.Certificatestorage certStore)
    {
      for (int i = 0; i < certStore.Certificates.Count; i++)
      {
        if (this.CertSerialIsMatch(certStore.Certificates[i].SerialNumber) && IsValid(certStore.Certificates[i].ValidTo))
        {
          cert = certStore.Certificates[i];
          break;
        }
      }

      return cert;
    }

    /// <summary>
    /// Checks only the end date, parsed from text with DateTime.Parse under the current culture;
    /// text that cannot be parsed throws.
    /// </summary>
    private bool IsValid(string toDate)
    {
      return (DateTime.Compare(DateTime.Parse(toDate), System.DateTime.Now) > 0);
    }

    /// <summary>
    /// Byte-exact comparison, so a configured "00A1" does not match a certificate serial of {0xA1}.
    /// </summary>
    private bool CertSerialIsMatch(byte[] serialNumber)
    {
      return serialNumber.SequenceEqual(sNoBytes);
    }

    /// <summary>
    /// Listázza a felhasználó USB tokenjén lévő saját tanúsítványokat
    /// </summary>
    /// <returns></returns>
    public string ListAllUSBCert(ref string error)
    {
      var certList = ListAllCert(ref error);
      if (certList.Count > 0)
      {
        StringBuilder builder = new StringBuilder();
        foreach (var item in certList)
        {
          builder.Append(item.Serialize(","));
        }
        var result = builder.ToString();
        return result;
      }
      return string.Empty;
    }

    /// <summary>
    /// Listázza a felhasználó USB tokenjén lévő megadott szériaszámú tanúsítványokat
    /// </summary>
    /// <param name="error"></param>
    /// <param name="regNoList">A listázandó szériaszámok</param>
    /// <returns></returns>
    public string SelectCertToSign(ref string error, string[] regNoList)
    {
      // Compares against GetHexaSNo's upper-case two-digit hex, so regNoList entries must use that
      // same form to match.
      var certList = ListAllCert(ref error).Where(x => regNoList.Contains(x.SerialNumber));
      if (certList.Count() > 0)
      {
        StringBuilder builder = new StringBuilder();
        foreach (var item in certList)
        {
          builder.Append(item.Serialize(","));
        }
        var result = builder.ToString();
        return result;
      }
      return string.Empty;
    }

    /// <summary>
    /// Listázza a felhasználó USB tokenjén lévő aktuális tanúsítványokat.
    /// </summary>
    /// <returns></returns>
    public List<MELVOLINCert> ListAllCert(ref string error)
    {
      List<MELVOLINCert> certList = new List<MELVOLINCert>();
      using (SecureBlackbox.Certificatestorage certStore = new SecureBlackbox.Certificatestorage())
      {
        certStore.RuntimeLicense = m_sbbrtl;
        try
        {          
          certStore.Open("system://localhost/?store=MY&readonly=1");
          foreach (SecureBlackbox.Certificate cert in certStore.Certificates)
          {
            if (cert.PrivateKeyExists && IsValid(cert.ValidTo) && cert.KeyUsage != 0x401 && cert.KeyUsage != 0x1004)
            {
              MELVOLINCert c = new MELVOLINCert()
              {
                StoreName = "Saját",
                StoreType = "Aktuális felhasználó",
                IssuerSimpleName = cert.Issuer,
                IssuerDistinguishedName = cert.IssuerRDN,
                SubjectSimpleName =cert.Subject,
                SubjectDistinguishedName = cert.SubjectRDN,
                SerialNumber = GetHexaSNo(cert.SerialNumber),
                ToDate = cert.ValidTo,
                FromDate = cert.ValidFrom
              };
              certList.Add(c);
            }
          }
        }
        catch (Exception e)
        {
          error = e.Message;
          if(e.Message.Contains("PKCS#11 provider DLL"))
          {
            return certList;
          }
          throw e;
        }
        finally
        {
          if (certStore.Opened)
            certStore.Close(false);
        }
      }
      return certList;
    }

    /// <summary>
    /// Two upper-case hex digits per byte, so {0x0A, 0xFF} becomes "0AFF".
    /// </summary>
    private string GetHexaSNo(byte[] serialNumber)
    {
      string sNo = String.Empty;
      foreach (var b in serialNumber)
      {
        sNo += b.ToString("X2");
      }
      return sNo;
    }

    #endregion
    /// <summary>
    /// Forces a blocking garbage collection; no field of the instance is cleared.
    /// </summary>
    public void Dispose()
    {
      GC.Collect();
      GC.GetTotalMemory(true);
    }

  }

}
