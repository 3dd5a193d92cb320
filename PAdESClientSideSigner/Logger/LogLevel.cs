/*
 * Log severity levels, ordered from ERROR at zero to INFO at two.
 */
namespace PAdESClientSideSigner.Logger
{
    public enum LogLevel
    {
        ERROR = 0,
        WARNING = 1,
        INFO = 2
    }
}
