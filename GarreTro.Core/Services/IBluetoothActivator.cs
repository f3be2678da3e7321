using System.Threading.Tasks;

namespace GarreTro.Core.Services
{
    /// <summary>
    /// Asks the platform to turn Bluetooth on; resolves with success.
    /// </summary>
    public interface IBluetoothActivator
    {
        Task<bool> Enable();
    }
}
