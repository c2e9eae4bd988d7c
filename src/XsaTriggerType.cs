/*
 * Holds string constants naming trigger sources, extending the inherited spectrum analyzer trigger
 * names; each constant's value equals its own identifier.
 */
using Agilent.Etms.MeasurementDrivers.Interfaces;

namespace Agilent.Etms.MeasurementDrivers
{
    public abstract class XsaTriggerType : SpectrumAnalyzerTriggerType
    {
        new public const string RelRFBurst = "RelRFBurst";
        new public const string AbsRFBurst = "AbsRFBurst";
        new public const string External1 = "External1"; 
        new public const string External2 = "External2";  

    }
}
