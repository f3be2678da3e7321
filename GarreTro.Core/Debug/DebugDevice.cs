/*
 * Fake device for the simulated stack that holds settable identity, state and advertisement
 * records. Every service or RSSI query throws NotSupportedException, and Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;


namespace GarreTro.Core.Debug {
	internal class DebugDevice : IDevice {
		/// <summary>
		/// Settable, so the scan simulation can replace a single record in place.
		/// </summary>
		public IList<AdvertisementRecord> AdvertisementRecords { get; set; }
		public Guid Id { get; set; }
		public string Name { get; set; }
		public object NativeDevice { get; set; }
		public int Rssi { get; set; }
		public DeviceState State { get; set; }

		public void Dispose() {
			
		}

		public Task<IService> GetServiceAsync(Guid id) {
			throw new NotSupportedException();
		}

		public Task<IList<IService>> GetServicesAsync() {
			throw new NotSupportedException();
		}
		public Task<bool> UpdateRssiAsync() {
			throw new NotSupportedException();
		}
	}
}
