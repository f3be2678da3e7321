/*
 * Logging contract with message levels and optional tag.
 */
namespace GarreTro.Core
{
    public interface ILogger
    {
        void Log(string message, string tag = "LOG");
        void LogError(string message, string tag = "ERROR");
        void LogWarning(string message, string tag = "WARNING");
    }
}
