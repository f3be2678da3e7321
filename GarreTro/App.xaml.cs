/*
 * Builds the app at construction by setting the culture from the device, creating one Bluetooth
 * stack and state, building the feedback handler and the sensor overview page, and starting a
 * repeating scan. The ScanTimer field is the shared switch for scanning: a non-null value means a
 * timer is running. OnSleep stops scanning and feedback, and OnStart and OnResume start both
 * again.
 */
using System;
using Xamarin.Forms;
using GarreTro.Core;
using GarreTro.Core.Bluetooth;
using GarreTro.Core.Debug;
using GarreTro.Core.Resx;
using GarreTro.Core.Services;
using GarreTro.Core.ViewModels;
using GarreTro.Utils;
using System.Reactive.Linq;
using GarreTro.Core.SpeechRecognition;

namespace GarreTro
{
	public partial class App : Application
	{

		IBluetoothStack btStack;
		IDisposable ScanTimer;
		BluetoothState btState;
		IAudioService audioService;
		IVibratorService vibrateService;
		FeedBackHandler feedback;

		public App()
		{
			InitializeComponent();
			// The device culture is read only on Android and iOS; on other platforms the resources
			// keep their default culture.
			if (Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.iOS)
			{
				//handle language setup on device.
				//do this before loading the pages so that reactive binding can handle changes.
				var culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
				AppResources.Culture = culture;
				DependencyService.Get<ILocalize>().SetLocale(culture);
			}

			var nav = new Navigator();

			this.btStack = new BluetoothStack();

			var ble = DependencyService.Get<IBluetoothActivator>();

			// This one state object is shared by the feedback handler, the overview view model and
			// the scan timer.
			this.btState = new BluetoothState(this.btStack, ble);
			this.audioService = DependencyService.Get<IAudioService>();
			this.vibrateService = DependencyService.Get<IVibratorService>();

			var mailService = DependencyService.Get<IMailService>();

			feedback = new FeedBackHandler(this.audioService, this.vibrateService, this.btState);

			var speechRecog = DependencyService.Get<ISpeechRecognizer>();
			var overview = new SensorOverview(new OverviewViewModel(this.btStack, this.btState, nav, null, audio: this.audioService, mailService: mailService, runner: new MainThreadExecuter(), speechRecogniser: speechRecog));
			nav.Initialize(overview);
			this.audioService.Initialize();
			MainPage = nav.Nav;

			// OnStart calls this again, but the null check makes that second call do nothing.
			StartScanTimer();
		}

		protected override void OnStart()
		{
			StartScanTimer();
			feedback.StartFeedback();
		}

		void StartScanTimer()
		{
			if(ScanTimer == null)
			{
				var scanPeriod = 1.7f;
				// Because the start time is now, the first tick fires at once and then every 1.7
				// seconds.
				ScanTimer = Observable.Timer(DateTimeOffset.Now, TimeSpan.FromSeconds(scanPeriod))
					        .Subscribe(x => {

						// Scans are skipped while a download is in progress.
						if(!btState.IsDownloading)
						{
							btState.Scan.Execute().Subscribe();
						}
					});
			}
		}

		protected override void OnSleep()
		{
			if(ScanTimer != null)
			{
				btStack.StopScan();
				ScanTimer.Dispose();
				// Clearing the field lets StartScanTimer create a new timer on resume.
				ScanTimer = null;
			}
			if (feedback != null)
				feedback.Stop();
		}

		protected override void OnResume()
		{
			feedback.StartFeedback();
			StartScanTimer();
		}
	}
}
