using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarreTro.Core.ViewModels;
using GarreTro.Host;
using Xamarin.Forms;

namespace GarreTro.Tests
{
    /// <summary>
    /// Starts the app on the phone stand-in, as the host does, and finds what a user sees.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        public const string DeviceId = "11111111-2222-3333-4444-555555555555";
        // Slot 0: CO2 in High alarm, 3.00 %, TWA 5000 ppm; slot 1: O2, 20.9 %.
        public const string HighAlarm = "device " + DeviceId + " sniffer 770063E92C8151A4";
        public const string NoAlarm = "device " + DeviceId + " sniffer 770043E92C8151A4";

        protected readonly string Outbox = Path.Combine(Path.GetTempPath(), "garretro-tests", Guid.NewGuid().ToString());
        protected Phone Phone;

        protected PhoneTest()
        {
            TestSettings.UseNewFile();
        }

        protected Phone Start(string surroundings)
        {
            Phone = Phone.Start(surroundings, Outbox);
            return Phone;
        }

        /// <summary>
        /// Closes the app and starts it again on the same settings, as after a restart.
        /// </summary>
        protected Phone Restart(string surroundings)
        {
            Phone.Dispose();
            return Start(surroundings);
        }

        public void Dispose()
        {
            Phone?.Dispose();
            Xunit.Assert.Empty(Phone?.Errors ?? new Exception[0]);
        }

        protected NavigationPage Nav => (NavigationPage)Phone.App.MainPage;

        protected Page Shown => Phone.App.MainPage.Navigation.ModalStack.LastOrDefault() ?? Nav.CurrentPage;

        protected SensorOverview Overview => (SensorOverview)Nav.Navigation.NavigationStack[0];

        protected OverviewViewModel ViewModel => Overview.ViewModel;

        protected bool WaitFor(Func<bool> condition, double seconds = 10) => Phone.WaitFor(condition, seconds);

        protected int Count(string line) => Phone.Printed.Count(x => x == line);

        public static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var inner in Descendants(child))
                    yield return inner;
            }
        }

        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element =>
            Descendants(root).OfType<T>().First(x => match == null || match(x));

        /// <summary>
        /// The cells of one group of a grouped list, made as the phone's renderer makes them.
        /// </summary>
        public static ITemplatedItemsList<Cell> Group(ListView list, int index) =>
            ((ITemplatedItemsList<Cell>)list.TemplatedItems).GetGroup(index);

        public static void Tap(View view) =>
            ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view);
    }
}
