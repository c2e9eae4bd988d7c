/*
 * Four trigger source names as string constants, each value spelled exactly as its constant's
 * identifier.
 */
namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    public abstract class SpectrumAnalyzerTriggerType
    {
        public const string RelRFBurst = "RelRFBurst";
        public const string AbsRFBurst = "AbsRFBurst";
        public const string External1 = "External1";
        public const string External2 = "External2";
    }
}
