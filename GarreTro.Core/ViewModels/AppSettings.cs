/*
 * Static helper that saves and reads string values by key in the platform settings store from
 * CrossSettings; a key that was never saved yields the caller's default.
 */
using System.Collections.Generic;

using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace GarreTro.Core.ViewModels {
	public class AppSettings {

		/// <summary>
		/// Resolved again on every access and never cached.
		/// </summary>
		static ISettings Settings {
			get {
				return CrossSettings.Current;
			}
		}

        public static void SetString(string id, string value) {
            Settings.AddOrUpdateValue(id, value);
        }

        public static string GetString(string id, string defaultValue="") {
            return Settings.GetValueOrDefault(id, defaultValue);
		}

	}
}
