/*
 * Keeps the four alarm switches in the platform settings store, one boolean per fixed string key.
 * Every get and set goes straight to the store, so values survive an app restart and nothing is
 * cached here. A switch whose key has never been written reads as true, so all alarms start
 * enabled.
 */
using System.Collections.Generic;

using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace GarreTro.Core.ViewModels {
    public class ScanSettings {

        static ISettings Settings {
            get {
                return CrossSettings.Current;
            }
        }

        /// <summary>
        /// Each key string equals its property name; renaming a key orphans values saved under the
        /// old one.
        /// </summary>
        public static bool UsePreAlarm {
            get {
                return Settings.GetValueOrDefault("UsePreAlarm", true);
            }

            set {
                Settings.AddOrUpdateValue("UsePreAlarm", value);
            }
        }

        public static bool UseSoundAlarm {
            get {
                return Settings.GetValueOrDefault("UseSoundAlarm", true);
            }

            set {
                Settings.AddOrUpdateValue("UseSoundAlarm", value);
            }
        }
        public static bool UseHighAlarm {
            get {
                return Settings.GetValueOrDefault("UseHighAlarm", true);
            }

            set {
                Settings.AddOrUpdateValue("UseHighAlarm", value);
            }
        }

        public static bool UseTWAAlarm {
            get {
                return Settings.GetValueOrDefault("UseTWAAlarm", true);
            }

            set {
                Settings.AddOrUpdateValue("UseTWAAlarm", value);
            }
        }

    }
}
