/*
 * Holds one timestamped chart point: a reading and its mean.
 */
using System;

namespace GarreTro.Core.DataParser
{
    public class SensorChartData
    {
        public DateTime Date { get; set; }
        public float Value { get; set; }
        public float MeanValue { get; set; }
    }
}
