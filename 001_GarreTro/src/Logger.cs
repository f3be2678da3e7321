namespace GarreTro
{
    public class Logger
    {
        public void Log(string message, string tag = "LOG") {

        }


        public void LogError(string message, string tag = "ERROR")
        {

        }

        public void LogWarning(string message, string tag = "WARNING")
        {

        }
    }
}
