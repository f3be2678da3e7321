/*
 * Decodes a 16-byte history record holding three samples. Each sample is a 4-byte group of a
 * signed 16-bit current value followed by a signed 16-bit mean. The sensor index is in byte 14 and
 * the sensor type in byte 15.
 */
using System;

namespace GarreTro.Core.DataParser
{
    public class LogParser
    {
        public static HistorySampleReadData ParseMemoryBytes(byte[] bytes)
        {
            HistorySampleReadData data = new HistorySampleReadData();
            data.Samples = new float[3];
            data.MeanSamples = new float[3];

            data.Samples[0] = ParseTwoByteInt(bytes[0], bytes[1]);
            data.Samples[1] = ParseTwoByteInt(bytes[4], bytes[5]);
            data.Samples[2] = ParseTwoByteInt(bytes[8], bytes[9]);
            data.MeanSamples[0] = ParseTwoByteInt(bytes[2], bytes[3]);
            data.MeanSamples[1] = ParseTwoByteInt(bytes[6], bytes[7]);
            data.MeanSamples[2] = ParseTwoByteInt(bytes[10], bytes[11]);

            // Means are stored in tenths, so a raw 500 becomes 50.0; current samples are left
            // unscaled.
            for (int i = 0; i < data.MeanSamples.Length; i++)
            {
                data.MeanSamples[i] = data.MeanSamples[i] * 0.1f;
            }

            data.SensorIndex = bytes[14];
            data.SensorType = bytes[15];

            return data;
        }

        /// <summary>
        /// BitConverter reads in host byte order, so on a little-endian host 0x2C, 0x01 gives 300
        /// and 0xFF, 0xFF gives -1.
        /// </summary>
        static int ParseTwoByteInt(byte low, byte high)
        {
            return BitConverter.ToInt16(new byte[] { low, high }, 0);
        }
    }
}
