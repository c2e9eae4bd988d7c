namespace Agilent.Etms.MeasurementDrivers
{
	// add more if needed
    public enum SpecAnalyzerModelType
    {
        /// <summary>
        /// Models the system recognizes; UNSUPPORTED and UNKNOWN cover anything else.
        /// </summary>
        PSA,
        MXA,
        PXA,
        UXA,
        UNSUPPORTED,
        UNKNOWN
    }
}
