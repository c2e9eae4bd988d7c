// Stand-in for the driver layer's power-meter interface: the parts of the meter driver that
// PowerSensorWithEPM calls.
using Agilent.Etms.Drivers;

namespace Agilent.Etms.Drivers.Interfaces
{
    public interface IPowerMeter
    {
        IDirectIO DirectIOCommands { get; }
        int DeviceTimeOutmSec { get; set; }
        PwrMtrSensorSetup SensorSetup { get; }
        PwrMtrCalibration Calibration { get; }
        PwrMtrSystemCommands PwrMtrSystem { get; }
        PwrMtrStatus Status { get; }
        PwrMtrTriggering Triggering { get; }
        PwrMtrDisplay Display { get; }
        PwrMtrChannelSetup ChannelSetup { get; }
        PwrMtrSimpleCommandSet SimpleCommandSet { get; }
        PwrMtrMeasurementAcquisition MeasurementAcquisition { get; }
    }
}
