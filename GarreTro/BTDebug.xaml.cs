/*
 * Shows a debug view model on a Xamarin.Forms page: output label, input entry, two command buttons
 * and a device list. Bindings are made in OnAppearing and gathered in one CompositeDisposable,
 * which OnDisappearing empties so each visit starts fresh. The ViewModel is kept in a bindable
 * property, and the untyped IViewFor property casts through it.
 */
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GarreTro.Core.ViewModels;
using Plugin.BLE.Abstractions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Plugin.BLE.Abstractions.Exceptions;
using System.Reactive.Disposables;

namespace GarreTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BLEDebugger : ContentPage, IViewFor<BTDebugViewModel>, IActivatableView
    {
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel), typeof(BTDebugViewModel), typeof(BLEDebugger), null, BindingMode.OneWay, null, null, null, null);
        public BLEDebugger(BTDebugViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
        }

        /// <summary>
        /// Clear, not Dispose, is used on this, so it stays usable and the next OnAppearing can add
        /// bindings again.
        /// </summary>
        readonly CompositeDisposable bindingsDisopsable = new CompositeDisposable();

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Two-way bindings are made here, so edits in the view flow back to the view model.
            this.Bind(ViewModel, vm => vm.OutputText, v => v.lblResults.Text).DisposeWith(bindingsDisopsable);
            this.Bind(ViewModel, vm => vm.InputText, v => v.txtInput.Text).DisposeWith(bindingsDisopsable);
            this.BindCommand(ViewModel, vm => vm.Do, v => v.btnDo).DisposeWith(bindingsDisopsable);
            this.BindCommand(ViewModel, vm => vm.Reset, v => v.btnReset).DisposeWith(bindingsDisopsable);
            this.Bind(ViewModel, vm => vm.SelectedItem, v => v.lstDevices.SelectedItem).DisposeWith(bindingsDisopsable);
            // ItemsSource only flows from the view model, so a one-way bind suffices.
            this.OneWayBind(ViewModel, vm => vm.Devices, v => v.lstDevices.ItemsSource).DisposeWith(bindingsDisopsable);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Disposes every binding and removes it, so reappearing does not stack duplicate
            // bindings.
            bindingsDisopsable.Clear();
        }


        #region IViewFor implementation

        public BTDebugViewModel ViewModel
        {
            get { return (BTDebugViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type makes this cast throw InvalidCastException.
            set { ViewModel = (BTDebugViewModel)value; }
        }

        #endregion
    }
}
