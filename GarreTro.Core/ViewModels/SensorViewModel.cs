/*
 * Holds the bindable display state of one sensor and raises PropertyChanged only when a property's
 * value really changes. UpdateViewModel takes one parsed reading and copies its value, average,
 * alarm state and configuration into properties. From the configuration and the alarm state it
 * then picks the type caption, gauge maximum, state caption and colours. The Description setter
 * also writes changed text to the settings store under ID. Every property shares the same pattern:
 * a private backing field, set through one of the RaiseAndSetIfChanged overloads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GarreTro.Core.DataParser;
using GarreTro.Core.Resx;
using GarreTro.Core.SensorContract;
using ReactiveUI;

namespace GarreTro.Core.ViewModels
{
	public class SensorViewModel : INotifyPropertyChanged    {
	    public string ID { get; private set; }
	    private string name = "";
	    private string description = "";
        /// <summary>
        /// These public fields back the properties of the same name, and assigning a field directly
        /// raises no PropertyChanged, so bound views only update when the property is used.
        /// </summary>
        public bool isEditingDescription;
        public bool canVoice;
        public bool expandingGraph;

	    /// <summary>
	    /// These captions, colours and the 1.0 maximum are what a view shows before the first
	    /// UpdateViewModel call replaces them.
	    /// </summary>
	    private string sensorTypeCaption = "c_o";
	    private string sensorValueCaption = "co";
	    private float sensorValue;
	    private float sensorMeanValue;
	    private float sensorMaxValue = 1.0f;

	    private string color = Config.AlarmGreenColor;
	    private string meanColor = Config.AlarmGreenColor;
	    private string valueColor = Config.StandardAccentColor;
	    /// <summary>
	    /// This stays null until an update sets a state caption.
	    /// </summary>
	    private string stateCaption;
	    private AlarmState alarmState;
	    private SensorConfiguration config;
	    public bool isSelected;
	    public bool isLost;
	    public bool isCo2;
	    public bool isO2;
	    private List<SensorChartData> chartData;
	    private bool canConnect;

	    /// <summary>
	    /// The description goes straight into the field, so construction neither writes it back to
	    /// settings nor raises PropertyChanged; ChartData starts as an empty list rather than null.
	    /// </summary>
	    public SensorViewModel(string id, Guid deviceID, string description)
	    {
	        this.description = description;
	        ID = id;
	        DeviceID = deviceID;
            ChartData = new List<SensorChartData>();
	    }

	    public Guid DeviceID { get; private set; }
        public int Index { get; set; }
        public string Name {
	        get { return name; }
	        set {
	            RaiseAndSetIfChanged("Name", ref name, value);
	        }
	    }

	    public string Description {
	        get { return description; }
	        set
	        {
	            // The old text is compared before RaiseAndSetIfChanged stores the new one, so
	            // settings are written only on a real change, under the key held in ID.
	            if (Description != value)
	            {
	                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(ID, value);
	            }

                RaiseAndSetIfChanged("Description", ref description, value);
	        }
	    }

        public bool IsEditingDescription {
	        get { return isEditingDescription; }
	        set {
	            RaiseAndSetIfChanged("IsEditingDescription", ref isEditingDescription, value);
	        }
	    }

        public bool CanVoice {
	        get { return canVoice; }
	        set {
	            RaiseAndSetIfChanged("CanVoice", ref canVoice, value);
	        }
	    }

        public bool ExpandingGraph {
	        get { return expandingGraph; }
	        set {
	            RaiseAndSetIfChanged("ExpandingGraph", ref expandingGraph, value);
	        }
	    }

        public string SensorTypeCaption {
	        get { return sensorTypeCaption; }
	        set
	        {
	            RaiseAndSetIfChanged("SensorTypeCaption", ref sensorTypeCaption, value);
	        }
	    }

	    public string SensorValueCaption {
	        get { return sensorValueCaption; }
	        set {
	            RaiseAndSetIfChanged("SensorValueCaption", ref sensorValueCaption, value);
	        }
	    }
        public float SensorValue {
	        get { return sensorValue; }
	        set {
	            RaiseAndSetIfChanged("SensorValue", ref sensorValue, value);
	        }
	    }


        public float SensorMeanValue
        {
	        get { return sensorMeanValue; }
	        set {
	            RaiseAndSetIfChanged("SensorMeanValue", ref sensorMeanValue, value);
	        }
	    }
    
	    public float SensorMaxValue {
	        get { return sensorMaxValue; }
	        set {
	            RaiseAndSetIfChanged("SensorMaxValue", ref sensorMaxValue, value);
	        }
	    }
        public string Color {
	        get { return color; }
	        set
	        {
	            RaiseAndSetIfChanged("Color", ref color, value);
	        }
	    }

	    public string MeanColor {
	        get { return meanColor; }
	        set {
	            RaiseAndSetIfChanged("MeanColor", ref meanColor, value);
	        }
	    }

	    public string ValueColor {
	        get { return valueColor; }
	        set {
	            RaiseAndSetIfChanged("ValueColor", ref valueColor, value);
	        }
	    }

        public string StateCaption {
	        get { return stateCaption; }
	        set {
	            RaiseAndSetIfChanged("StateCaption", ref stateCaption, value);
	        }
	    }

        public AlarmState AlarmState {
	        get { return alarmState; }
	        set {
	            RaiseAndSetIfChanged("AlarmState", ref alarmState, value);
	        }
	    }

        public SensorConfiguration Configuration {
	        get { return config; }
	        set {
	            RaiseAndSetIfChanged("Configuration", ref config, value);
	        }
	    }

        public bool IsSelected {
	        get { return isSelected; }
	        set { RaiseAndSetIfChanged("IsSelected", ref isSelected, value); }
	    }

	    public bool IsLost {
	        get { return isLost; }
	        set {
	            RaiseAndSetIfChanged("IsLost", ref isLost, value);
	        }
	    }

	    public bool IsCo2 {
	        get { return isCo2; }
	        set
	        {
	            RaiseAndSetIfChanged("IsCo2", ref isCo2, value);
	        }
	    }

	    public bool IsO2 {
	        get { return isO2; }
	        set
	        {
	            RaiseAndSetIfChanged("IsO2", ref isO2, value);
	        }
	    }

	    public bool CanConnect {
	        get { return canConnect; }
	        set { RaiseAndSetIfChanged("CanConnect", ref canConnect, value); }
	    }

        public List<SensorChartData> ChartData
	    {
	        get { return chartData; }
	        set { RaiseAndSetIfChanged("ChartData", ref chartData, value); }
	    }

        /// <summary>
        /// For lists, == compares references: assigning a new list with equal contents still
        /// raises, and changing items in the current list never does.
        /// </summary>
        private void RaiseAndSetIfChanged(string name, ref List<SensorChartData> raw, List<SensorChartData> value)
	    {
	        if (value == raw) return;
	        raw = value;
	        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	    }

	    private void RaiseAndSetIfChanged(string name, ref AlarmState raw, AlarmState value)
	    {
	        if (value == raw) return;
	        raw = value;
	        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	    }
        private void RaiseAndSetIfChanged(string name, ref SensorConfiguration raw, SensorConfiguration value)
        {
            if (value == raw) return;
            raw = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void RaiseAndSetIfChanged(string name, ref bool raw, bool value)
        {
            if (value == raw) return;
            raw = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void RaiseAndSetIfChanged(string name, ref string raw, string value)
        {
            if (value == raw) return;
            raw = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// With floats, NaN never equals itself, so assigning NaN raises the event every time, even
        /// if NaN is already stored.
        /// </summary>
        private void RaiseAndSetIfChanged(string name, ref float raw, float value)
	    {
	        if (value == raw) return;
	        raw = value;
	        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	    }

        public event PropertyChangedEventHandler PropertyChanged;

	    /// <summary>
	    /// Joins the Guid's default text form, a hyphen and the slot number, so slot 3 gives the
	    /// Guid text followed by "-3".
	    /// </summary>
	    public static string ConstructSensorID(Guid deviceID, int slot)
	    {
	        return deviceID + "-" + slot;
	    }

	    /// <summary>
	    /// The value and average are set first because the CO2 branch builds its TWA caption from
	    /// SensorMeanValue. The configuration then chooses the caption and scale, and the alarm
	    /// state chooses the colours.
	    /// </summary>
	    public void UpdateViewModel(DeviceReadData sensorReadData)
	    {
	        // This is the no-alarm caption for every non-CO2 sensor; only the CO2 branch replaces
	        // it with a TWA reading.
	        var noalarmTWACaption = AppResources.SensorStatusText;

	        SensorValue = sensorReadData.SensorValue;
	        SensorMeanValue = sensorReadData.SensorAverage;
	        AlarmState = sensorReadData.AlarmState;
	        Configuration = sensorReadData.SensorConfig;
	        // Slot is shifted by one for display, so slot 0 is formatted as sensor 1.
	        Name = string.Format(AppResources.SensorNamingFormat, sensorReadData.Slot + 1);
	        IsLost = (sensorReadData.SensorConfig == SensorConfiguration.Lost);
	        // A lost sensor clears both type flags. The O2 flag follows the GatewaySensor
	        // configuration, not a separate O2 value.
	        IsCo2 = IsLost ? false : (sensorReadData.SensorConfig == SensorConfiguration.CO2Sensor);
	        IsO2 = IsLost ? false : (sensorReadData.SensorConfig == SensorConfiguration.GatewaySensor);
	        if (sensorReadData.SensorConfig == SensorConfiguration.CO2Sensor)
	        {
	            SensorTypeCaption = "Co2";
	            // The int cast drops the fraction, so a mean of 412.8 reads "TWA 412 ppm".
	            noalarmTWACaption = string.Format("TWA {0} ppm", (int) SensorMeanValue);
	            SensorMaxValue = 0.6f;
	        }
	        else if (sensorReadData.SensorConfig == SensorConfiguration.GatewaySensor)
	        {
	            SensorTypeCaption = "O2";
	            SensorMaxValue = 2.0f;
	        }
	        else if (sensorReadData.SensorConfig == SensorConfiguration.Lost)
	        {
	            SensorTypeCaption = AppResources.SensorLostTypeCaption;
	            StateCaption = AppResources.SensorLostMessage;
	            // Because of this return, Color, ValueColor and MeanColor keep whatever the last
	            // non-lost reading set.
	            return; // do not consider color settings for Absence
	        }
	        else
	        {
	            // For an unrecognised configuration, SensorMaxValue is left unchanged, either at
	            // 1.0 or at a value from an earlier reading.
	            SensorTypeCaption = AppResources.SensorTypeException;
	        }

	        // set noalarm state colors
	        if (sensorReadData.AlarmState == AlarmState.None)
	        {
	            // The alarm checks are separate ifs on one state, so at most one of them runs. For
	            // a TWA state none of them do, and StateCaption, Color and ValueColor keep their
	            // previous values.
	            StateCaption = noalarmTWACaption;
	            Color = Config.AlarmGreenColor;
	            ValueColor = Config.StandardAccentColor;
	        }

	        // set pre-alarm state colors
	        if (sensorReadData.AlarmState == AlarmState.Pre)
	        {
	            StateCaption = AppResources.SensorPreAlarmCaption;
	            Color = Config.AlarmYellowColor;
	            ValueColor = Config.AlarmYellowColor;
	        }

	        // set danger state colors
	        if (sensorReadData.AlarmState == AlarmState.High)
	        {
	            StateCaption = AppResources.SensorDangerCaption;
	            Color = Config.AlarmRedColor;
	            ValueColor = Config.AlarmRedColor;
	        }

	        // set twa state colors
	        if (sensorReadData.AlarmState == AlarmState.TWA)
	        {
	            // MeanColor is chosen only from the TWA state: any other state, including Pre and
	            // High, resets it to green.
	            MeanColor = Config.AlarmRedColor;
	        }
	        else
	        {
	            MeanColor = Config.AlarmGreenColor;
	        }
	    }
	}
}
