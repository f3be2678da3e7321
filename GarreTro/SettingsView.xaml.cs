/*
 * Settings page that two-way binds four alarm switches to a SettingsViewModel only while the page
 * is visible. OnAppearing creates the bindings and collects them in a shared CompositeDisposable,
 * and OnDisappearing disposes them, so each appearance starts with exactly one set. The view model
 * lives in a bindable property, and the untyped IViewFor.ViewModel casts through to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReactiveUI;
using System.Reactive.Disposables;
using Plugin.Settings;
using GarreTro.Core.ViewModels;

namespace GarreTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// View for SettingsViewModel
    /// </summary>
    public partial class SettingsView : ContentPage, IViewFor<SettingsViewModel>
    {
        /// <summary>
        /// Clear disposes the held bindings but keeps the container usable for the next appearance,
        /// which Dispose would not.
        /// </summary>
        private readonly CompositeDisposable bindingsDisopsable = new CompositeDisposable();

        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create("ViewModel", typeof(SettingsViewModel), typeof(SettingsView), default(SettingsViewModel), BindingMode.OneWay);

        /// <summary>
        /// Constructor for SettingsView
        /// </summary>
        /// <param name="viewModel"></param>
        public SettingsView(SettingsViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;
            BindingContext = ViewModel;
            Title = Core.Resx.AppResources.SettingsViewTitle;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // ViewModel has a public setter and may have changed since construction, so the
            // context is refreshed here.
            BindingContext = ViewModel;
            // Bind is two-way, so toggling a switch writes back into the view model property.
            this.Bind(ViewModel, vm => vm.UsePreAlarm, v => v.cPreAlarm.IsToggled).DisposeWith(bindingsDisopsable);
            this.Bind(ViewModel, vm => vm.UseHighAlarm, v => v.cHighAlarm.IsToggled).DisposeWith(bindingsDisopsable);
            this.Bind(ViewModel, vm => vm.UseSoundAlarm, v => v.cSoundAlarm.IsToggled).DisposeWith(bindingsDisopsable);
            this.Bind(ViewModel, vm => vm.UseTWAAlarm, v => v.cTWAAlarm.IsToggled).DisposeWith(bindingsDisopsable);
            
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Without this, every later OnAppearing would stack another set of bindings on the
            // same switches.
            bindingsDisopsable.Clear();
        }

        /// <summary>
        /// ViewModel for SettingsView
        /// </summary>
        public SettingsViewModel ViewModel
        {
            get { return (SettingsViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Assigning a non-null object that is not a SettingsViewModel throws InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel { get { return ViewModel; } set { ViewModel = (SettingsViewModel)value; } }
        }
}
