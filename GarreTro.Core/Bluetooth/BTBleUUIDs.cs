/*
 * Holds Bluetooth Low Energy service, characteristic and descriptor identifiers as Guid values,
 * grouped by kind in nested static classes so callers write names such as
 * BTBleUUIDs.Service.BATTERY instead of repeating UUID strings.
 */
using System;

namespace GarreTro.Core.Bluetooth
{
	/// <summary>
	/// Every value follows the Bluetooth base UUID layout, 0000xxxx-0000-1000-8000-00805f9b34fb,
	/// where only the four hex digits after the leading zeros vary; a new entry must keep that
	/// layout to match the full UUID a BLE stack reports for a standard attribute.
	/// </summary>
	public static class BTBleUUIDs
	{

		/// <summary>
		/// The fields are static readonly rather than const because a Guid cannot be a compile-time
		/// constant; they are parsed once, when the nested class is first used, and a malformed
		/// string would surface as a TypeInitializationException on that first access.
		/// </summary>
		public static class Service
		{
			public static readonly Guid GENERIC_ACCESS = Guid.Parse("00001800-0000-1000-8000-00805f9b34fb");
			public static readonly Guid GENERIC_ATTRIBUTE = Guid.Parse("00001801-0000-1000-8000-00805f9b34fb");
			public static readonly Guid IMMEDIATE_ALERT = Guid.Parse("00001802-0000-1000-8000-00805f9b34fb");
			public static readonly Guid LINK_LOSS = Guid.Parse("00001803-0000-1000-8000-00805f9b34fb");
			public static readonly Guid TX_POWER = Guid.Parse("00001804-0000-1000-8000-00805f9b34fb");
			public static readonly Guid CURRENT_TIME_SERVICE = Guid.Parse("00001805-0000-1000-8000-00805f9b34fb");
			public static readonly Guid REFERENCE_TIME_UPDATE_SERVICE = Guid.Parse("00001806-0000-1000-8000-00805f9b34fb");
			public static readonly Guid NEXT_DST_CHANGE_SERVICE = Guid.Parse("00001807-0000-1000-8000-00805f9b34fb");
			public static readonly Guid GLUCOSE = Guid.Parse("00001808-0000-1000-8000-00805f9b34fb");
			public static readonly Guid HEALTH_THERMOMETER = Guid.Parse("00001809-0000-1000-8000-00805f9b34fb");
			public static readonly Guid BLOOD_PRESSURE = Guid.Parse("00001810-0000-1000-8000-00805f9b34fb");
			public static readonly Guid ALERT_NOTIFICATION_SERVICE = Guid.Parse("00001811-0000-1000-8000-00805f9b34fb");
			public static readonly Guid HUMAN_INTERFACE_DEVICE = Guid.Parse("00001812-0000-1000-8000-00805f9b34fb");
			public static readonly Guid SCAN_PARAMETERS = Guid.Parse("00001813-0000-1000-8000-00805f9b34fb");
			public static readonly Guid RUNNING_SPEED_AND_CADENCE = Guid.Parse("00001814-0000-1000-8000-00805f9b34fb");
			public static readonly Guid CYCLING_SPEED_AND_CADENCE = Guid.Parse("00001816-0000-1000-8000-00805f9b34fb");
			public static readonly Guid CYCLING_POWER = Guid.Parse("00001818-0000-1000-8000-00805f9b34fb");
			public static readonly Guid LOCATION_AND_NAVIGATION = Guid.Parse("00001819-0000-1000-8000-00805f9b34fb");
			/// <summary>
			/// From here on the short identifiers contain hex letters, which is why they follow
			/// 1819 rather than sitting in numeric order.
			/// </summary>
			public static readonly Guid DEVICE_INFORMATION = Guid.Parse("0000180a-0000-1000-8000-00805f9b34fb");
			public static readonly Guid USER_DATA = Guid.Parse("0000181c-0000-1000-8000-00805f9b34fb");
			public static readonly Guid HEART_RATE = Guid.Parse("0000180d-0000-1000-8000-00805f9b34fb");
			public static readonly Guid PHONE_ALERT_STATUS_SERVICE = Guid.Parse("0000180e-0000-1000-8000-00805f9b34fb");
			public static readonly Guid BATTERY = Guid.Parse("0000180f-0000-1000-8000-00805f9b34fb");

		}

		/// <summary>
		/// Characteristic identifiers sit in the 2axx range and are not sorted, so look one up by
		/// name rather than by position.
		/// </summary>
		public static class Characteristic
		{
			public static readonly Guid DEVICE_NAME = Guid.Parse("00002a00-0000-1000-8000-00805f9b34fb");
			public static readonly Guid APPEARANCE = Guid.Parse("00002a01-0000-1000-8000-00805f9b34fb");
			public static readonly Guid ALERT_LEVEL = Guid.Parse("00002a06-0000-1000-8000-00805f9b34fb");
			public static readonly Guid TX_POWER_LEVEL = Guid.Parse("00002a07-0000-1000-8000-00805f9b34fb");
			public static readonly Guid BATTERY_LEVEL = Guid.Parse("00002a19-0000-1000-8000-00805f9b34fb");
			public static readonly Guid MODEL_NUMBER_STRING = Guid.Parse("00002a24-0000-1000-8000-00805f9b34fb");
			public static readonly Guid MANUFACTURER_STRING = Guid.Parse("00002a29-0000-1000-8000-00805f9b34fb");
			public static readonly Guid FIRMWARE_REVISION_STRING = Guid.Parse("00002a26-0000-1000-8000-00805f9b34fb");
			public static readonly Guid BLOOD_PRESSURE_MEASUREMENT = Guid.Parse("00002a35-0000-1000-8000-00805f9b34fb");
			public static readonly Guid HEART_RATE_MEASUREMENT = Guid.Parse("00002a37-0000-1000-8000-00805f9b34fb");
			public static readonly Guid BODY_SENSOR_LOCATION = Guid.Parse("00002a38-0000-1000-8000-00805f9b34fb");
			public static readonly Guid TEMPERATURE_MEASUREMENT = Guid.Parse("00002a1c-0000-1000-8000-00805f9b34fb");

		}

		/// <summary>
		/// In BLE a client writes this descriptor on a characteristic to switch notifications or
		/// indications on or off.
		/// </summary>
		public static class Descriptor
		{
			public static readonly Guid CLIENT_CHARACTERISTIC_CONFIGURATION_DESCRIPTOR = Guid.Parse("00002902-0000-1000-8000-00805f9b34fb");
		}

		

	}
}
