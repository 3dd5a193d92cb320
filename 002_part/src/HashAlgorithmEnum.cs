namespace PAdESClientSideSigner;

public enum HashAlgorithmEnum
{
    None = 0,
    SHA1 = 0x7101,
    SHA224 = 0x7107,
    SHA256 = 0x7104,
    SHA384 = 0x7105,
    SHA512 = 0x7106,
    MD5 = 0x7102,
    Ripemd160 = 0x7109,
    Whirlpool = 0x710D
}
