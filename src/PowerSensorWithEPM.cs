/*
 * Adapts a power meter, reached through an IDirectIO connection, to the IPowerSensor and
 * IInstrument contracts by forwarding each call to a PowerMeter wrapper for the selected channel.
 * Property setters store the requested value in a field and then send the matching setting, so
 * getters return stored values rather than reading the meter back. Every sensor command is
 * addressed to Channel, and setting Channel clears the stored model so the next ModelNumber read
 * queries the newly selected sensor. Several operations catch meter failures, returning false or a
 * default value, or rethrowing a general Exception with a short message.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Agilent.Etms.Drivers;
using Agilent.TMFramework.ComponentModel;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;


namespace Agilent.Etms.MeasurementDrivers
{
    public class PowerSensorWithEPM : IPowerSensor, IInstrument
    {
        /// <summary>
        /// Created in the constructor; every command in this class goes through this wrapper.
        /// </summary>
        IPowerMeter mPowerMeter = null;
        /// <summary>
        /// Stored sensor model for the current channel; empty means the meter has not been asked
        /// yet.
        /// </summary>
        string mModelNumber = "";

        /// <summary>
        /// These defaults are not sent to the meter at construction; getters report them until the
        /// matching setter runs.
        /// </summary>
        PwrMtrChannel mChannel = PwrMtrChannel.A;
        String mTriggerMode = PropertyValidator.FreeRun;
        int mResolution = 3;
        int mReadingsPerSecond = 20;
        /// <summary>
        /// -1 stands for automatic averaging, as the NumAverages setter handles it.
        /// </summary>
        int mNumAverages = -1;
        String mSensorRange = "Auto";
        double mFrequency_MHz = 50;

        public PowerSensorWithEPM(IDirectIO directIO)
        {
            mPowerMeter = new PowerMeter(directIO);
        }

        public IPowerMeter PowerMeter { get { return mPowerMeter; } }
        public PwrMtrChannel Channel
        {
            // Asks the meter for its identity and splits the reply on commas; if the model field
            // holds a "U" anywhere, channel A is used whatever value was passed. A reply with
            // fewer fields than DeviceIDFields.Model needs throws on the index.
            set
            {
                string response = "";
                PowerMeter.DirectIOCommands.WriteDevice("*idn?");
                PowerMeter.DirectIOCommands.ReadDevice(ref response);
                string [] idParts = response.Split(',');
                if (idParts[(int)DeviceIDFields.Model].Contains("U"))
                {
                    mChannel = PwrMtrChannel.A;
                }
                else
                {
                    mChannel = value;
                }
                // The cached sensor model belongs to the channel set before, so it is read again.
                mModelNumber = "";
            }
            get
            {
                return mChannel;
            }
        }
        public string ModelNumber
        {
            get
            {
                // The model is cached after the first non-empty reply, until Channel is set again.
                if (String.IsNullOrEmpty(mModelNumber))
                {
                    // Builds the query from the channel's enum value; for a value of 1 the command
                    // is "SERVice:SENSor1:TYPE?". An empty reply leaves the field empty, so the
                    // next read queries again.
                    StringBuilder sb = new StringBuilder("SERVice:SENSor");
                    sb.Append((Int32)Channel);
                    sb.Append(":TYPE?");
                    mModelNumber = QueryDevice(sb.ToString());
                    return mModelNumber;
                }
                else return mModelNumber;
            }
        }

        public string SerialNumber
        {
            get
            {
                // Only E-series sensors are asked for a serial number; any other sensor gives the
                // literal "NotESeries". The result is not stored, so each read queries the meter.
                bool isDualRange = PowerMeter.SensorSetup.IsSensorESeries(Channel);

                if (isDualRange)
                {
                    StringBuilder sb = new StringBuilder("SERVice:SENSor");
                    sb.Append((Int32)Channel);
                    sb.Append(":SNUM?");
                    return QueryDevice(sb.ToString());
                }
                else
                    return "NotESeries";

            }
        }

        #region Interface Methods

        void SetMeterFrequency(double frequency_MHz)
        {
            // Converts to hertz for the meter; the default 50 MHz is sent as 5e7 Hz.
            PowerMeter.SensorSetup.SetFrequencyHz(Channel, PwrMtrSensorFrequencyType.DecimalMultiplier, frequency_MHz * 1e6);
        }
        /// <summary>
        /// Returns the reading unchanged; the three power reads all pass through here, so they
        /// return the meter's values as read.
        /// </summary>
        double GetCorrectedPower(double power)
        {
            return power;
        }

        public bool CalMeter()
        {
            // Calibrates with the meter's user prompt shown, then reports the operation-complete
            // state; any exception becomes false.
            try
            {
                PowerMeter.Calibration.CalibratePowerMeter(Channel, DisplayUserPrompt.Yes);
                return PowerMeter.PwrMtrSystem.OperationComplete;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The flag is not used; this overload behaves exactly as CalMeter().
        /// </summary>
        public bool CalMeter(bool bypassConnectionPrompts)
        {
            return CalMeter();
        }

        public bool ZeroMeter()
        {
            // Same pattern as CalMeter: zero with prompt, report completion, and turn any
            // exception into false.
            try
            {
                PowerMeter.Calibration.ZeroPowerMeter(Channel, DisplayUserPrompt.Yes);
                return PowerMeter.PwrMtrSystem.OperationComplete;
            }
            catch
            {
                return false;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string TriggerMode
        {
            get { return mTriggerMode; }
            set
            {
                // The value is stored before any command is sent, so it stays stored even when the
                // command fails. A string matching no case is stored, sends nothing and raises
                // nothing.
                mTriggerMode = value;
                try
                {
                    switch (mTriggerMode)
                    {
                        case PropertyValidator.FreeRun:
                            PowerMeter.Triggering.InitiateContinousState(Channel, OnOff.On);
                            break;
                        // Continuous triggering is turned off first so the meter takes one reading
                        // on the immediate trigger.
                        case PropertyValidator.Immediate:
                            PowerMeter.Triggering.InitiateContinousState(Channel, OnOff.Off);
                            PowerMeter.Triggering.SetTriggerImmediate(Channel);
                            break;
                        // Only the trigger delay is enabled; the continuous state is left as it
                        // was.
                        case PropertyValidator.WithDelay:
                            PowerMeter.Triggering.SetTriggerDelayState(Channel, OnOff.On);
                            break;
                    }
                }
                catch
                {
                    // The message carries the requested mode; the original exception is not
                    // attached.
                    throw new Exception(string.Format("Invalid trigger mode -> {0}", mTriggerMode));

                }
            }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int Resolution
        {
            get { return mResolution; }
            set
            {
                // Values are capped at 4 but not raised: 7 becomes 4, while 0 is stored as 0 and
                // the meter is set to 3 digits by the default case.
                mResolution = Math.Min(4, value);
                // Reading ModelNumber may query the meter here; for sensor models starting with
                // "U" no display command is sent at all.
                if (!ModelNumber.StartsWith("U"))
                {
                    switch (mResolution)
                    {
                        case 1:
                            PowerMeter.Display.SetWindowResolution(Channel, PwrMtrDisplayResolution.Digit_1id);
                            break;
                        case 2:
                            PowerMeter.Display.SetWindowResolution(Channel, PwrMtrDisplayResolution.Digit_2id);
                            break;
                        case 3:
                            PowerMeter.Display.SetWindowResolution(Channel, PwrMtrDisplayResolution.Digit_3id);
                            break;
                        case 4:
                            PowerMeter.Display.SetWindowResolution(Channel, PwrMtrDisplayResolution.Digit_4id);
                            break;
                        default:
                            PowerMeter.Display.SetWindowResolution(Channel, PwrMtrDisplayResolution.Digit_3id);
                            break;
                    }
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int ReadingsPerSecond
        {
            get { return mReadingsPerSecond; }
            set
            {
                mReadingsPerSecond = value;

                // Only 40 and 200 select faster speeds; any other value, such as 100, sets the
                // 20-reading speed while the getter still returns 100.
                switch (mReadingsPerSecond)
                {
                    case 40:
                        PowerMeter.ChannelSetup.SetChannelSpeed(Channel, PwrMtrChannelSpeed.Fast40);
                        break;
                    case 200:
                        PowerMeter.ChannelSetup.SetChannelSpeed(Channel, PwrMtrChannelSpeed.VeryFast200);
                        break;
                    default:
                        PowerMeter.ChannelSetup.SetChannelSpeed(Channel, PwrMtrChannelSpeed.Normal20);
                        break;
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int NumAverages
        {
            get { return mNumAverages; }
            set
            {
                mNumAverages = value;
                // Auto averaging is set outside the try, so its failures reach the caller
                // unchanged, while a failing count is rethrown as a general Exception.
                if (mNumAverages == -1)
                    SetAveragingToAuto();
                else
                {
                    try
                    {
                        PowerMeter.SimpleCommandSet.SetAveragingCount(Channel, mNumAverages);
                    }
                    catch
                    {
                        throw new Exception("could not set number of averages on power meter");
                    }
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SensorRange
        {
            get { return mSensorRange; }
            set
            {
                mSensorRange = value;
                try
                {
                    // Auto turns auto ranging on, Low and High select a fixed range; other strings
                    // are stored and nothing is sent.
                    switch (mSensorRange)
                    {
                        case PropertyValidator.Auto:
                            PowerMeter.SensorSetup.SetAutoRangeState(Channel, OnOff.On);
                            break;
                        case PropertyValidator.Low:
                            PowerMeter.SensorSetup.SetRange(Channel, PwrMtrSensorRange.Low);
                            break;
                        case PropertyValidator.High:
                            PowerMeter.SensorSetup.SetRange(Channel, PwrMtrSensorRange.High);
                            break;
                    }
                }
                catch
                {
                    throw new Exception("Could not set sensor range");
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public double Frequency_MHz
        {
            get { return mFrequency_MHz; }
            set
            {
                mFrequency_MHz = value;
                SetMeterFrequency(mFrequency_MHz);
            }
        }

        public void SetAveragingToAuto()
        {
            // Chooses frequency-based auto averaging; mNumAverages is not changed here.
            PowerMeter.ChannelSetup.SetAutoAveragingType(Channel, PwrMtrAutoAveraging.UseFrequency);
        }
        #endregion

        #region IInstrument(TemporaryLib.MeasurementDrivers) Members


        public double ReadPower()
        {
            // The three power reads differ only in the acquisition call made on the channel.
            double power = PowerMeter.MeasurementAcquisition.ReadExpectedPower(Channel);
            return GetCorrectedPower(power);
        }
        public double MeasPower()
        {
            double power = PowerMeter.MeasurementAcquisition.MeasureExpectedPower(Channel);
            return GetCorrectedPower(power);
        }
        public double FetchPower()
        {
            double power = PowerMeter.MeasurementAcquisition.FetchExpectedPower(Channel);
            return GetCorrectedPower(power);
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string FWRev
        {
            get
            {
                String fwRev = "0";
                // Only the indexing is guarded: an identity with too few comma-separated fields
                // gives "0", while a failure in Identity or Split reaches the caller.
                String identity = PowerMeter.PwrMtrSystem.Identity;
                String[] parts = identity.Split(',');
                try
                {
                    fwRev = parts[(int)DeviceIDFields.FWRev].Trim();
                }
                catch
                {
                }
                return fwRev;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Int32 TimeOut_ms
        {
            // Read from the wrapper each time rather than stored in this class.
            get { return Convert.ToInt32(PowerMeter.DeviceTimeOutmSec); }
            set { PowerMeter.DeviceTimeOutmSec = value; }
        }
        public void ClearStatus()
        {
            PowerMeter.Status.ClearStatus();
        }
        public void Reset()
        {
            PowerMeter.DirectIOCommands.Clear();
            PowerMeter.PwrMtrSystem.Reset();
        }
        public string GetError()
        {
            // GetError and GetErrorText return the same message.
            return PowerMeter.PwrMtrSystem.SystemErrorMessage;
        }
        public string GetErrorText()
        {
            return PowerMeter.PwrMtrSystem.SystemErrorMessage;
        }
        public int GetErrorNumber()
        {
            string errString = GetError();
            int errNum = 0;
            try
            {
                // Takes the text before the first comma, so "-113,Undefined header" gives -113;
                // text that does not parse also gives 0, the same as "0,No error".
                errNum = Convert.ToInt32(errString.Split(',')[0]);
            }
            catch
            {
            }
            return errNum;
        }

        public void ClearErrorQueue()
        {
            PowerMeter.PwrMtrSystem.ClearSystemErrorQueue();
        }
        /// <summary>
        /// The flag is not used; this overload behaves as ClearErrorQueue().
        /// </summary>
        public void ClearErrorQueue(bool writeToLogfile)
        {
            ClearErrorQueue();
        }
        public bool OperationComplete()
        {
            return PowerMeter.PwrMtrSystem.OperationComplete;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Write and read run back to back on the same session so the read returns this command's
        /// reply.
        /// </summary>
        string QueryDevice(string command)
        {
            String response = "";
            PowerMeter.DirectIOCommands.WriteDevice(command);
            PowerMeter.DirectIOCommands.ReadDevice(ref response);
            return response;
        }
        #endregion


        #region IPowerMeter Members


        public bool IsDualRange
        {
            get
            {
                // Same E-series check as SerialNumber, queried on every read.
                return PowerMeter.SensorSetup.IsSensorESeries(Channel);
            }
        }

        #endregion


        #region IInstrument Members

        /// <summary>
        /// Timeout_ms is not used; true means the operation-complete command returned without an
        /// exception.
        /// </summary>
        public bool OperationComplete(int Timeout_ms)
        {
            try
            {
                PowerMeter.SimpleCommandSet.OPC();
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
