/*
 * Plain data holder whose public fields any code can change.
 */
using System.Collections.Generic;

namespace GarreTro.Core.DataParser
{
    public class LogData
    {
        public int Sensor;
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<SensorChartData> Data = new List<SensorChartData>();
    }
}
