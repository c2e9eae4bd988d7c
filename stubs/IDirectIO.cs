// Stand-in for the driver layer's I/O port interface: the port to one instrument that the caller
// hands to the drivers.
namespace Agilent.Etms.Drivers.Interfaces
{
    public interface IDirectIO
    {
        void WriteDevice(string command);
        /// <summary>
        /// Reads one reply. A read with nothing to read throws.
        /// </summary>
        void ReadDevice(ref string response);
        /// <summary>
        /// Drops what waits to be read.
        /// </summary>
        void Clear();
        int DeviceTimeOutmSec { get; set; }
    }
}
