/*
 * Two RF path names as string constants, each spelled like its identifier.
 */
namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    public abstract class SpectrumAnalyzerRFPath
    {
        public const string PreselectorBypass = "PreselectorBypass";
        public const string LowNoise = "LowNoise";
    }
}
