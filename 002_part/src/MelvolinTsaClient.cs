using System;

// ReSharper disable RedundantAssignment
// ReSharper disable UseObjectOrCollectionInitializer
// ReSharper disable LocalizableElement

namespace PAdESClientSideSigner;

internal sealed class MelvolinTsaClient
{
    public string Url { get; }
    public string RegId { get; }
    public string ClientOM { get; }
    public string Provider { get; }
    public string InvoiceNumber { get; }
    public string DocumentumID { get; }
    public string DocumentationType { get; }

    public TsaTypeEnum Type { get; }

    public HashAlgorithmEnum hashAlgorithm { get; }

    public int Priority { get; set; }
    public bool IncludeProviderCertificate { get; set; }

    public bool ESigno { get; set; }

    public bool NET { get; set; }

    public bool testSrv { get; set; }

    public long UniqueID { get; }

    public string PolicyOID { get; }
}
