namespace GarreTro
{
    /// <summary>
    /// Writes each message with its tag to the console, the platform's log.
    /// </summary>
    public class Logger : Core.ILogger
    {
        public void Log(string message, string tag = "LOG") {
            System.Console.WriteLine(tag + ": " + message);
        }


        public void LogError(string message, string tag = "ERROR")
        {
            System.Console.WriteLine(tag + ": " + message);
        }

        public void LogWarning(string message, string tag = "WARNING")
        {
            System.Console.WriteLine(tag + ": " + message);
        }
    }
}
