/*
 * Turns changes of BluetoothState.AlarmState into repeating sound and vibration alerts. The
 * constructor stores its services and calls StartFeedback, which subscribes to the alarm state.
 * Each new value first stops audio and disposes every running timer. It then starts one Rx timer
 * for Pre, TWA or High, which fires at once and then every configured period on the main thread
 * scheduler. Stop tears down the subscription and the timers, and clears the subscription so that
 * StartFeedback can subscribe again.
 */
using System;
using System.Reactive.Linq;
using System.Reactive;
using ReactiveUI;
using GarreTro.Core.Bluetooth;
using GarreTro.Core.ViewModels;
using GarreTro.Core.SensorContract;

namespace GarreTro.Core.Services
{
	public class FeedBackHandler : ReactiveObject
	{
		private IAudioService audio;

		private IVibratorService vibrator;
		private BluetoothState btState;

		/// <summary>
		/// At most one of these is non-null at a time, because every state change disposes all
		/// three before creating one.
		/// </summary>
		private IDisposable preTimer, highTimer, twaTimer;
		private IDisposable subscription;

		public void Stop()
		{ 
			// The null-conditional dispose lets Stop run more than once, or before any
			// subscription exists.
			subscription?.Dispose();
			subscription = null;

			audio.Stop();
			if (preTimer != null)
			{
				preTimer.Dispose();
				preTimer = null;
			}
			if (highTimer != null)
			{
				highTimer.Dispose();
				highTimer = null;
			}
			if (twaTimer != null)
			{
				twaTimer.Dispose();
				twaTimer = null;
			}
		}
		public void StartFeedback()
		{
			// While already subscribed, a repeated call returns here and does nothing.
			if (subscription != null)
			{
				return;
			}

			// WhenAny also emits the current value on subscribe, so an alarm that is already
			// raised starts alerting at once.
			subscription = btState.WhenAny(x => x.AlarmState, x => x.GetValue())
				.Subscribe(y => 
				{
					audio.Stop();

					if (preTimer != null)
					{
						preTimer.Dispose();
						preTimer = null;
					}
					if (highTimer != null)
					{
						highTimer.Dispose();
						highTimer = null;
					}
					if (twaTimer != null)
					{
						twaTimer.Dispose();
						twaTimer = null;
					}
				
					// Any other state value leaves all timers disposed, which silences the alerts.
					switch (y)
					{
						case AlarmState.Pre:
							if (preTimer == null)
							{
								// Starting at DateTime.Now fires the first tick right away. With
								// PreAlarmPeriod 3, ticks come at 0, 3 and 6 seconds and so on.
								preTimer = Observable.Timer(DateTime.Now, TimeSpan.FromSeconds(Config.PreAlarmPeriod), RxApp.MainThreadScheduler)
								               .Subscribe(z =>
								   {
									   // ScanSettings is checked on every tick, so turning sound
									   // on or off takes effect at the next tick. Vibration
									   // happens regardless.
									   if (ScanSettings.UseSoundAlarm)
									   {
									       audio.SetVolume(1.0f);
									       audio.Play(Config.PreAlarmAudio);
									   }
									   vibrator.Vibrate(Config.AlarmVibrationLength);
								   });
							}
							break;

						case AlarmState.TWA:
							if (twaTimer == null)
							{
								twaTimer = Observable.Timer(DateTime.Now, TimeSpan.FromSeconds(Config.TwaAlarmPeriod), RxApp.MainThreadScheduler)
									.Subscribe(z =>
										{
											if (ScanSettings.UseSoundAlarm)
											{
												audio.SetVolume(1.0f);
												audio.Play(Config.TwaAlarmAudio);
											}
											vibrator.Vibrate(Config.AlarmVibrationLength);
										});
							}
							break;

						case AlarmState.High:
							if (highTimer == null)
							{
								highTimer = Observable.Timer(DateTime.Now, TimeSpan.FromSeconds(Config.HighAlarmPeriod), RxApp.MainThreadScheduler)
									.Subscribe(z =>
									{
										if (ScanSettings.UseSoundAlarm)
										{
											audio.SetVolume(1.0f);
											audio.Play(Config.HighAlarmAudio);
										}
										vibrator.Vibrate(Config.AlarmVibrationLength);
									});
							}
							break;
					}
				});
		}

		public FeedBackHandler(IAudioService audio, IVibratorService vibrator, BluetoothState btState)
		{
			this.audio = audio;
			this.vibrator = vibrator;
			this.btState = btState;

			StartFeedback();
		}
	}
}
