namespace PAdESClientSideSigner;

public static class HexStringConverter
{
}
