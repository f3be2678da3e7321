/*
 * Writes sensor chart points to a stream as comma-separated text. Four header lines starting with
 * '#' come first, then one line per point with its date, CO2 value and scaled TWA. The stream is
 * flushed at the end so its content is complete for the caller.
 */
using GarreTro.Core.DataParser;
using System;
using System.Collections.Generic;
using System.IO;

namespace GarreTro.Core.Services {
    public class GraphAttachmentBuilder {

        public static void Write(List<SensorChartData> graphData, StreamWriter streamWriter) {
            string extraSeperator = ",";
            streamWriter.WriteLine("#publisher Valdedex ");
            DateTime timeNow = DateTime.Now;
            streamWriter.WriteLine(string.Format("#Updated " + timeNow.ToString()));
            streamWriter.WriteLine(string.Format("#date{0}co2 level{0}TWA", extraSeperator));
            streamWriter.WriteLine(string.Format("#datetime{0}%{0}ppm{0}", extraSeperator));

            for (int i = 0; i < graphData.Count; i++) {
                SensorChartData cData = graphData[i];
                string co2Value = cData.Value.ToString();
                // Cultures with a decimal comma would split the value into two columns, so 3,5
                // becomes 3.5.
                co2Value = co2Value.Replace(",", ".");
                // MeanValue is scaled by 10000 and rounded, so 0.0512 becomes 512.
                string twaValue = Math.Round(cData.MeanValue * 10000f).ToString();
                streamWriter.WriteLine(string.Format("{0}{3}{1}{3}{2}", cData.Date, co2Value, twaValue, extraSeperator));
            }

            streamWriter.Flush();
        }
    }
}
