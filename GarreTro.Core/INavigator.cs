using ReactiveUI;
using System.Reactive;

namespace GarreTro.Core
{
    /// <summary>
    /// Navigation through a command that takes the page view model to show.
    /// </summary>
    public interface INavigator
    {
        ReactiveCommand<IPageViewModel, Unit> SetView { get; }
    }
}
