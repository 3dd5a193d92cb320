/*
 * Hash algorithm identifiers: None is zero and each algorithm carries its own fixed numeric code.
 */
namespace PAdESClientSideSigner
{
    public enum HashAlgorithmEnum
    {
        None = 0,
        SHA1 = 28929,
        SHA224 = 28935,
        SHA256 = 28932,
        SHA384 = 28933,
        SHA512 = 28934,
        MD5 = 28930,
        Ripemd160 = 28937,
        Whirlpool = 28941
    }
}
