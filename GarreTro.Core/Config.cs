/*
 * Holds mutable static settings shared across the app: alarm sound file names, alarm repeat
 * periods, vibration length, hex colour strings and scan thresholds. FeedBackHandler reads the
 * periods when it creates a timer, and reads the sound names and vibration length on every tick.
 */
namespace GarreTro.Core
{
	public class Config
	{
		public static string PreAlarmAudio = "warningalarm.mp3";
		public static string HighAlarmAudio = "dangeralarm.mp3";
		public static string TwaAlarmAudio = "warningalarm.mp3";

		/// <summary>
		/// These are seconds between repeats, passed to TimeSpan.FromSeconds. The high alarm
		/// repeats most often.
		/// </summary>
		public static double HighAlarmPeriod = 1;
		public static double PreAlarmPeriod = 3;
		public static double TwaAlarmPeriod = 5;

		public static long AlarmVibrationLength = 500;

		/// <summary>
		/// These colours have no leading '#', unlike the Scan colours below.
		/// </summary>
		public static string AlarmGreenColor = "bbeb0a";
		public static string AlarmYellowColor = "e9e20b";
		public static string AlarmRedColor = "e9440b";
		public static string StandardAccentColor = "0c8ed2";
		public static string StandardDarkGrayColor = "363636";
		public static string StandardBrightGrayColor = "aeaeae";

		public static double TimeoutThreshold = 30;
		public static float VolumeThreshold = 0.5f;

		public static string ScanColorOk = "#bbeb0a";
		public static string ScanColorPause = "#e9e20b";
		public static string ScanColorTimeout = "#e9440b";
	}
}
