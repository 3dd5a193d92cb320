namespace PAdESClientSideSigner.Logger;

public enum LogLevel
{
    ERROR,
    WARNING,
    INFO
}
