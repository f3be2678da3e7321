/*
 * Part of the phone stand-in: the platform services the app takes from Xamarin.Forms'
 * DependencyService. Sound, vibration and mail are printed (and mail written to an outbox folder)
 * instead of reaching a speaker, a motor or a mail client; the speech recogniser hears each line
 * typed on standard input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using GarreTro.Core.DataParser;
using GarreTro.Core.Services;
using GarreTro.Core.SpeechRecognition;
using Plugin.BLE;

namespace GarreTro.Host
{
    class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;

        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.CurrentCulture = ci;
            CultureInfo.CurrentUICulture = ci;
        }
    }

    class BluetoothActivator : IBluetoothActivator
    {
        public Task<bool> Enable()
        {
            CrossBluetoothLE.Current.Switch(true);
            return Task.FromResult(CrossBluetoothLE.Current.IsOn);
        }
    }

    public class AudioService : IAudioService
    {
        readonly Action<string> print;
        float volume = 1.0f;

        public AudioService(Action<string> print)
        {
            this.print = print;
        }

        public bool IsInitialized { get; private set; }
        public bool IsPlaying { get; private set; }

        public void Initialize() => IsInitialized = true;

        public void Play(string resource)
        {
            IsPlaying = true;
            print("play " + resource);
        }

        public void Stop()
        {
            IsPlaying = false;
            print("stop");
        }

        public bool CanAdjustVolume() => true;

        public float GetVolume() => volume;

        public void SetVolume(float normalizedVolume) => volume = normalizedVolume;
    }

    class VibratorService : IVibratorService
    {
        readonly Action<string> print;

        public VibratorService(Action<string> print)
        {
            this.print = print;
        }

        public void Vibrate(long duration) => print("vibrate " + duration);
    }

    /// <summary>
    /// Each mail is a folder in the outbox holding mail.txt (subject, blank line, body) and the
    /// history as attachment.csv.
    /// </summary>
    class MailService : IMailService
    {
        readonly Action<string> print;
        readonly string outbox;
        int count;

        public MailService(Action<string> print, string outbox)
        {
            this.print = print;
            this.outbox = outbox;
        }

        public void StartMail(List<SensorChartData> chartData, string subject, string body)
        {
            var folder = Path.Combine(outbox, $"mail-{DateTime.Now:yyyyMMdd-HHmmss}-{Interlocked.Increment(ref count)}");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "mail.txt"), subject + "\n\n" + body + "\n");
            using (var writer = new StreamWriter(Path.Combine(folder, "attachment.csv")))
                GraphAttachmentBuilder.Write(chartData, writer);
            print("mail " + folder);
        }
    }

    /// <summary>
    /// Each phrase heard is one line typed on standard input (or handed to Hear by a test).
    /// </summary>
    public class SpeechRecognizer : ISpeechRecognizer
    {
        readonly Subject<string> phrases = new Subject<string>();
        readonly BehaviorSubject<bool> listening = new BehaviorSubject<bool>(false);

        public bool IsSupported => true;

        public void Hear(string phrase) => phrases.OnNext(phrase);

        public IObservable<string> ListenForFirstKeyword(params string[] keywords) =>
            Listen(phrases.Where(x => Array.Exists(keywords, k => x.Contains(k))).Take(1));

        public IObservable<string> ListenUntilPause() => Listen(phrases.Take(1));

        public IObservable<string> ContinuousDictation() => Listen(phrases);

        public IObservable<bool> WhenListeningStatusChanged() => listening;

        IObservable<string> Listen(IObservable<string> heard) =>
            Observable.Defer(() =>
            {
                listening.OnNext(true);
                return heard.Finally(() => listening.OnNext(false));
            });
    }
}
