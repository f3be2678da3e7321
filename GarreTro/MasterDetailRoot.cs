/*
 * Root page: a MainPage built from the overview view model is the master, and the supplied
 * navigation stack is the detail.
 */
using GarreTro.Core.ViewModels;
using Xamarin.Forms;

namespace GarreTro
{
	public class MasterDetailRoot :MasterDetailPage
	{
		MainPage mainOverview;

		public MasterDetailRoot (OverviewViewModel viewModel, NavigationPage nav)
		{
			mainOverview = new MainPage (viewModel);
			Master = mainOverview;
			Detail = nav;
		}

	}
}
