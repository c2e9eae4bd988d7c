// Stand-in for the component-model framework's value names: the trigger modes and sensor ranges
// that PowerSensorWithEPM takes as case labels.
namespace Agilent.TMFramework.ComponentModel
{
    public static class PropertyValidator
    {
        public const string FreeRun = "FreeRun";
        public const string Immediate = "Immediate";
        public const string WithDelay = "WithDelay";
        public const string Auto = "Auto";
        public const string Low = "Low";
        public const string High = "High";
    }
}
