/*
 * Carries one LogParser record: three samples, three means, sensor index and type.
 */
namespace GarreTro.Core.DataParser
{
    public class HistorySampleReadData
    {
        public float[] Samples;

        public float[] MeanSamples;

        public int SensorIndex;

        public int SensorType;
    }
}
