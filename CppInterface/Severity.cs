namespace CppInterface
{
    /// <summary>
    /// Severity of a log line, lowest first. The plug-ins write Debug and Error for the same levels.
    /// </summary>
    public enum Severity
    {
        DEBUG,
        LOW,
        INFO,
        NOTIFICATION,
        WARNING,
        FAILURE,
        FATAL,
        CRITICAL,
        Debug = DEBUG,
        Error = FAILURE,
    }
}
