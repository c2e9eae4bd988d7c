/*
 * Declares a power sensor on one meter channel: identity reads (model, serial number, dual range),
 * calibration and zeroing that report success as a bool, and measurement settings such as trigger
 * mode, resolution, averaging, range and frequency in MHz.
 */
using Agilent.Etms.Drivers;

namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    public interface IPowerSensor
    {
        PwrMtrChannel Channel { get; set; }
        string ModelNumber { get; }
        string SerialNumber { get; }
        bool IsDualRange { get; }
        bool CalMeter();
        bool CalMeter(bool bypassConnectionPrompts);
        bool ZeroMeter();
        string TriggerMode { get; set; }
        int Resolution { get; set; }
        int ReadingsPerSecond { get; set; }
        int NumAverages { get; set; }
        string SensorRange { get; set; }
        double Frequency_MHz { get; set; }
        void SetAveragingToAuto();
    }
}
