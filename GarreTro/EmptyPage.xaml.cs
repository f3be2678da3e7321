/*
 * Code-behind for a page whose markup shows only the label "Empty".
 */
namespace GarreTro {
	using Xamarin.Forms;
	
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class EmptyPage : global::Xamarin.Forms.ContentPage {
		
		public EmptyPage() {
			// Builds the page content from the compiled markup.
			this.InitializeComponent();
		}
	}
}
