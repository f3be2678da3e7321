/*
 * Holds one scanned device's sensor view models as an observable collection and adds two bindable
 * properties: an editing flag and a group name. Only the group name is persisted, keyed by the
 * device GUID.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using ReactiveUI;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions;
using System.Collections.Concurrent;

using Plugin.BLE;
using Plugin.Settings.Abstractions;
using Plugin.Settings;

namespace GarreTro.Core.ViewModels
{
    public class DeviceScanViewModel : ObservableCollection<SensorViewModel>, INotifyPropertyChanged
    {

        bool isEditing;

        public string groupName;

        public DeviceScanViewModel (Guid guid)
        {
            DeviceID = guid;
            base.PropertyChanged += (s, e) => PropertyChanged?.Invoke(this, e);
        }

        public Guid DeviceID { get; set; }

        public bool IsEditingDesciption {
            get => isEditing;
            set {
                if (value != isEditing) {
                    isEditing = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEditingDesciption)));
                }
            }
        }

        public string GroupName {
            get => groupName;
            set {
                // Equal values return early, so re-setting the same name causes no settings write
                // and no notification.
                if (value != groupName) {
                    groupName = value;
                    // Saved before PropertyChanged fires, so handlers see the stored value; the
                    // key follows DeviceID at write time.
                    CrossSettings.Current.AddOrUpdateValue(DeviceID.ToString(), value);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GroupName)));
                }
            }
        }

        /// <summary>
        /// Listing INotifyPropertyChanged again maps the interface to this event, so interface
        /// subscribers receive both property notifications raised here and, relayed from the
        /// collection, its Count and indexer changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
