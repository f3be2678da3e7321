namespace GarreTro.Core.SensorContract
{
    public enum SensorConfiguration
        {
            /// <summary>
            /// No contact between Sensor- and gateway
            /// </summary>
            NoSensor,

            /// <summary>
            /// Carbondioxide Sensor
            /// </summary>
            CO2Sensor,

            /// <summary>
            /// A sensor is attached but it is unknown which kind of sensor is attached
            /// </summary>
            GatewaySensor,

            /// <summary>
            /// Lost
            /// </summary>
            Lost
        };
}
