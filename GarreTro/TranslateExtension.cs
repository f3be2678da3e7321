/*
 * Supplies XAML text by looking up the Text key in one shared resource set, using the device
 * culture on iOS and Android.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

using Xamarin.Forms.Xaml;
using Xamarin.Forms;

using GarreTro.Core;
using GarreTro.Core.Services;

namespace GarreTro
{
	//http://developer.xamarin.com/guides/xamarin-forms/xaml/xamarin-forms-special-markup/
	[ContentProperty("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		/// <summary>
		/// Stays null on other platforms, and ResourceManager then uses the current UI culture.
		/// </summary>
		private readonly CultureInfo ci;

		private const string ResourceId = "GarreTro.Core.Resx.AppResources";

		/// <summary>
		/// Lazy builds a single manager on the first lookup, and every instance shares it.
		/// </summary>
		static readonly Lazy<ResourceManager> ResMgr =
			new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(Config).GetTypeInfo().Assembly));

		public TranslateExtension()
		{
			if (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android)
			{
				ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
			}
		}

		public string Text { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			if (Text == null)
			{
				return "";
			}
			var translation = ResMgr.Value.GetString(Text, ci);

			if (translation == null)
			{
				translation = Text; // returns the key, which gets displayed for missing translations
			}
			return translation;
		}
	}
}
