/*
 * Plain data holders for one poll: whether the connection worked, its time, and a list of readings
 * per slot with name, alarm state, configuration, value, average, time and a disconnected flag.
 */
using System;
using System.Collections.Generic;

namespace GarreTro.Core.SensorContract {
	public class ModbusData {
        public bool CanConnect { get; set; }
        public DateTime Time { get; set; }
		public List<DeviceReadData> DeviceData { get; set; }
	}

	public class DeviceReadData {
		public int Slot { get; set; }
        public string Name { get; set; }
        public AlarmState AlarmState { get; set; }
        public SensorConfiguration SensorConfig { get; set; }
        public float SensorValue;
        public float SensorAverage;
        public DateTime Time { get; set; }
        public bool Disconnected { get; set; }
	}
}
