/*
 * TSA type codes: zero is Unknown, and values one to four name the other types.
 */
namespace PAdESClientSideSigner
{
    public enum TsaTypeEnum
    {
        Unknown = 0,
        Online = 1,
        Offline = 2,
        MELVOLINOnline = 3,
        MELVOLINOffline = 4
    }
}
