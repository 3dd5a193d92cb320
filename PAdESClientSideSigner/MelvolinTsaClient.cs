/*
 * Builds an XML timestamp request around a hash, sends it to a WCF service over a basic HTTP
 * binding, and returns the token decoded from the base64 reply. The constructor fixes the endpoint
 * and the identifying fields. If the URL or the client id is empty, it falls back to the built-in
 * test endpoint or the placeholder id. testSrv, NET, Priority and IncludeProviderCertificate are
 * read only when GenerateXMLRequest runs, so they must be set before SendCustomTSPRequest is
 * called. The reply text is checked for known authentication error markers before it is parsed as
 * XML.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.ServiceModel;

namespace PAdESClientSideSigner
{
  /// <summary>
  /// Az MELVOLIN TS webszolgáltatásának az adatait tartalmazó osztály.
  /// </summary>
  internal sealed class MelvolinTsaClient
  {
    #region Fields

    /// <summary>Teszt szolgáltatás elérési pontja.
    /// </summary>
    const string MelvolinTsServerTest = "http://tsa-test.example:8082";

    /// <summary>Éles szolgáltatás elérési pontja.
    /// </summary>
    const string MelvolinTsServerProduction = "http://tsa.example:8081";

    /// <summary>DebugClient.
    /// </summary>
    const string DebugClient = "YOUR_TSA_CLIENT_ID";
    #endregion

    #region Properties
    /// <summary>
    /// Base address only; "/WCFService" is appended when the channel is created.
    /// </summary>
    public string Url { get; private set; }

    /// <summary>Ügyfél azonosító.
    /// </summary>
    public string RegId { get; private set; }

    /// <summary>Ügyfél alkalmazás azonosító.
    /// </summary>
    public string ClientOM { get; private set; }

    /// <summary>Cég azonosítására szolgáló string.
    /// </summary>
    public string Provider { get; private set; }

    /// <summary>A számlaszám názvány.
    /// </summary>
    public string InvoiceNumber { get; private set; }

    /// <summary>
    /// Escaped into a &lt;DocumentumID&gt; element of the request.
    /// </summary>
    public string DocumentumID { get; private set; }

    /// <summary>
    /// Escaped into a &lt;DocumentationType&gt; element of the request.
    /// </summary>
    public string DocumentationType { get; private set; }

    /// <summary>Idobelyeg szolgaltato tipusa.
    /// </summary>
    public TsaTypeEnum Type { get; private set; }

    /// <summary>
    /// Kivonatoló algoritmus.
    /// </summary>
    public HashAlgorithmEnum hashAlgorithm { get; private set; }

    public Boolean ESigno { get; set; }

    /// <summary>
    /// Read only when testSrv is false and Type is Online; it then switches the provider id in the
    /// request to "NET".
    /// </summary>
    public Boolean NET { get; set; }

    /// <summary>Teszt szolgáltatás elérési pontja
    /// </summary>
    public bool testSrv { get; set; }

    /// <summary>Irányelv azonosítója.
    /// </summary>
    public string PolicyOID { get; private set; }
    #endregion

    public string GetHibaUzenet()
    {
      return hibaUzenet;
    }

    private string hibaUzenet;

    public void SetHibaUzenet(string value)
    {
      hibaUzenet = value;
    }


    /// <summary>
    /// Written as-is into the &lt;priority&gt; element of each request.
    /// </summary>
    public int Priority { get; set; } = 1;

    public bool IncludeProviderCertificate { get; set; } = true;

    /// <summary>
    /// Only values above zero are sent, so the default of -1 leaves the &lt;uniqueid&gt; element
    /// out.
    /// </summary>
    public long UniqueID { get; private set; } = -1;

    /// <summary>
    /// Empty or null url and clientId fall back to the constants above. All other arguments are
    /// stored exactly as given, and the hash algorithm name is later written with ToString into
    /// &lt;hashtype&gt;.
    /// </summary>
    public MelvolinTsaClient(string url, string clientId, string provider, string invoiceNumber, string clientOm, string docId, string docType, HashAlgorithmEnum hashAlg = HashAlgorithmEnum.SHA256, TsaTypeEnum type = TsaTypeEnum.Online)
    {
      Url = String.IsNullOrEmpty(url) ? MelvolinTsServerTest : url;
      RegId = String.IsNullOrEmpty(clientId) ? DebugClient : clientId;
      Provider = provider;
      ClientOM = clientOm;
      DocumentumID = docId;
      DocumentationType = docType;
      InvoiceNumber = invoiceNumber;
      Type = type;
      hashAlgorithm = hashAlg;
    }

    /// <summary>Időbélyeg kérő webszolgáltatás meghívása.
    /// </summary>
    /// <param name="HashedData">Kivonat.</param>
    /// <returns>A DER-formátumú ticket byte tömb ábrázolása</returns>
    public byte[] SendCustomTSPRequest(byte[] HashedData)
    {
      // Rejects a null hash before any channel is opened.
      if (HashedData == null)
        throw new ArgumentNullException("HashedData");
      try
      {
        using (SSLValidator.OverrideValidation(false))
        {
          // Security mode None means the request goes over plain HTTP with no transport or message
          // security.
          var binding = new BasicHttpBinding() { Security = { Mode = BasicHttpSecurityMode.None }};
          // A new channel factory and channel are built on every call, against Url plus
          // "/WCFService".
          var client = new ChannelFactory<IWCFService>(binding, new EndpointAddress(Url + "/WCFService")).CreateChannel();
          try
          {
            var request = GenerateXMLRequest(HashedData);
            // The request and the reply are both plain strings; the token is extracted by the text
            // checks below.
            string response = client?.RequestTimeStamp(request);
            if (!String.IsNullOrEmpty(response))
            {
              // The authentication failures are found by substring before any XML parsing. The IP
              // failure needs both markers to be present, while the user failure needs only its
              // own.
              if(response.Contains("ipauthentication") && response.Contains("UnknownIPAdressException"))
              {
                throw new InvalidOperationException("Unknown IP Adress Exception - MELVOLIN TimeStampServer IP authentication failed");
              }
              if (response.Contains("UnknownUserException"))
              {
                throw new InvalidOperationException("Unknown User Exception - MELVOLIN TimeStampServer User authentication failed");
              }  
              // The reply is treated as XML only when '<' appears within the first five
              // characters. Anything before it is cut off, so a reply of "  <OK>…" is parsed from
              // index 2.
              if (response.IndexOf('<') >= 0 && response.IndexOf('<') < 5)
              {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(response.Substring(response.IndexOf('<')));
                // The token is the text of /OK/rawresult. Any other root element, or an empty
                // node, leads to the exception that carries the whole reply.
                var tst = doc.SelectSingleNode("/OK/rawresult")?.InnerText;
                if (!String.IsNullOrEmpty(tst))
                {
                  return Convert.FromBase64String(tst);
                }
                else 
                {
                  throw new InvalidOperationException("Az melvolin timestamp szerver válasza OK, de nem tartalmazza az ilyenkor szükséges rawresult adatot." + Environment.NewLine + response);
                }
              }
              else 
              { throw new InvalidOperationException("Az melvolin timestamp szerver válasza hibás:" + Environment.NewLine + response); }
            }
          }
          finally
          {
            (client as IDisposable)?.Dispose();
          }
        }

      }
      catch(Exception)
      {
        throw;
      }
      // Reached only when the service returns null or an empty string.
      return null;
    }


    /// <summary>
    /// A fresh GUID goes into &lt;id&gt; on every call, so two requests for the same hash still
    /// differ. Free-text fields are escaped with SecurityElement.Escape, and the hash is sent as
    /// base64.
    /// </summary>
    private string GenerateXMLRequest(byte[] HashedData)
    {
      StringBuilder request = new StringBuilder();
      request.Append("<action name=\"RequestTimeStamp\">");
      //Id
      request.Append("<timestamprequest>");
      request.Append(String.Format("<id>{0}</id>", Guid.NewGuid().ToString()));
      //Registrationid
      if (!String.IsNullOrEmpty(RegId))
        request.Append(String.Format("<registrationid>{0}</registrationid>", System.Security.SecurityElement.Escape(RegId)));
      //Hashtype
      request.Append(String.Format("<hashtype>{0}</hashtype>", hashAlgorithm.ToString()));
      //Hashvalue
      request.Append(String.Format("<hashvalue>{0}</hashvalue>", Convert.ToBase64String(HashedData)));
      //Include provider certificate
      request.Append(String.Format("<includeprovidercertificate>{0}</includeprovidercertificate>", IncludeProviderCertificate ? "True" : "False"));
      //Prority
      request.Append(String.Format("<priority>{0}</priority>", Priority));
      request.Append(String.Format("<DocumentumID>{0}</DocumentumID>", System.Security.SecurityElement.Escape(this.DocumentumID)));
      request.Append(String.Format("<DocumentationType>{0}</DocumentationType>", System.Security.SecurityElement.Escape(this.DocumentationType)));
      if (!String.IsNullOrEmpty(ClientOM))
        request.Append(String.Format("<clientom>{0}</clientom>", System.Security.SecurityElement.Escape(ClientOM)));
      //ProviderId
      if (testSrv)
      {
        // With testSrv set, only the two MELVOLIN types are accepted. MELVOLINOnline maps to
        // provider id "NET" and MELVOLINOffline maps to the other provider id.
        if (Type != TsaTypeEnum.MELVOLINOffline && Type != TsaTypeEnum.MELVOLINOnline)
          throw new ArgumentNullException("Éles Neptunszerver esetén a TS típus csak MELVOLINOnline vagy MELVOLINOffline lehet!");
        request.Append("<providerid>" + (Type == TsaTypeEnum.MELVOLINOnline ? "NET" : "MELVOLIN") + "</providerid>");
      }
      else
      {
        // Without testSrv, only Online and Offline are accepted. The NET flag chooses the
        // provider, but only for Online.
        if (Type != TsaTypeEnum.Offline && Type != TsaTypeEnum.Online)
          throw new ArgumentNullException("Éles Neptunszerver esetén a TS típus csak Online vagy Offline lehet!");
        if (NET && Type == TsaTypeEnum.Online)
          request.Append("<providerid>NET</providerid>");
        else
          request.Append("<providerid>MELVOLIN</providerid>");
      }

      ///TSAType
      switch (Type)
      {
        // The checks above ensure that Type is one of these four cases, so a <type> element is
        // always written and repeats the enum name.
        case TsaTypeEnum.Online:
          request.Append("<type>Online</type>");
          break;
        case TsaTypeEnum.Offline:
          request.Append("<type>Offline</type>");
          break;
        case TsaTypeEnum.MELVOLINOnline:
          request.Append("<type>MELVOLINOnline</type>");
          break;
        case TsaTypeEnum.MELVOLINOffline:
          request.Append("<type>MELVOLINOffline</type>");
          break;
      }
      //Unique
      if (UniqueID > 0)
        request.Append(String.Format("<uniqueid>{0}</uniqueid>", UniqueID));
      //Policy
      if (!String.IsNullOrEmpty(PolicyOID))
        request.Append(String.Format("<policyoid>{0}</policyoid>", PolicyOID));

      // <regnumber> carries InvoiceNumber and <project> carries Provider; both are escaped.
      request.Append(String.Format("<regnumber>{0}</regnumber>", System.Security.SecurityElement.Escape(InvoiceNumber)));
      request.Append(String.Format("<project>{0}</project>", System.Security.SecurityElement.Escape(Provider)));
      request.Append("</timestamprequest>");
      request.Append("</action>");
      return request.ToString();
    }
  }
}
