using System.Globalization;
namespace GarreTro.Core.Services
{

    /// <summary>
    /// Gets and sets the app's CultureInfo for localization.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
