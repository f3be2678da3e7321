/*
 * Exposes the four alarm switches to the settings page and keeps them in the persisted
 * ScanSettings store. Each getter reads the store directly, so the page shows the saved value even
 * on a fresh view model. Each setter writes to the store first and then raises the change
 * notification. The private fields are never read by the getters; they start at the saved values
 * and serve as the ref target of RaiseAndSetIfChanged, so each real change is notified. Setters
 * are protected, so only this class or a subclass can change a value.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using ReactiveUI;

namespace GarreTro.Core.ViewModels {
    public class SettingsViewModel : ReactiveObject, IPageViewModel {

        private bool usePreAlarm = ScanSettings.UsePreAlarm;
        private bool useHighAlarm = ScanSettings.UseHighAlarm;
        private bool useSoundAlarm = ScanSettings.UseSoundAlarm;
        private bool useTWAAlarm = ScanSettings.UseTWAAlarm;

        /// <summary>
        /// A fixed value that identifies this view model as the settings page.
        /// </summary>
        public AppState State {
            get { return AppState.Settings; }
        }

        public bool UsePreAlarm {
            get { return ScanSettings.UsePreAlarm; }
            protected set {
                // Skips writing to the store when the saved value already matches, so the store is
                // written only on a real change.
                if (value != ScanSettings.UsePreAlarm) {
                    ScanSettings.UsePreAlarm = value;
                }
                this.RaiseAndSetIfChanged(ref usePreAlarm, value);
                
            }
        }

        public bool UseHighAlarm {
            get { return ScanSettings.UseHighAlarm; }
            protected set {
                if (value != ScanSettings.UseHighAlarm) {
                    ScanSettings.UseHighAlarm = value;
                }
                this.RaiseAndSetIfChanged(ref useHighAlarm, value);
            }
        }

        public bool UseSoundAlarm {
            get { return ScanSettings.UseSoundAlarm; }
            protected set {
                if (value != ScanSettings.UseSoundAlarm) {
                    ScanSettings.UseSoundAlarm = value;
                }
                this.RaiseAndSetIfChanged(ref useSoundAlarm, value);
            }
        }

        public bool UseTWAAlarm {
            get { return ScanSettings.UseTWAAlarm; }
            protected set {
                if (value != ScanSettings.UseTWAAlarm) {
                    ScanSettings.UseTWAAlarm = value;
                }
                this.RaiseAndSetIfChanged(ref useTWAAlarm, value);
            }
        }

    }
}
