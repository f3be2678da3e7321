/*
 * Code-behind for a page whose markup shows one welcome label.
 */
namespace GarreTro {
	using Xamarin.Forms;
	
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class HostPage : global::Xamarin.Forms.ContentPage {
		
		public HostPage() {
			// Builds the stacked label from the compiled markup.
			this.InitializeComponent();
		}
	}
}
