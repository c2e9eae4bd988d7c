/*
 * Drives a spectrum analyzer over the text command channel inherited from InstrumentBase. It sends
 * SCPI-style strings with WriteDevice and reads replies with ReadDevice or QueryDevice. Most
 * settings are properties whose setters write a command and cache the value in a private field;
 * some getters re-query the instrument and others return only the cache. ModelType is identified
 * once from the *IDN? reply and cached, and it steers many commands between a PSA branch and an
 * X-series branch. InitializeObjectVariables returns every cache to its unknown marker, and Preset
 * calls it after presetting the instrument so that cached values do not outlive the preset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Agilent.Apa.MfgTools.MfgUtils;
using Agilent.Etms.Drivers;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.MeasurementDrivers.Interfaces;


using System.Globalization;
using System.Threading;


namespace Agilent.Etms.MeasurementDrivers
{
    /// <summary>
    /// Cache-only getters such as ReferenceLevel_dBm, NumAverages, Attenuation_dB and HoldType
    /// reflect only values set through this class since the last InitializeObjectVariables. A
    /// setting changed by any other route is not seen until the matching setter runs again.
    /// </summary>
    public class XsaSpectrumAnalyzer : InstrumentBase, ISpectrumAnalyzer
    {
        /// <summary>
        /// Cached settings use double.NaN to mean not yet known. Getters such as Frequency_MHz
        /// query the instrument once and keep the converted result. Cache-only getters such as
        /// ReferenceLevel_dBm return NaN until their setter runs.
        /// </summary>
        double mFrequency_MHz = double.NaN;
        double mSpan_MHz = double.NaN;
        double mReferenceLevel_dBm = double.NaN;
        double mReferenceLevel_mV = double.NaN;
        double mResolutionBandwidth_MHz = double.NaN;
        double mVideoBandwidth_MHz = double.NaN;
        /// <summary>
        /// A negative count means unknown. SweepNumPoints queries the instrument only while this
        /// value stays below zero.
        /// </summary>
        int mSweepNumPoints = -1;
        bool mContinuousSweepState;
        bool mInternalPreampOn;
        /// <summary>
        /// UNKNOWN makes ModelType send *IDN? on its next read. Any other value, UNSUPPORTED
        /// included, is reused without a query.
        /// </summary>
        SpecAnalyzerModelType mModelType = SpecAnalyzerModelType.UNKNOWN;
        string mMarkerFunction = "Off";
        string mMarkerType = "Off";
        string mVerticalScaleType = "LOG";
        /// <summary>
        /// The averaging count and the attenuation both hold -999 after InitializeObjectVariables,
        /// and their getters return that value until one is set.
        /// </summary>
        int mNumAverage;
        int mAttenuation_dB;
        bool mInternalReferenceState;
        bool mInternalReferenceOutState;
        /// <summary>
        /// ValidRFPaths builds this list lazily, and InitializeObjectVariables resets it to null so
        /// that options are read again after a preset.
        /// </summary>
        List<string> mValidRFPaths;
        /// <summary>
        /// Trace hold mode. The value OFF stands for plain write mode, and NumAverages checks for
        /// it before turning averaging on.
        /// </summary>
        string mHoldType = "OFF";
        /// <summary>
        /// Center frequency seen on the previous IsBandSwitch read. It starts as NaN, and any
        /// comparison with NaN is false, so the first read never reports a band switch.
        /// </summary>
        double mLastFrequency_MHz = double.NaN;
        string mTraceAverageType = "RMS";
        double mYscale_dB = 10.0;
        string mTraceDetector;

        /// <summary>
        /// Passes the I/O channel to the base and then puts every cache into its unknown state.
        /// InitializeObjectVariables only assigns fields, so nothing is sent to the instrument
        /// here.
        /// </summary>
        public XsaSpectrumAnalyzer(IDirectIO directIO)
            : base(directIO)
        {
            InitializeObjectVariables();
        }

        #region Helpers
        /// <summary>
        /// Starts a full alignment with CAL:ALL? and waits a fixed time instead of polling. It then
        /// reads the pending reply and checks the calibration questionable register. Any nonzero
        /// register value, from any of the listed failure bits, makes the result false.
        /// </summary>
        private bool RunAllAlignments()
        {
            int timeToWait = 30000;     // timeToWait is the minimum 30 seconds in an MXA
            // Model numbers containing N9030 wait 150 s and every other model waits 60 s, so the
            // starting value of 30000 never takes effect.
            if (ModelNumber.Contains("N9030"))
                timeToWait = 150000;    // PXA needs more time to alignment
            else
                timeToWait = 60000;     // MXA needs only 1 minute to align
            WriteDevice("CAL:ALL?");
            // The reply to CAL:ALL? is read after the sleep and discarded; only the register query
            // below decides the result.
            System.Threading.Thread.Sleep(timeToWait);
            ReadDevice();
            // Check ALIGN? Questionable Register
            int readValue;
            QueryDevice("STAT:QUES:CAL?", out readValue);

            // Bit 0 indicates MISCELLANEOUS Alignment Failure
            // Bit 1 indicates IF Alignment Failure
            // Bit 2 indicates IQ Alignment Failure
            // Bit 3 indicates ADC Alignment Failure
            // Bit 4 indicates RF Alignment Failure
            // Bit 5 indicates IF Flatness Alignment Failure

            if (readValue > 0)
            {
                // For example, a register value of 16 (bit 4) or 1 (bit 0) returns false, and 0
                // returns true.
                return false;
            }
            return true;
        }
        #endregion

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string PhNoiseOptimization
        {
            // Write-only. Only MXA and PXA models receive a command, and for every other ModelType
            // the value is silently ignored. Reading ModelType may itself send *IDN? the first
            // time. Auto turns automatic synthesis selection on, and any other string is inserted
            // unchecked into the STATe command.
            set
            {
                if (ModelType == SpecAnalyzerModelType.MXA || ModelType == SpecAnalyzerModelType.PXA)
                {
                    if (value == "Auto")
                        WriteDevice(":SENSe:FREQuency:SYNThesis:AUTO:STATe ON");
                    else
                        WriteDevice(String.Format(CultureInfo.InvariantCulture, ":SENSe:FREQuency:SYNThesis:STATe {0}", value));
                }
            }
        }
        #region ISpectrumAnalyzer Members

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double Frequency_MHz
        {
            // Queries the instrument only while the cache is NaN. The instrument answers in hertz,
            // so 1.5e9 becomes 1500 MHz. Later reads return the cache without any I/O.
            get 
            {
                double val;
                if (Double.IsNaN(mFrequency_MHz))
                {
                    QueryDevice("FREQ:CENT?", out val);
                    mFrequency_MHz = val / 1000000.0;
                }
                return mFrequency_MHz;
            }
            // Sends the value with an explicit MHz unit and caches it as given. Whatever value the
            // instrument ends up using is not read back.
            set 
            {
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "FREQ:CENT {0} MHz", value));
                mFrequency_MHz = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double FrequencySpan_MHz
        {
            // Follows the same lazy pattern as Frequency_MHz: one FREQ:SPAN? query converted from
            // hertz, then the cache. A cached 0 means zero span, and in that case MarkerFunction
            // and MarkerSetBand work in sweep time instead of frequency.
            get
            {
                double val;
                if (Double.IsNaN(mSpan_MHz))
                {
                    QueryDevice("FREQ:SPAN?", out val);
                    mSpan_MHz = val / 1000000.0;
                }
                return mSpan_MHz;
            }
            set
            {
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "FREQ:SPAN {0} MHz", value));
                mSpan_MHz = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double ReferenceLevel_dBm
        {
            // Never queries the instrument. It returns NaN until the setter has run since the last
            // InitializeObjectVariables.
            get
            {
                return mReferenceLevel_dBm;
            }
            set
            {
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "DISP:WIND:TRACE:Y:RLEV {0} dBm", value));
                mReferenceLevel_dBm = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double ReferenceLevel_mV
        {
            // Independent of ReferenceLevel_dBm. Setting one does not update the other's cache, so
            // each getter reflects only its own setter.
            get
            {
                return mReferenceLevel_mV;
            }
            set
            {
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "DISP:WIND:TRACE:Y:RLEV {0} mV", value));
                mReferenceLevel_mV = value;
            }
        }

        /// <summary>
        /// Resolution Bandwidth in MHz. Set to -1 for Auto-Set
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double ResolutionBandwidth_MHz
        {
            // Always re-queries the instrument. The reply in hertz is stored in the field and
            // scaled to MHz on return; for example, 3e6 Hz gives 3 MHz. The field is read nowhere
            // else after the query overwrites it, so it serves only as scratch storage for this
            // getter.
            get
            {
                QueryDevice("BAND:RES?", out mResolutionBandwidth_MHz);
                return mResolutionBandwidth_MHz * 1e-6;
            }
            set
            {
                mResolutionBandwidth_MHz = value;

                // Zero or any negative value, such as the documented -1, selects automatic
                // bandwidth. Positive values are sent in MHz.
                if (value <= 0)
                {
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "BAND:RES:AUTO ON"));
                }
                else
                {
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "BAND:RES {0} MHZ", value));
                }

            }
        }

        /// <summary>
        /// Video Bandwidth in MHz.  Set to -1 for Auto-Set
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double VideoBandwidth_MHz
        {
            get
            {
                // Follows the same pattern as ResolutionBandwidth_MHz: always queried, converted
                // from hertz to MHz, with the field used only as query output.
                QueryDevice("BAND:VID?", out mVideoBandwidth_MHz);
                return mVideoBandwidth_MHz * 1e-6;
            }
            set
            {
                mVideoBandwidth_MHz = value;

                // Values of zero or below turn on automatic video bandwidth. For example, -1 sends
                // BAND:VID:AUTO ON and 0.003 sends BAND:VID 0.003 MHZ.
                if (value <= 0)
                {
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "BAND:VID:AUTO ON"));
                }
                else
                {
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "BAND:VID {0} MHZ", value));
                }
            }
        }

        /// <summary>
        /// Sweep Time in seconds. Set to less than 1e-6 for auto-set
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double SweepTime_s
        {
            get
            {
                // Always queries the instrument. The reply is trimmed and parsed with the
                // invariant culture, so a reply with a decimal point parses under any machine
                // locale. A reply that is not a number throws FormatException.
                return Convert.ToDouble(QueryDevice("SWEEP:TIME?").Trim(), CultureInfo.InvariantCulture);
            }
            set
            {
                // Anything under one microsecond, including 0 and negative values, selects
                // automatic sweep time. For example, 0.05 sends SWEEP:TIME 0.05 S.
                if (value < 1e-6)
                {
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "SWEEP:TIME:AUTO ON"));
                }
                else
                {
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "SWEEP:TIME {0} S", value));
                }
            }
        }

        /// <summary>
        /// This controls whether the SA is in continuous sweep mode or not. 
        /// TRUE sets it for Continuous, FALSE for arm-and-wait
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool SweepContinuousState
        {
            get
            {
                // Returns the cache only. It starts true after InitializeObjectVariables and
                // changes only through this setter.
                return mContinuousSweepState;
            }
            set
            {
                if (value)
                    WriteDevice(string.Format("INIT:CONT ON"));
                else
                    WriteDevice(string.Format("INIT:CONT OFF"));

                mContinuousSweepState = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool PreampOnState
        {
            get
            {
                return mInternalPreampOn;
            }
            set
            {
                // The cache is updated before the writes, so it reports the new state even if a
                // write below throws.
                mInternalPreampOn = value;
                if (value)
                {
                    WriteDevice(string.Format("POWER:GAIN:STATE ON"));

                    // we need to set power gain band to full if preamp is ON
                    if (ModelNumber.Contains("N90"))
                        WriteDevice("POWER:GAIN:BAND FULL");
                }
                else
                    WriteDevice(string.Format("POWER:GAIN:STATE OFF"));
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SweepNumPoints
        {
            get
            {
                // Queries only while the cache is negative, which is the case after construction
                // or InitializeObjectVariables. ReadTrace does not use this cache and queries the
                // point count itself.
                if (mSweepNumPoints < 0)
                    QueryDevice("SWEEP:POINTS?", out mSweepNumPoints);
                return mSweepNumPoints;
            }
            set
            {
                // Cached before the write, without reading back the count the instrument accepted.
                mSweepNumPoints = value;
                WriteDevice(String.Format("SWEEP:POINTS {0}", value));
            }
        }



        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double PeakSearchThreshold
        {
            get
            {
                // Reads the threshold from the instrument on every call; nothing is cached.
                return Convert.ToDouble(QueryDevice("CALC:MARK:PEAK:THRE?").Trim(), CultureInfo.InvariantCulture);
            }
            set
            {
                // On every set, threshold use is switched on before the level is written.
                WriteDevice("CALC:MARK:PEAK:THR:STATE 1");
                WriteDevice("CALC:MARK:PEAK:THR " + value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int NumAverages
        {
            // Cache only, and -999 until the first set.
            get
            { return mNumAverage; }
            set
            {
                mNumAverage = value;
                // Counts below 2 switch averaging off. Otherwise the count is written, but
                // averaging is switched on only when HoldType is OFF. For example, 10 averages
                // with hold type MAXH writes only the count; the HoldType setter later turns
                // averaging on when hold returns to OFF.
                if (value < 2)
                {
                    WriteDevice(string.Format("AVERAGE:STATE OFF"));
                }
                else
                {
                    WriteDevice(string.Format("AVERAGE:COUNT {0}", value));
                    if (mHoldType == "OFF")
                    {
                        WriteDevice(string.Format("AVERAGE:STATE ON"));
                    }
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Attenuation_dB
        {
            get
            { return mAttenuation_dB; }
            set
            {
                mAttenuation_dB = value;
                // Any negative value selects automatic attenuation, so -1 sends
                // POWER:ATTENUATION:AUTO ON. Values of 0 and above are sent in dB.
                if (value < 0)
                {
                    WriteDevice(string.Format("POWER:ATTENUATION:AUTO ON"));
                }
                else
                {
                    WriteDevice(string.Format("POWER:ATTENUATION {0} DB", value));
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool InternalReferenceState
        {
            get
            {
                // Always queries the instrument and refreshes the cache. Any reply other than
                // exactly INT, including EXT or a reply with extra characters, reads as false.
                string returnValue = QueryDevice("ROSC:SOUR?");

                if (returnValue == "INT")
                    mInternalReferenceState = true;
                else
                    mInternalReferenceState = false;
                return mInternalReferenceState;
            }
            set
            {

                mInternalReferenceState = value;
                // The setter caches before writing. It offers only INT or EXT, not the SENS type
                // that FrequencyReferenceInType accepts.
                if (value)
                    WriteDevice("ROSC:SOUR INT");
                else
                    WriteDevice("ROSC:SOUR EXT");


            }

        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool InternalReferenceOutState
        {
            get
            {
                return mInternalReferenceOutState;
            }

            set
            {
                // x-series models do not support setting the reference output
                if (ModelNumber.Contains("N90"))
                { 
                    // For model numbers containing N90, nothing is sent and the cache is forced to
                    // true whatever value was given, so the getter reports true on those models.
                    mInternalReferenceOutState = true;
                }
                else
                {
                    mInternalReferenceOutState = value;
                    if (value)
                        WriteDevice("ROSC:OUTP:STATE ON");
                    else
                        WriteDevice("ROSC:OUTP:STATE OFF");
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SpecAnalyzerModelType ModelType
        {
            // Identifies the model once from the *IDN? reply, using substring tests in the order
            // shown; the first match wins. An unrecognized reply is cached as UNSUPPORTED, so
            // *IDN? is not sent again until InitializeObjectVariables resets the field.
            get
            {
                if (mModelType == SpecAnalyzerModelType.UNKNOWN)
                {

                    string idnString = QueryDevice("*IDN?");

                    // For example, a reply containing N9020A becomes MXA, and a reply containing
                    // none of the listed strings becomes UNSUPPORTED.
                    if (idnString.Contains("E4440A") || idnString.Contains("E4443A") || idnString.Contains("E4445A") || idnString.Contains("E4446A") || idnString.Contains("E4448A"))
                    {
                        mModelType = SpecAnalyzerModelType.PSA;
                    }
                    else if (idnString.Contains("N9020A"))
                    {
                        mModelType = SpecAnalyzerModelType.MXA;
                    }
                    else if (idnString.Contains("N9030"))
                    {
                        mModelType = SpecAnalyzerModelType.PXA;
                    }
                    else if (idnString.Contains("N9040"))
                    {
                        mModelType = SpecAnalyzerModelType.UXA;
                    }
                    else
                    {
                        mModelType = SpecAnalyzerModelType.UNSUPPORTED;
                    }
                }
                return mModelType;
            }
        }

        #region Marker Functions
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string MarkerFunction
        {
            get
            {
                return mMarkerFunction;
            }
            set
            {
                // The accepted values are Band, Off and Noise. The cache is set just before each
                // write, and any other value throws without changing the cache.
                switch (value)
                {
                    case "Band":
                        mMarkerFunction = value;
                        WriteDevice("CALC:MARK:FUNC BPOW");
                        // In zero span the band is set in sweep time, trimming 5% from each end.
                        // For a 0.2 s sweep this passes 0.01 s and 0.19 s. FrequencySpan_MHz may
                        // send one query if its cache is NaN.
                        if (FrequencySpan_MHz == 0.0)
                            MarkerSetBand(SweepTime_s / 20, SweepTime_s * 0.95);
                        break;
                    case "Off":
                        mMarkerFunction = value;
                        WriteDevice("CALC:MARK:FUNC OFF");
                        break;
                    case "Noise":
                        mMarkerFunction = value;
                        WriteDevice("CALC:MARK:FUNC NOIS");
                        break;
                    default:
                        throw new Exception("INVALID MARKER TYPE in Marker Function");
                }
            }
        }


        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string MarkerType
        {
            get
            {
                return mMarkerType;
            }
            set
            {
                // Normal, FrequencyCount and Off are accepted. The cache changes only after a
                // successful write, so an invalid value throws and keeps the previous type.
                // MarkerRead and MarkerReadXAxis choose their queries from this cache.
                switch (value)
                {
                    case "Normal":
                        WriteDevice("CALC:MARK:STATE ON");
                        break;
                    case "FrequencyCount":
                        WriteDevice("CALC:MARK:FCO:STATE ON");
                        break;
                    case "Off":
                        WriteDevice("CALC:MARK:STATE OFF");
                        break;
                    default:
                        throw new Exception("INVALID Marker Type in SADriver");
                }

                mMarkerType = value;
            }
        }
        #endregion

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string RFPath
        {
            set
            {
                // The value is checked against the option-dependent names, and an unsupported path
                // throws before anything is written.
                if (ValidRFPaths.Contains(value))
                {
                    string rfPath;
                    // STD, like any other valid name without its own case, falls to the default
                    // branch and sends STD.
                    switch (value)
                    {
                        case "PreselectorBypass":
                            rfPath = "MPB";
                            break;
                        case "LowNoise":
                            rfPath = "LNP";
                            break;
                        default:
                            rfPath = "STD";
                            break;
                    }

                    WriteDevice(string.Format("POW:MW:PATH {0}", rfPath));
                }
                else
                {
                    throw new Exception(string.Format("{0} is an INVALID RFPath", value));
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected List<string> ValidRFPaths
        {
            get
            {
                // Built once. STD is always valid. PSA models add PreselectorBypass only when
                // Options contains 123, while other models add PreselectorBypass for MPB and
                // LowNoise for LNP. The list is kept until InitializeObjectVariables sets it to
                // null.
                if (mValidRFPaths == null)
                {
                    mValidRFPaths = new List<string>();
                    mValidRFPaths.Add("STD");

                    if (ModelType == SpecAnalyzerModelType.PSA)
                    {
                        // if any of the PSA preselector options are installed
                        if (Options.Contains("123"))
                            mValidRFPaths.Add("PreselectorBypass");
                    }
                    else
                    {
                        if (Options.Contains("MPB"))
                            mValidRFPaths.Add("PreselectorBypass");

                        if (Options.Contains("LNP"))
                            mValidRFPaths.Add("LowNoise");
                    }
                }

                return mValidRFPaths;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string VerticalScaleType
        {
            get
            {
                // Returns the raw reply and caches nothing, so YScale_dB sends this query on every
                // set.
                return QueryDevice("DISP:WIND:TRAC:Y:SPAC?");
            }
            set
            {
                // Only LIN and LOG are accepted, and the match is case-sensitive. Other values
                // throw and leave the cache unchanged.
                switch (value)
                {
                    case "LIN":
                        WriteDevice("DISP:WIND:TRAC:Y:SPAC LIN");
                        break;
                    case "LOG":
                        WriteDevice("DISP:WIND:TRAC:Y:SPAC LOG");
                        break;
                    default:
                        throw new Exception("INVALID Vertical Scale Type in SADriver");
                }
                mVerticalScaleType = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AdcDitherState
        {
            set
            {
                // Write-only, like InputCouplingDCState. No cache is kept, so the current dither
                // state cannot be read back through this class.
                if (value) WriteDevice("ADC:DITH ON");
                else       WriteDevice("ADC:DITH OFF");
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool InputCouplingDCState
        {
            set
            {
                // True selects DC input coupling and false selects AC; nothing is cached.
                if (value) WriteDevice(":INP:COUP DC");
                else WriteDevice(":INP:COUP AC");
            }
        }

        #region Trace Detector
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string TraceDetector
        {
            get
            {
                // Uses a separate write and read instead of QueryDevice. The raw reply is cached
                // in mTraceDetector, but the getter re-queries every time.
                WriteDevice("DET?");
                mTraceDetector = ReadDevice();
                return mTraceDetector;
            }
            set
            {
                // The value is appended verbatim, with no validation and no cache update.
                WriteDevice("DET " + value);
            }
        }
        #endregion

        #region Sweep Type
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SweepType
        {
            get
            {
                // The raw reply is returned as read, with no trimming or caching. The setter
                // appends its value verbatim.
                WriteDevice("SWE:TYPE?");
                return ReadDevice();                
            }
            set
            {
                WriteDevice("SWE:TYPE " + value);
            }
        }
        #endregion

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double PreampMinFreq_MHz
        {
            get
            {
                double minFreq;

                // PSA options are checked in order, so 1DS wins over 110. Each OptionPresent call
                // sends its own *opt? query, so this getter can send up to seven queries.
                if (ModelType == SpecAnalyzerModelType.PSA)
                {
                    // PSA is either 1DS or 110, an option is installed
                    if (OptionPresent("1DS"))
                    {
                        minFreq = 0.1; // 100 kHz
                    }
                    else if (OptionPresent("110"))
                    {
                        minFreq = 10; // 10 MHz
                    }
                    else
                    {
                        // Without any of the listed preamp options, the result is 99000.
                        minFreq = 99000;
                    }
                }
                else
                {
                    // X-series preamp options
                    if (OptionPresent("P03") ||
                        OptionPresent("P08") ||
                        OptionPresent("P13") ||
                        OptionPresent("P26") ||
                        OptionPresent("P43") ||
                        OptionPresent("P44") ||
                        OptionPresent("P50"))
                    {
                        minFreq = 0.1; // 100 kHz
                    }
                    else
                    {
                        minFreq = 99000;
                    }
                }

                return minFreq;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string OperationalStatusByte
        {
            get
            {
                // Returns the raw reply of the operation status query without parsing it.
                // GetStatusOperationRegister instead parses the condition register.
                WriteDevice("STAT:OPER?");
                return ReadDevice();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FrequencyReferenceInType
        {
            get
            {
                string sourceQuery;
                // MXA, PXA and UXA use the TYPE form of the query. PSA, UNSUPPORTED and every
                // other type use the plain source query.
                if (ModelType == SpecAnalyzerModelType.MXA ||
                ModelType == SpecAnalyzerModelType.PXA ||
                ModelType == SpecAnalyzerModelType.UXA)
                    sourceQuery = "ROSC:SOUR:TYPE?";
                else
                    sourceQuery = "ROSC:SOUR?";

                string source = QueryDevice(sourceQuery);

                // Any reply other than exactly INT or EXT is reported as SENS, including an
                // unexpected reply.
                if (source == "INT")
                    return "INT";
                else if (source == "EXT")
                    return "EXT";
                else
                    return "SENS";
            }

            set
            {
                // Validation runs before any write. Values other than INT, EXT and SENS throw, and
                // SENS also throws on PSA models.
                if (value != "INT" && value != "EXT" && value != "SENS")
                    throw new Exception("Invalid FrequencyReferenceInType");

                if ((value == "SENS") && (ModelType == SpecAnalyzerModelType.PSA))
                    throw new Exception("Frequency Reference Type 'SENSE' not available with PSA models");

                string sourceCommand;
                if (ModelType == SpecAnalyzerModelType.MXA ||
                ModelType == SpecAnalyzerModelType.PXA ||
                ModelType == SpecAnalyzerModelType.UXA)
                    sourceCommand = "ROSC:SOUR:TYPE";
                else
                    sourceCommand = "ROSC:SOUR";

                // For example, SENS on an MXA sends ROSC:SOUR:TYPE SENS.
                WriteDevice(sourceCommand + " " + value);
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double PreampMaxFreq_Mhz
        {
            get
            {
                double maxFreq;

                // Uses the same option checks as PreampMinFreq_MHz. With 1DS the ceiling is fixed
                // at 3000 MHz. With 110, or with an X-series preamp option, it is the model's
                // MaxFreq_MHz. With no preamp option it is 0.
                if (ModelType == SpecAnalyzerModelType.PSA)
                {
                    if (OptionPresent("1DS"))
                        maxFreq = 3e3; // 3GHz
                    else if (OptionPresent("110"))
                        maxFreq = MaxFreq_MHz;
                    else
                        maxFreq = 0;
                }
                else
                {
                    if (OptionPresent("P03") ||
                        OptionPresent("P08") ||
                        OptionPresent("P13") ||
                        OptionPresent("P26") ||
                        OptionPresent("P43") ||
                        OptionPresent("P44") ||
                        OptionPresent("P50"))
                        maxFreq = MaxFreq_MHz;
                    else
                        maxFreq = 0;
                }

                return maxFreq;
            }
        }

        private double MaxFreq_MHz
        {
            get
            {
                double maxFreq;

                if (ModelType == SpecAnalyzerModelType.PSA)
                {
                    // PSA limits come from exact model-number equality, so a model number with any
                    // extra text falls through to 0.
                    if (ModelNumber == "E4448A")
                        maxFreq = 50e3; // 50 GHz
                    else if (ModelNumber == "E4447A")
                        maxFreq = 42.98e3; // 42.98Ghz
                    else if (ModelNumber == "E4446A")
                        maxFreq = 44e3; // 44 GHz
                    else if (ModelNumber == "E4445A")
                        maxFreq = 13.2e3; // 13.2 GHz
                    else if (ModelNumber == "E4443A")
                        maxFreq = 6.7e3; // 6.7 GHz
                    else if (ModelNumber == "E4440A")
                        maxFreq = 26.5e3; // 26.5 GHz
                    else
                        maxFreq = 0;
                }
                else
                {
                    // X-series limits come from frequency options checked from highest to lowest,
                    // and the first one present wins. For example, options containing both 526 and
                    // 503 give 26500 MHz. With none of them, the result is 0.
                    if (OptionPresent("550"))
                        maxFreq = 50e3; // 50 GHz
                    else if (OptionPresent("544"))
                        maxFreq = 44e3; // 44GHz
                    else if (OptionPresent("543"))
                        maxFreq = 43e3; //43 GHz
                    else if (OptionPresent("526"))
                        maxFreq = 26.5e3;  // 26.5GHz
                    else if (OptionPresent("513"))
                        maxFreq = 13.6e3;  //13.6 GHz
                    else if (OptionPresent("508"))
                        maxFreq = 8400; // 8.4 GHz
                    else if (OptionPresent("503"))
                        maxFreq = 3.6e3; //3.6 GHz
                    else
                        maxFreq = 0;
                }

                return maxFreq;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ReferenceFrequencyLocked
        {

            get
            {
                // Writes and then reads. The reply is converted with Convert.ToUInt32 under the
                // current culture, and a non-integer reply throws.
                WriteDevice(":STAT:QUES:FREQ?");
                uint referenceState = Convert.ToUInt32(ReadDevice());
                
                // Only bit 1 is tested. A register value of 2 or 6 means unlocked and returns
                // false, while 0 or 5 returns true.
                if ((referenceState & 2) != 0)
                {
                    // the reference is unlocked
                    return false;
                }
                return true;
            }
        }

        #region Hold Type
        /// <summary>
        /// The meaning of the Hold Type values (from instrument Help File) are:
        /// WRITe mode - The display is updated at the end of each sweep. The 
        /// previous trace information is lost unless it was saved in memory.
        /// MAXHold mode - Stores the maximum value of each trace point from all sweeps taken 
        /// since the mode was turned on. The displayed trace contains the maximum signal level 
        /// that was detected at each trace point.
        /// MINHold mode - Stores the minimum value of each trace point from all sweeps taken 
        /// since the mode was turned on. The displayed trace contains the minimum signal level 
        /// that was detected at each trace point.
        /// VIEW mode - Holds displayed trace but continues to send trace data to the Instrument. 
        /// The data is discarded.
        /// BLANK mode - Removes trace from display but continues to send trace data to the Instrument. 
        /// The data is discarded.
        /// AVERage mode - Displays the exponential average of multiple measurements of a single 
        /// data acquisition. The average count determines the weight of the average function. The 
        /// weighting function uses the most recently acquired trace data.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string HoldType
        {
            get
            {
                return mHoldType;
            }
            set
            {
                // PSA models throw before anything else, including the no-change check below.
                if (ModelType == SpecAnalyzerModelType.PSA)
                {
                    throw new Exception("SA model is a PSA.  Setting HoldType is reserved for X-Series analyzers.  Check code and station.");
                }

                // Setting the current value again sends nothing. After InitializeObjectVariables
                // the cache is OFF, so setting OFF right after a preset is skipped.
                if (value == mHoldType) return;

                // Returning to OFF restores write mode. When more than one average is configured,
                // the averaging state is also switched off and then on again.
                if (value == "OFF")
                {
                    WriteDevice(":TRAC:TYPE WRITE");
                    if (mNumAverage > 1)
                    {
                        WriteDevice("AVERAGE:STATE OFF");
                        WriteDevice("AVERAGE:STATE ON");
                    }
                }
                else
                {
                    // Any other value is passed verbatim as the trace type; for example, MAXH
                    // sends :TRAC:TYPE MAXH. After that, NumAverages leaves the averaging state
                    // alone.
                    WriteDevice(":TRAC:TYPE " + value);
                }
                mHoldType = value;
            }
        }
        #endregion
        /// <summary>
        /// Sends *opt? on every call and does a plain substring test, so a short code such as 110
        /// matches wherever those characters appear in the reply.
        /// </summary>
        bool OptionPresent(string option)
        {
            // find *opt? or *opt! for options
            string optString = QueryDevice("*opt?");
            if (optString.Contains(option))
                return true;
            return false;
        }
        #endregion
        
        #region Sweep and Misc Methods

        /// <summary>
        /// Detect if PXA (only PXA has this problem) will hit the RF Prefilter band switch at 3.6GHz
        /// Currently this one is only used in internalization function
        /// </summary>
        bool IsBandSwitch
        {
            get
            {
                bool result = false;
                // Only PXA models can report a switch. It is true when the previous read was below
                // 3600 MHz and the current center frequency is 3600 MHz or more, for example 3000
                // followed by 3700.
                if (ModelType == SpecAnalyzerModelType.PXA)
                {
                    if (mLastFrequency_MHz < 3600.0 && Frequency_MHz >= 3600.0)
                    {
                        result = true;
                    }
                }

                // The last frequency is updated on every read for any model, so a second read at
                // 3700 returns false. Frequency_MHz comes from its cache and queries only if that
                // cache is NaN.
                mLastFrequency_MHz = Frequency_MHz;

                return result;
            }
        }
        /// <summary>
        /// Force a DUT to sweep.
        /// This method will wait for an OPC(Operation Completed) from the instrument
        /// </summary>
        public void TakeSweep()
        {
            // Waits for operation complete by default.
            TakeSweep(true);
        }

        public void TakeSweep(bool waitForOPC)
        {
            WriteDevice("INIT");
            if (waitForOPC)
                OperationComplete();

            // The band-switch check runs after every sweep, whether or not it waited. When the
            // check fires, the measurement is restarted after a 2 s pause and OperationComplete is
            // awaited even if waitForOPC was false.
            if (IsBandSwitch)
            {
                Thread.Sleep(2000); // 1s is not enough and suspect the 1s that Refmeas takes
                RestartMeasurement();
                OperationComplete();
            }
        }

        /// <summary>
        /// Clear averaging without forcing a full sweep, such that the one in progress is the 
        /// up-to-date sweep. Much faster and simple compared to forcing full new sweep with INIT
        /// </summary>
        public void RestartMeasurement()
        {
            // Only sends INIT:REST and does not wait. TakeSweep pairs it with OperationComplete
            // when it needs the restarted data.
            WriteDevice("INIT:REST");
        }

        /// <summary>
        /// Centers the preselector and waits for the operation to complete
        /// </summary>
        public void PreselectorCenter()
        {
            WriteDevice(":POW:RF:PCEN");
            OperationComplete();
        }

        /// <summary>
        /// Find the Peak of the trace and move it to the center frequency
        /// </summary>
        public void MarkerToCenter()
        {
            WriteDevice("CALC:MARK:CENT");
        }

        public void MarkerToXPosition(double position)
        {
            // The position is formatted with the invariant culture and sent with no unit suffix.
            WriteDevice(string.Format(CultureInfo.InvariantCulture, "CALC:MARK:X {0}", position));
        }

        public void MarkerToPeak()
        {
            // The peak search mode is written before each search, so MarkerToPeak and
            // MarkerToParameterPeak each leave their own mode set on the instrument after they
            // return.
            WriteDevice("CALC:MARK:PEAK:SEAR:MODE MAX");
            WriteDevice("CALC:MARK:MAX");
        }

        public void MarkerToParameterPeak()
        {
            WriteDevice("CALC:MARK:PEAK:SEAR:MODE PAR");
            WriteDevice("CALC:MARK:MAX");
        }

        public void MarkerToNextPeakLeft()
        {
            WriteDevice("CALC:MARK:MAX:LEFT");
        }

        public void MarkerToNextPeak()
        {
            WriteDevice("CALC:MARK:MAX:NEXT");
        }

        public void MarkerToNextPeakRight()
        {
            WriteDevice("CALC:MARK:MAX:RIGHT");
        }

        /// <summary>
        /// Depending on mMarkerType, read the value of the marker
        /// </summary>
        public double MarkerRead()
        {
            // Depends only on the cached marker type, so a type chosen by any route other than
            // MarkerType is not seen. FrequencyCount reads the counted X value, and every other
            // type reads the marker's Y value.
            switch (mMarkerType)
            {
                case "FrequencyCount":
                    return Convert.ToDouble(QueryDevice("CALC:MARK:FCO:X?"), CultureInfo.InvariantCulture);
                default:
                    return Convert.ToDouble(QueryDevice("CALC:MARK:Y?"), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Reads the X-Axis Value of the marker
        /// </summary>
        public double MarkerReadXAxis()
        {
            // In FrequencyCount mode this returns the same counted value as MarkerRead.
            switch (mMarkerType)
            {
                case "FrequencyCount":
                    return Convert.ToDouble(QueryDevice("CALC:MARK:FCO:X?"), CultureInfo.InvariantCulture);
                default:
                    return Convert.ToDouble(QueryDevice("CALC:MARK:X?"), CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Sets the Start/Stop positions for the marker band power function
        /// </summary>
        public void MarkerSetBand(double start, double stop)
        {
            if (ModelType == SpecAnalyzerModelType.PSA)
            {
                double startPoint;
                double stopPoint;
                // PSA models take band edges as trace point positions, so the inputs are scaled to
                // points and clamped between 0 and the point count. In zero span, start and stop
                // are in seconds: with a 0.1 s sweep and 1001 points, 0.005 s maps to point 50.05
                // and 0.095 s maps to 950.95.
                if (FrequencySpan_MHz == 0.0)
                {
                    startPoint = Math.Max(0.0, start / SweepTime_s * SweepNumPoints);
                    stopPoint = Math.Min(SweepNumPoints, stop / SweepTime_s * SweepNumPoints);
                }
                else
                {
                    // Otherwise start and stop are absolute hertz. For a 1000 MHz center and a 10
                    // MHz span the left edge is 995e6 Hz, so 996e6 Hz maps to point 100.1 with
                    // 1001 points.
                    double startFreq = (Frequency_MHz - FrequencySpan_MHz / 2.0) * 1e6;
                    startPoint = Math.Max(0.0, (start - startFreq) / (FrequencySpan_MHz * 1e6) * SweepNumPoints);
                    stopPoint = Math.Min(SweepNumPoints, (stop - startFreq) / (FrequencySpan_MHz * 1e6) * SweepNumPoints);
                }
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "CALC:MARK:X:POS:STOP {0}", stopPoint));
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "CALC:MARK:X:POS:START {0}", startPoint));
            }
            else
            {
                //If the Right BAND marker is less than the Left BAND marker, then the Right band marker will not move
                //this fixes that situation.
                double rightBandVal = Convert.ToDouble(QueryDevice("CALC:MARK:FUNC:BAND:RIGH?"), CultureInfo.InvariantCulture);
                double leftBandVal = Convert.ToDouble(QueryDevice("CALC:MARK:FUNC:BAND:LEFT?"), CultureInfo.InvariantCulture);

                // X-series analyzers set the edges directly. When the new stop lies left of the
                // current left edge, the left edge moves first; otherwise the right edge moves
                // first. Either way, no write places the right edge below the left.
                if (stop < leftBandVal)
                {
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "CALC:MARK:FUNC:BAND:LEFT {0}", start));
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "CALC:MARK:FUNC:BAND:RIGH {0}", stop));
                }
                else
                {
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "CALC:MARK:FUNC:BAND:RIGH {0}", stop));
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "CALC:MARK:FUNC:BAND:LEFT {0}", start));
                }
            }
        }

        #region IFOverRange
        public bool IFOverRange()
        {
            // Only PXA and MXA models are checked. All other models return false with no I/O
            // beyond a possible *IDN? from ModelType.
            if (ModelType == SpecAnalyzerModelType.PXA || ModelType == SpecAnalyzerModelType.MXA)
            {
                DirectIO.Clear();
                string IFOverload = QueryDevice("Stat:Ques:Int:Cond?");
                Int16 statReg = Convert.ToInt16(IFOverload);
                // The I/O channel is cleared before the query. Bit 4 of the condition register
                // decides the result: 20 has it set and returns true, and 8 returns false.
                // Convert.ToInt16 throws on a non-integer reply.
                if ((statReg &16) == 16)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
                return false;
        }
        #endregion

        private void InitializeObjectVariables()
        {
            // Attenuation and average count use -999 as their unset value, and their getters
            // return it as is.
            mAttenuation_dB = -999;
            mContinuousSweepState = true;
            mFrequency_MHz = double.NaN;
            mLastFrequency_MHz = double.NaN;
            mHoldType = "OFF";
            mInternalPreampOn = false;
            // Both reference states start true, and Preset then sets the output state to true
            // again through its setter.
            mInternalReferenceOutState = true;
            mInternalReferenceState = true;
            mMarkerFunction = "Off";
            mMarkerType = "Off";
            // These unknown markers make ModelType, ValidRFPaths, Frequency_MHz, FrequencySpan_MHz
            // and SweepNumPoints query the instrument again on their next read.
            mModelType = SpecAnalyzerModelType.UNKNOWN;
            mNumAverage = -999;
            mReferenceLevel_dBm = double.NaN;
            mReferenceLevel_mV = double.NaN;
            mResolutionBandwidth_MHz = double.NaN;
            mSpan_MHz = double.NaN;
            mSweepNumPoints = -1;
            mTraceAverageType = "RMS";
            mTraceDetector = "";  
            mValidRFPaths = null;
            mVerticalScaleType = "LOG";
            mVideoBandwidth_MHz = double.NaN;
            mYscale_dB = 10;
        }

        //Clears the buffer, so may clear the last error message which would
        //make it a bit more difficult to debug. So do not call unless you need the
        //SA Reset behavior.
        public void Preset()
        {
            // The order matters. Pending alignments finish before the preset is sent, the wait
            // repeats after it, and only then are the caches cleared, so nothing cached before the
            // preset survives it.
            DirectIO.Clear();
            WaitForCalsToComplete();
            WriteDevice("INST:SEL SA");
            WriteDevice(":SYSTem:PRESet");
            //Make sure done presetting
            WaitForCalsToComplete();
            InitializeObjectVariables();

            // Goes through the setter, so models with N90 model numbers only set the cache while
            // others send ROSC:OUTP:STATE ON.
            InternalReferenceOutState = true;
            // Automatic alignment is turned off after every preset, and OperationComplete then
            // waits before returning.
            WriteDevice("CAL:AUTO OFF");
            OperationComplete();
        }

        bool WaitForCalsToComplete()
        {
            bool timedOut = false;

            DateTime startTime = DateTime.Now;
            DateTime endTime = startTime + TimeSpan.FromMinutes(30);
            // Polls bit 0 of the operation condition register every 10 s until the bit clears or
            // 30 minutes pass. A register value of 1 or 3 keeps waiting, while 0 or 2 stops. A
            // timeout is logged and returns false, but Preset ignores the result.
            while ((GetStatusOperationRegister() & 1) == 1 && !timedOut)
            {
                System.Threading.Thread.Sleep(10000);
                timedOut = DateTime.Now > endTime;
            }

            if(timedOut)
                mCommonLib.LogInfo(Apa.MfgTools.MfgUtils.LogVerbosityEnum.Always, DateTime.Now + ": Timeout waiting for DUT to finish alignments");

            return !timedOut;
        }

        public int GetStatusOperationRegister()
        {
            // Uses int.Parse with the current culture, so a reply that is not a plain integer
            // throws.
            return int.Parse(QueryDevice("STAT:OPER:COND?"));            
        }

        public void InstrumentPreset()
        {
            // Selects the factory preset type before Preset sends the preset command. It then
            // waits a further 5 s and for operation complete, and sets the reference output as
            // Preset already did.
            DirectIO.Clear();
            WriteDevice("INST:SEL SA");
            WriteDevice("SYST:PRES:TYPE FACTORY");
            Preset();
            MiscUtils.sleep(5000);
            OperationComplete();
            InternalReferenceOutState = true;
        }


        /// <summary>
        /// Runs the Calibration Routine depending on the input.
        /// ALL for CAL:ALL
        /// RF for CAL:RF
        /// IF for CAL:IF
        /// ADC for CAL:ADC
        /// IF Flatness for CAL:FLAT:IF
        /// System Gain for CAL:GAIN:CSYS
        /// </summary>
        public bool Align(string type)
        {
            // All the instruments we use have more than 30 seconds alignment time
            // Noise figure may need 4 minutes, but do not call NF cal routine
            int timeToWait = 30000;
            // Every path returns true except ALL when RunAllAlignments finds a failure bit. The
            // single alignments do not check the register.
            bool aligned = true;

            switch (type)
            {
                case "ALL":

                    // Align returns false when RunAllAlignments reports an alignment failure.
                    aligned = RunAllAlignments();
                    // RunAllAlignments has already waited and read its reply, so no further wait
                    // is needed.
                    timeToWait = 0;
                    break;
                case "RF":
                    WriteDevice("CAL:RF?");
                    break;
                case "IF":
                    WriteDevice("CAL:IF?");
                    break;
                case "ADC":
                    WriteDevice("CAL:ADC?");
                    break;
                case "IF_FLATNESS":
                    WriteDevice("CAL:FLAT:IF?");
                    break;
                case "SYS_GAIN":
                    WriteDevice("CAL:GAIN:CSYS?");
                    break;
                case "OFF":
                    WriteDevice("CAL:AUTO OFF");
                    // ON and OFF only toggle automatic alignment, so there is no reply to read and
                    // no wait.
                    timeToWait = 0;
                    break;
                case "ON":
                    WriteDevice("CAL:AUTO ON");
                    timeToWait = 0;
                    break;
                default:
                    // An unrecognized type runs a full alignment with the 30 s wait. It gets
                    // neither the register check nor the longer per-model wait that ALL gets.
                    WriteDevice("CAL:ALL?");
                    break;
            }

            if (type != "ALL")
            {
                // Query-style alignments wait the fixed 30 s and then read one reply to consume
                // it; that reply is discarded.
                System.Threading.Thread.Sleep(timeToWait);
                if (type != "OFF" && type != "ON")
                {
                    ReadDevice();
                }
            }
            return aligned;
        }

        public void MarkerOffset()
        {
            // Always throws NotSupportedException.
            throw new System.NotSupportedException("MarkerOffset is not supported by XsaSpectrumAnalyzer");

        }

        #region Fetch Trace
        public void ReadTrace(Array TraceData)
        {
            // Always throws. Callers must use the parameterless ReadTrace.
            throw new NotSupportedException("ReadTrace(Array) is not supported by XsaSpectrumAnalyzer");
        }

        /// <summary>
        /// Fetch the last trace on the instrument
        /// </summary>
        public double[] ReadTrace()
        {
            // The caller's timeout is saved because reading the trace shortens it below.
            int previousTimeout = TimeOut_ms;
            //MXA requires that a sweep has completed before returning trace data. PSA does not, so we do an WSAI
            //here as well
            OperationComplete();

            int numPoints;
            // The point count is queried fresh instead of taken from the SweepNumPoints cache, so
            // a count changed by any other route is still used.
            QueryDevice("SWEEP:POINTS?", out numPoints);
            double[] trace = new double[numPoints];

            WriteDevice("TRACE? TRACE1");
            string buffer = ReadDevice();
            // After the first read, the remaining chunks are read with a 500 ms timeout. The loop
            // ends at the first exception from ReadDevice, whatever its cause.
            TimeOut_ms = 500;
            while (true)
            {
                try
                {
                    buffer = buffer + ReadDevice();
                }
                catch (Exception)
                {
                    break;
                }
            }

            // The caller's timeout is restored before parsing, so a parse failure keeps it too.
            TimeOut_ms = previousTimeout;
            string[] fields = buffer.Split(',');
            // Only the first numPoints fields are parsed, so any extra fields are ignored. If
            // fewer fields arrive than the point count, indexing fields throws.
            for (int i = 0; i < numPoints; i++)
                trace[i] = Convert.ToDouble(fields[i], CultureInfo.InvariantCulture);
            return trace;
        }
        #endregion

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string TraceAverageType
        {
            get
            {
                return mTraceAverageType;
            }
            set
            {
                // The input is trimmed and upper-cased, so " log " sends SENS:AVER:TYPE LOG.
                // Anything other than LOG, RMS and SCAL falls back to RMS without an error. A null
                // value throws before any write.
                switch (value.Trim().ToUpper())
                {
                    case "LOG":
                    case "RMS":
                    case "SCAL":
                        WriteDevice(string.Format(CultureInfo.InvariantCulture, "SENS:AVER:TYPE {0}", value.Trim().ToUpper()));
                        mTraceAverageType = value.Trim().ToUpper();
                        break;
                    default:
                        WriteDevice("SENS:AVER:TYPE RMS");
                        mTraceAverageType = "RMS";
                        break;
                }

            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double YScale_dB
        {
            get
            {
                return mYscale_dB;
            }
            set
            {
                // VerticalScaleType queries the instrument here, and the PDIV command is sent only
                // when the reply equals LOG exactly. The cache is updated either way.
                if (VerticalScaleType == "LOG")
                {
                    //if not a Log Scale the y scale means nothing
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "DISP:WIND:TRACE:Y:PDIV {0} dB", value));
                }

                mYscale_dB = value;
            }
        }

        /// <summary>
        /// Configures the Trigger. If this method is never called, the trigger is set to
        /// IMMEDIATE
        /// </summary>
        /// <param name="triggerType"></param>
        /// <param name="level"></param>
        /// <param name="positiveSlope"></param>
        public void TriggerSetup(string triggerType, double? level, bool? positiveSlope, double? delay_us)
        {
            string triggerTypeUsed = "";
            // Each case sets the source mnemonic that the later slope and delay commands use. The
            // level is sent only when given, and an unknown type throws before any slope or delay
            // command. For example, External1 with level 1.2, slope true and no delay sends
            // TRIG:SOUR EXT1, TRIG:EXT1:LEV 1.2, TRIG:EXT1:SLOP POS and TRIG:EXT1:DEL:STAT 0.
            switch (triggerType)
            {
                case "FreeRun":
                    triggerTypeUsed = "IMM";
                    WriteDevice("TRIG:SOUR " + triggerTypeUsed);
                    break;

                case "Line":
                    triggerTypeUsed = "LINE";
                    WriteDevice("TRIG:SOUR " + triggerTypeUsed);
                    break;

                case "Video":
                    triggerTypeUsed = "VID";
                    WriteDevice("TRIG:SOUR " + triggerTypeUsed);
                    if (level != null)
                        WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV {1}", triggerTypeUsed, level));
                    break;

                case "External":
                    triggerTypeUsed = "EXT";
                    WriteDevice("TRIG:SOUR " + triggerTypeUsed);
                    if (level != null)
                        WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV {1}", triggerTypeUsed, level));
                    break;

                case "External1":
                    triggerTypeUsed = "EXT1";
                    WriteDevice("TRIG:SOUR " + triggerTypeUsed);
                    if (level != null)
                        WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV {1}", triggerTypeUsed, level));
                    break;

                case "External2":
                    triggerTypeUsed = "EXT2";
                    WriteDevice("TRIG:SOUR " + triggerTypeUsed);
                    if (level != null)
                        WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV {1}", triggerTypeUsed, level));
                    break;

                case "RFBurst":
                case "AbsRFBurst":
                    // Both RFBurst names use an absolute level, and the level type is set before
                    // the level value.
                    triggerTypeUsed = "RFB";
                    WriteDevice("TRIG:SOUR " + triggerTypeUsed);
                    WriteDevice(string.Format("TRIG:{0}:LEV:TYPE ABS", triggerTypeUsed));
                    if (level != null)
                        WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV:ABS {1}", triggerTypeUsed, level));
                    break;

                case "RelRFBurst":
                    triggerTypeUsed = "RFB";
                    WriteDevice("TRIG:SOUR " + triggerTypeUsed);
                    WriteDevice(string.Format("TRIG:{0}:LEV:TYPE REL", triggerTypeUsed));
                    if (level != null)
                        WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV:REL {1}", triggerTypeUsed, level));
                    break;

                default:
                    throw new Exception("Unknown burst type specified for XsaSpectrumAnalyzer");
            }


            // The slope is written with the chosen mnemonic for any trigger type, FreeRun
            // included, whenever positiveSlope is not null.
            if (positiveSlope != null)
            {
                if ((bool)positiveSlope)
                    WriteDevice(string.Format("TRIG:{0}:SLOP POS", triggerTypeUsed));
                else
                    WriteDevice(string.Format("TRIG:{0}:SLOP NEG", triggerTypeUsed));
            }

            // delay can now be set for external trigger as well
            // so using this as the main key to enable / disable the delay on the source
            if (delay_us != null)
            {
                // A given delay enables the delay and sends it in microseconds. FreeRun with no
                // delay sends neither delay command.
                WriteDevice(string.Format("TRIG:{0}:DEL:STAT 1", triggerTypeUsed));
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:DEL {1} us", triggerTypeUsed, delay_us));
            }
            else if(triggerType != "FreeRun")
            {
                // Make sure the delay is disabled for all other cases
                // when we do not want the delay
                // Avoids bad state is value is set, then it
                // is disabled, then the SA driver resets states.
                // then enabled, causing unwanted delay
                WriteDevice(string.Format("TRIG:{0}:DEL:STAT 0", triggerTypeUsed));
            }
        }

        /// <summary>
        /// Uses the SCPI CALC:DATA:PEAKS? command to find the peak amplitudes and frequencies from the analyzer
        /// </summary>
        /// <param name="threshold">A-minimum power level for peaks to be considered</param>
        /// <param name="excursion">A-number of dB down that the signal must fall between peaks to be counted as a new peak</param>
        public double[,] GetPeaks(double threshold, double excursion)
        {
            //Query for the X-Axis Peak Search and Y-Axis values

            string response = QueryDevice(string.Format(CultureInfo.InvariantCulture, ":CALC:DATA:PEAKS? {0},{1},FREQ", threshold, excursion));

            // The first value is the number of peaks found, and the actual list of peaks follows.
            // Convert the string to strongly typed values
            // make sure list is mutable
            List<string> fields = new List<string>(response.Split(','));
            // The count field is parsed as a double first, so a reply such as 2.000 gives 2, and
            // the result is then narrowed to Int16. A count of 0 yields an empty array, and the
            // loop below does nothing. A reply with fewer than two fields per counted peak makes
            // the loop throw.
            double[,] peaks = new double[Convert.ToInt16(Convert.ToDouble(fields[0], CultureInfo.InvariantCulture)), 2];
            fields.RemoveAt(0);
            // peaks.Length counts both columns, so half of it is the number of rows. With a
            // response of "2,1e9,-10,2e9,-20" the array is 2x2 and fields[0..3] fill it in order.
            for (int i = 0; i < peaks.Length / 2; i++)
            {
                peaks[i, 0] = Convert.ToDouble(fields[2 * i], CultureInfo.InvariantCulture);
                peaks[i, 1] = Convert.ToDouble(fields[2 * i + 1], CultureInfo.InvariantCulture);
            }
            return peaks;
        }
        #endregion
    }
}
