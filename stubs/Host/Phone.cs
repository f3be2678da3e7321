/*
 * The phone stand-in: starts the real App headless. It sets Device.PlatformServices and the
 * DependencyService stand-ins, runs one main loop for the UI thread (RxApp.MainThreadScheduler
 * posts to it too), hands that loop to the radio stand-in as the thread its scans report on, puts
 * the devices of the surroundings in range of the radio stand-in, creates the App and sends Start.
 * As a phone's renderer does, it sends Appearing to the page shown and Disappearing to the page
 * left on start and on each push or pop, modal too. Tests use the same entry points: Start,
 * Invoke, WaitFor, Sleep, Resume and Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using Plugin.BLE;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GarreTro.Host
{
    public sealed class Phone : IDisposable
    {
        // A phone has one main thread for as long as the process lives, so the loop and the
        // scheduler on it are shared by every app started here (tests start several in turn).
        static readonly MainLoop loop = new MainLoop(e => current?.Fail(e));
        static Phone current;

        readonly List<string> printed = new List<string>();
        readonly List<Exception> errors = new List<Exception>();
        readonly HashSet<NavigationPage> watched = new HashSet<NavigationPage>();
        bool asleep;

        static Phone()
        {
            // The app runs as on a phone even under a test runner; ReactiveUI would otherwise keep
            // its unit-test schedulers, which run main-thread work on whatever thread asks.
            Splat.ModeDetector.OverrideModeDetector(new PhoneMode());
            RxApp.MainThreadScheduler = new SynchronizationContextScheduler(loop);
        }

        Phone(string outbox)
        {
            current = this;
            Device.PlatformServices = new PlatformServices(loop, Dispose);
            Device.Info = new ScreenInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Audio = new AudioService(Print);
            Speech = new SpeechRecognizer();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
            DependencyService.RegisterSingleton<Core.Services.ILocalize>(new Localize());
            DependencyService.RegisterSingleton<Core.Services.IBluetoothActivator>(new BluetoothActivator());
            DependencyService.RegisterSingleton<Core.Services.IAudioService>(Audio);
            DependencyService.RegisterSingleton<Core.Services.IVibratorService>(new VibratorService(Print));
            DependencyService.RegisterSingleton<Core.Services.IMailService>(new MailService(Print, outbox));
            DependencyService.RegisterSingleton<Core.SpeechRecognition.ISpeechRecognizer>(Speech);
        }

        public App App { get; private set; }
        public AudioService Audio { get; }
        public SpeechRecognizer Speech { get; }
        public Radio Radio => CrossBluetoothLE.Current;

        /// <summary>
        /// Every line the phone printed, oldest first.
        /// </summary>
        public string[] Printed
        {
            get { lock (printed) return printed.ToArray(); }
        }

        /// <summary>
        /// Exceptions that escaped work on the main thread; on a phone each would end the app.
        /// </summary>
        public Exception[] Errors
        {
            get { lock (errors) return errors.ToArray(); }
        }

        /// <summary>
        /// Reads the surroundings (format in the README), starts the platform and the App, and
        /// sends Start. Mail goes to the outbox folder, by default "outbox" in the current folder.
        /// </summary>
        public static Phone Start(string surroundings, string outbox = null)
        {
            var phone = new Phone(outbox ?? Path.Combine(Directory.GetCurrentDirectory(), "outbox"));
            CrossBluetoothLE.Current.MainThread = loop;
            Surroundings.Apply(surroundings, CrossBluetoothLE.Current);
            loop.Invoke(() =>
            {
                phone.App = new App();
                phone.App.PropertyChanging += phone.MainPageChanging;
                phone.App.PropertyChanged += phone.MainPageChanged;
                phone.App.ModalPushed += (s, e) => { phone.Below(e.Modal)?.SendDisappearing(); e.Modal.SendAppearing(); };
                phone.App.ModalPopped += (s, e) => { e.Modal.SendDisappearing(); phone.Top()?.SendAppearing(); };
                phone.Show(phone.App.MainPage);
                phone.App.SendStart();
            });
            return phone;
        }

        void Fail(Exception e)
        {
            lock (errors)
                errors.Add(e);
            Console.Error.WriteLine("error: " + e);
        }

        public void Print(string line)
        {
            lock (printed)
                printed.Add(line);
            Console.WriteLine(line);
        }

        public T Invoke<T>(Func<T> func) => loop.Invoke(func);

        public void Invoke(Action action) => loop.Invoke(action);

        /// <summary>
        /// Checks the condition on the main thread until it holds or the time is up.
        /// </summary>
        public bool WaitFor(Func<bool> condition, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Invoke(condition))
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Sleep()
        {
            asleep = true;
            Invoke(() => App.SendSleep());
        }

        public void Resume()
        {
            asleep = false;
            Invoke(() => App.SendResume());
        }

        /// <summary>
        /// Sends the app to sleep, as when the phone leaves it.
        /// </summary>
        public void Dispose()
        {
            if (App != null && !asleep)
                Sleep();
            App = null;
        }

        void MainPageChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                App.MainPage?.SendDisappearing();
        }

        void MainPageChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                Show(App.MainPage);
        }

        void Show(Page page)
        {
            Watch(page);
            page?.SendAppearing();
            if (page is MasterDetailPage md)
            {
                md.Master.SendAppearing();
                md.Detail.SendAppearing();
            }
        }

        /// <summary>
        /// Follows pushes and pops of each navigation page shown, also inside a master-detail page.
        /// </summary>
        void Watch(Page page)
        {
            if (page is MasterDetailPage md)
            {
                Watch(md.Master);
                Watch(md.Detail);
            }
            if (!(page is NavigationPage nav) || !watched.Add(nav))
                return;
            nav.Pushed += (s, e) =>
            {
                var stack = nav.Navigation.NavigationStack;
                if (stack.Count > 1)
                    stack[stack.Count - 2].SendDisappearing();
                e.Page.SendAppearing();
            };
            nav.Popped += (s, e) =>
            {
                e.Page.SendDisappearing();
                nav.CurrentPage?.SendAppearing();
            };
        }

        Page Top() => App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;

        Page Below(Page modal)
        {
            var stack = App.MainPage.Navigation.ModalStack;
            int index = stack.ToList().IndexOf(modal);
            return index > 0 ? stack[index - 1] : App.MainPage;
        }
    }

    class PhoneMode : Splat.IModeDetector
    {
        public bool? InUnitTestRunner() => false;
    }
}
