// Stand-in for the driver layer's power-meter driver: each call becomes the meter's SCPI on the
// port that it was handed.
using System;
using System.Globalization;
using Agilent.Etms.Drivers.Interfaces;

namespace Agilent.Etms.Drivers
{
    public class PowerMeter : IPowerMeter
    {
        public PowerMeter(IDirectIO directIO)
        {
            DirectIOCommands = directIO;
            SensorSetup = new PwrMtrSensorSetup(directIO);
            Calibration = new PwrMtrCalibration(directIO);
            PwrMtrSystem = new PwrMtrSystemCommands(directIO);
            Status = new PwrMtrStatus(directIO);
            Triggering = new PwrMtrTriggering(directIO);
            Display = new PwrMtrDisplay(directIO);
            ChannelSetup = new PwrMtrChannelSetup(directIO);
            SimpleCommandSet = new PwrMtrSimpleCommandSet(directIO);
            MeasurementAcquisition = new PwrMtrMeasurementAcquisition(directIO);
        }

        public IDirectIO DirectIOCommands { get; }
        public int DeviceTimeOutmSec
        {
            get { return DirectIOCommands.DeviceTimeOutmSec; }
            set { DirectIOCommands.DeviceTimeOutmSec = value; }
        }
        public PwrMtrSensorSetup SensorSetup { get; }
        public PwrMtrCalibration Calibration { get; }
        public PwrMtrSystemCommands PwrMtrSystem { get; }
        public PwrMtrStatus Status { get; }
        public PwrMtrTriggering Triggering { get; }
        public PwrMtrDisplay Display { get; }
        public PwrMtrChannelSetup ChannelSetup { get; }
        public PwrMtrSimpleCommandSet SimpleCommandSet { get; }
        public PwrMtrMeasurementAcquisition MeasurementAcquisition { get; }
    }

    /// <summary>
    /// One part of the meter driver: holds the port, and writes and asks on it.
    /// </summary>
    public abstract class PwrMtrCommands
    {
        readonly IDirectIO mDirectIO;

        protected PwrMtrCommands(IDirectIO directIO)
        {
            mDirectIO = directIO;
        }

        protected void Write(string format, params object[] args)
        {
            mDirectIO.WriteDevice(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        protected string Query(string format, params object[] args)
        {
            string response = "";
            Write(format, args);
            mDirectIO.ReadDevice(ref response);
            return response.Trim();
        }

        protected static string State(OnOff onOff)
        {
            return onOff == OnOff.On ? "ON" : "OFF";
        }
    }

    public class PwrMtrSensorSetup : PwrMtrCommands
    {
        public PwrMtrSensorSetup(IDirectIO directIO) : base(directIO) { }

        public bool IsSensorESeries(PwrMtrChannel channel)
        {
            return Query("SERVice:SENSor{0}:TYPE?", (int)channel).StartsWith("E");
        }

        public void SetFrequencyHz(PwrMtrChannel channel, PwrMtrSensorFrequencyType type, double frequency_Hz)
        {
            Write("SENS{0}:FREQ {1}", (int)channel, frequency_Hz);
        }

        public void SetAutoRangeState(PwrMtrChannel channel, OnOff state)
        {
            Write("SENS{0}:POW:AC:RANG:AUTO {1}", (int)channel, State(state));
        }

        public void SetRange(PwrMtrChannel channel, PwrMtrSensorRange range)
        {
            Write("SENS{0}:POW:AC:RANG {1}", (int)channel, (int)range);
        }
    }

    public class PwrMtrCalibration : PwrMtrCommands
    {
        public PwrMtrCalibration(IDirectIO directIO) : base(directIO) { }

        public void CalibratePowerMeter(PwrMtrChannel channel, DisplayUserPrompt prompt)
        {
            Write("CAL{0}:ALL", (int)channel);
        }

        public void ZeroPowerMeter(PwrMtrChannel channel, DisplayUserPrompt prompt)
        {
            Write("CAL{0}:ZERO:AUTO ONCE", (int)channel);
        }
    }

    public class PwrMtrSystemCommands : PwrMtrCommands
    {
        public PwrMtrSystemCommands(IDirectIO directIO) : base(directIO) { }

        public bool OperationComplete { get { return Query("*OPC?") == "1"; } }
        public string Identity { get { return Query("*IDN?"); } }
        public string SystemErrorMessage { get { return Query("SYST:ERR?"); } }

        public void Reset()
        {
            Write("*RST");
        }

        public void ClearSystemErrorQueue()
        {
            Write("*CLS");
        }
    }

    public class PwrMtrStatus : PwrMtrCommands
    {
        public PwrMtrStatus(IDirectIO directIO) : base(directIO) { }

        public void ClearStatus()
        {
            Write("*CLS");
        }
    }

    public class PwrMtrTriggering : PwrMtrCommands
    {
        public PwrMtrTriggering(IDirectIO directIO) : base(directIO) { }

        public void InitiateContinousState(PwrMtrChannel channel, OnOff state)
        {
            Write("INIT{0}:CONT {1}", (int)channel, State(state));
        }

        public void SetTriggerImmediate(PwrMtrChannel channel)
        {
            Write("TRIG{0}:IMM", (int)channel);
        }

        public void SetTriggerDelayState(PwrMtrChannel channel, OnOff state)
        {
            Write("TRIG{0}:DEL:AUTO {1}", (int)channel, State(state));
        }
    }

    public class PwrMtrDisplay : PwrMtrCommands
    {
        public PwrMtrDisplay(IDirectIO directIO) : base(directIO) { }

        public void SetWindowResolution(PwrMtrChannel channel, PwrMtrDisplayResolution resolution)
        {
            Write("DISP:WIND{0}:RES {1}", (int)channel, (int)resolution);
        }
    }

    public class PwrMtrChannelSetup : PwrMtrCommands
    {
        public PwrMtrChannelSetup(IDirectIO directIO) : base(directIO) { }

        public void SetChannelSpeed(PwrMtrChannel channel, PwrMtrChannelSpeed speed)
        {
            Write("SENS{0}:SPE {1}", (int)channel, (int)speed);
        }

        public void SetAutoAveragingType(PwrMtrChannel channel, PwrMtrAutoAveraging type)
        {
            Write("SENS{0}:AVER:COUN:AUTO ON", (int)channel);
        }
    }

    public class PwrMtrSimpleCommandSet : PwrMtrCommands
    {
        public PwrMtrSimpleCommandSet(IDirectIO directIO) : base(directIO) { }

        public void SetAveragingCount(PwrMtrChannel channel, int count)
        {
            Write("SENS{0}:AVER:COUN {1}", (int)channel, count);
        }

        /// <summary>
        /// Asks "*OPC?" and reads the reply; throws where none comes.
        /// </summary>
        public void OPC()
        {
            Query("*OPC?");
        }
    }

    public class PwrMtrMeasurementAcquisition : PwrMtrCommands
    {
        public PwrMtrMeasurementAcquisition(IDirectIO directIO) : base(directIO) { }

        public double ReadExpectedPower(PwrMtrChannel channel)
        {
            return Convert.ToDouble(Query("READ{0}?", (int)channel), CultureInfo.InvariantCulture);
        }

        public double MeasureExpectedPower(PwrMtrChannel channel)
        {
            return Convert.ToDouble(Query("MEAS{0}?", (int)channel), CultureInfo.InvariantCulture);
        }

        public double FetchExpectedPower(PwrMtrChannel channel)
        {
            return Convert.ToDouble(Query("FETC{0}?", (int)channel), CultureInfo.InvariantCulture);
        }
    }
}
