using GarreTro.Core.DataParser;
using System.Collections.Generic;

namespace GarreTro.Core.Services
{
    /// <summary>
    /// Opens a mail with sensor chart data, subject and body.
    /// </summary>
    public interface IMailService
    {
        void StartMail(List<SensorChartData> chartData, string subject, string body);
    }
}
