using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReactiveUI;
using GarreTro.Core.ViewModels;
using GarreTro.Core.Models;
namespace GarreTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SensorOverview : ContentPage, IViewFor<OverviewViewModel>
	{
		private List<CarbonSensor> sensors_altitudeOrder;
	}
}
