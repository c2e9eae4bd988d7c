/*
 * Declares a spectrum analyzer's surface. Setup values are properties. A few can only be written
 * (phase-noise optimization, RF path, ADC dither, input coupling) and a few can only be read
 * (model type, preamp range, status byte, reference lock). Methods cover sweeps, markers, presets,
 * alignment, status registers, traces and peaks. Unit suffixes in the names give the scale of each
 * number: MHz, dBm, mV, dB or seconds.
 */
using System;

namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    public interface ISpectrumAnalyzer
    {
        string PhNoiseOptimization { set; }
        double Frequency_MHz { get; set; }
        double FrequencySpan_MHz { get; set; }
        double ReferenceLevel_dBm { get; set; }
        double ReferenceLevel_mV { get; set; }
        double ResolutionBandwidth_MHz { get; set; }
        double VideoBandwidth_MHz { get; set; }
        double SweepTime_s { get; set; }
        bool SweepContinuousState { get; set; }
        bool PreampOnState { get; set; }
        int SweepNumPoints { get; set; }
        double PeakSearchThreshold { get; set; }
        int NumAverages { get; set; }
        int Attenuation_dB { get; set; }
        bool InternalReferenceState { get; set; }
        bool InternalReferenceOutState { get; set; }
        /// <summary>
        /// Read-only. SpecAnalyzerModelType values such as MXA, PXA, PSA, UXA and UNSUPPORTED
        /// appear in the tests.
        /// </summary>
        SpecAnalyzerModelType ModelType { get; }
        string MarkerFunction { get; set; }
        string MarkerType { get; set; }
        string RFPath { set; }
        string VerticalScaleType { get; set; }
        bool AdcDitherState { set; }
        bool InputCouplingDCState { set; }
        string TraceDetector { get; set; }
        string SweepType { get; set; }
        double PreampMinFreq_MHz { get; }
        string OperationalStatusByte { get; }
        string FrequencyReferenceInType { get; set; }
        double PreampMaxFreq_Mhz { get; }
        bool ReferenceFrequencyLocked { get; }
        string HoldType { get; set; }
        /// <summary>
        /// The second overload takes a flag for whether to wait for operation complete.
        /// </summary>
        void TakeSweep();
        void TakeSweep(bool waitForOPC);
        void RestartMeasurement();
        void PreselectorCenter();
        void MarkerToCenter();
        void MarkerToXPosition(double position);
        void MarkerToPeak();
        void MarkerToParameterPeak();
        void MarkerToNextPeakLeft();
        void MarkerToNextPeak();
        void MarkerToNextPeakRight();
        double MarkerRead();
        double MarkerReadXAxis();
        void MarkerSetBand(double start, double stop);
        bool IFOverRange();
        void Preset();
        int GetStatusOperationRegister();
        void InstrumentPreset();
        bool Align(string type);
        void MarkerOffset();
        /// <summary>
        /// One overload takes an Array and returns nothing; the other returns the trace as a double
        /// array.
        /// </summary>
        void ReadTrace(Array TraceData);
        double[] ReadTrace();
        string TraceAverageType { get; set; }
        double YScale_dB { get; set; }
        /// <summary>
        /// Nullable level, slope and delay let a caller leave any of the three unset.
        /// </summary>
        void TriggerSetup(string triggerType, double? level, bool? positiveSlope, double? delay_us);
        /// <summary>
        /// Takes a threshold and an excursion and returns the peaks as a two-dimensional array.
        /// </summary>
        double[,] GetPeaks(double threshold, double excursion);
    }
}
