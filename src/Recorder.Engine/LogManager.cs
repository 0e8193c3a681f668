namespace RecorderEngine.Maintenance
{
    /// <summary>
    /// Writes the library's log messages to standard error.
    /// </summary>
    public class LogManager
    {
        public static LogManager Instance { get; } = new();

        public void LogMessage(string level, string message)
        {
            // The round-trip "O" format keeps the local offset in each timestamp.
            Console.Error.WriteLine($"{DateTime.Now:O} {level}: {message}");
        }
    }
}
