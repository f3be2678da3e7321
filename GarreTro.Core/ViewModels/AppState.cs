namespace GarreTro.Core.ViewModels
{
    /// <summary>
    /// Screens the app can show: overview, detail, Bluetooth debug and settings.
    /// </summary>
    public enum AppState
    {
        Overview,
        Detail,
        BTDebug,
        Settings
    }
}
