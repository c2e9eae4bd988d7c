/*
 * Holds string constants naming RF path options, extending the names inherited from the spectrum
 * analyzer base class.
 */
using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.Etms.MeasurementDrivers
{
    public abstract class XsaRFPath : SpectrumAnalyzerRFPath
    {
        new public const string PreselectorBypass = "PreselectorBypass";
        new public const string LowNoise = "LowNoise";
    }
}
