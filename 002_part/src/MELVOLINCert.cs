using System.Security.Cryptography.X509Certificates;

namespace PAdESClientSideSigner.Model;

public sealed class MELVOLINCert
{
    // Store related
    public string StoreName { get; set; } = null!;

    public string StoreType { get; set; } = null!; // USB or microsoft store

    // Simple cert properties

    public string ToDate { get; set; } = null!;

    public string FromDate { get; set; } = null!;

    public string SubjectSimpleName { get; set; } = null!;

    public string SubjectDistinguishedName { get; set; } = null!;

    public string SerialNumber { get; set; } = null!;

    public string IssuerDistinguishedName { get; set; } = null!;

    public string IssuerSimpleName { get; set; } = null!;
}
