/*
 * Shows an OverviewViewModel's device list and scan command on a Xamarin.Forms page through
 * ReactiveUI bindings. The constructor stores the view model in a bindable property. Bindings are
 * made each time the page appears and kept in one CompositeDisposable, which is emptied when it
 * disappears, so repeated appear and disappear cycles don't pile up bindings.
 */
using System.Reactive.Disposables;
using GarreTro.Core.ViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GarreTro
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : ContentPage, IViewFor<OverviewViewModel>, IActivatableView
	{
		readonly CompositeDisposable bindingsDisopsable = new CompositeDisposable();
		public static readonly BindableProperty ViewModelProperty=
			BindableProperty.Create(nameof(ViewModel), typeof(OverviewViewModel), typeof(MainPage), null, BindingMode.OneWay);

		public OverviewViewModel ViewModel
		{
			get { return (OverviewViewModel)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}

		object IViewFor.ViewModel
		{
			get { return ViewModel; }
			// A value of any other type throws InvalidCastException here, while null passes
			// through.
			set { ViewModel = (OverviewViewModel)value; }
		}

        public MainPage(OverviewViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
        }
        

        
        protected override void OnAppearing()
        {
            base.OnAppearing();
			this.OneWayBind(ViewModel, vm => vm.Devices, v => v.lstDevices.ItemsSource)
            	.DisposeWith(bindingsDisopsable);
			
			// This is a two-way binding, so picking a row in the list also writes SelectedItem
			// back to the view model.
			this.Bind(ViewModel, vm => vm.SelectedItem, v => v.lstDevices.SelectedItem)
				.DisposeWith(bindingsDisopsable);
			
			this.BindCommand(ViewModel, vm => vm.Scan, v => v.btnScan)
				.DisposeWith(bindingsDisopsable);
        }
		
		protected override void OnDisappearing()
		{
		    base.OnDisappearing();
		    // Clear disposes the current bindings but leaves the composite usable for the next
		    // OnAppearing. Dispose would instead make later additions dispose at once.
		    bindingsDisopsable.Clear();
		}

        private void SetupOld()
        {
        }
		

        public class MasterPageItem
        {
            public string Title { get; set; }

            public string IconSource { get; set; }

            public string TargetType { get; set; }
        }
    }
}
