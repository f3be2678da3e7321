/*
 * Drives page navigation. Initialize must run first to create the navigation stack; then SetView
 * or Navigate picks a page from the view model's state.
 */
using GarreTro.Core;
using GarreTro.Core.ViewModels;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GarreTro
{
	public class Navigator : ReactiveObject, INavigator
	{
		public NavigationPage Nav { get; private set; }

		public Navigator ()
		{
			// Wraps Navigate so callers can run navigation as a command.
			SetView = ReactiveCommand.CreateFromTask<IPageViewModel> (Navigate);
		}

		public void Initialize (ContentPage page)
		{
			Nav = new NavigationPage (page);
		}

		public ReactiveCommand<IPageViewModel, Unit> SetView { get; private set; }

		public async Task Navigate (IPageViewModel viewModel)
		{
			if (viewModel.State == AppState.BTDebug) {
				var view = new BLEDebugger ((BTDebugViewModel)viewModel);

				// Pops the current page before pushing, so the new view replaces it rather than
				// stacking.
				await Nav.PopAsync ();
				await Nav.PushAsync (view);
			} else if (viewModel.State == AppState.Overview) {
				var vm = (OverviewViewModel)viewModel;
				Page view = new SensorOverview (vm);
				await Nav.PopAsync ();
				await Nav.PushAsync (view);
			} else if (viewModel.State == AppState.Settings) {
				var vm = (SettingsViewModel)viewModel;
				Page view = new SettingsView (vm);
				// Settings is pushed without popping, so going back returns to the previous page.
				await Nav.PushAsync (view);
			}
		}
	}
}
