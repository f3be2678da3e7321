using GarreTro.Core.ViewModels;

namespace GarreTro.Core
{
    /// <summary>
    /// A page view model reports which AppState it represents.
    /// </summary>
    public interface IPageViewModel
    {
        AppState State { get; }
    }
}
