/*
 * Drives XsaSpectrumAnalyzer against a SimulatedInstrument and checks the exact commands it
 * records and the values it parses from canned replies. The model and option replies pick between
 * the MXA, PXA, PSA and other command sets, so most tests start from an identity string. Several
 * tests switch the current culture to de-DE, where the decimal separator is a comma, so each '.'
 * expected in a number sent, and each reply parsed correctly, shows invariant formatting. Any read
 * with no matching reply throws TimeoutException, so a value returned without one came from a kept
 * setting.
 */
using System;
using System.Globalization;
using Agilent.Etms.Drivers;
using Xunit;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    public class XsaSpectrumAnalyzerTests
    {
        /// <summary>
        /// The second field, the model, is what picks the model type in these tests.
        /// </summary>
        const string Mxa = "Simulated,N9020A,MY9876,A.14.00";
        const string Psa = "Simulated,E4448A,MY9876,A.11.00";

        [Theory]
        [InlineData("E4448A", SpecAnalyzerModelType.PSA)]
        [InlineData("N9020A", SpecAnalyzerModelType.MXA)]
        [InlineData("N9030B", SpecAnalyzerModelType.PXA)]
        [InlineData("N9040B", SpecAnalyzerModelType.UXA)]
        [InlineData("N9010A", SpecAnalyzerModelType.UNSUPPORTED)]
        public void ModelType_FromTheIdentityAskedOnce(string model, SpecAnalyzerModelType expected)
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", "Simulated," + model + ",MY9876,A.14.00");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            // The second read writes nothing more: one "*IDN?" in all.
            Assert.Equal(expected, sa.ModelType);
            Assert.Equal(expected, sa.ModelType);
            Assert.Equal(new[] { "*IDN?" }, analyzer.Commands);
        }

        [Theory]
        [InlineData(Mxa, "526,P26", 0.1, 26500)]
        [InlineData(Psa, "110", 10, 50000)]
        [InlineData(Mxa, "526", 99000, 0)]
        public void PreampRange_FromTheOptions(string identity, string options, double min_MHz, double max_MHz)
        {
            // Each row gives an identity, an option list and the preamp range these must yield;
            // the row with only "526" on the MXA expects 99000 and 0.
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(Simulated.With("*IDN?", identity, "*OPT?", options));

            Assert.Equal(min_MHz, sa.PreampMinFreq_MHz);
            Assert.Equal(max_MHz, sa.PreampMaxFreq_Mhz);
        }

        [Fact]
        public void SetUp_SendsTheSweepAndDisplaySettings()
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", Mxa, "DISP:WIND:TRAC:Y:SPAC?", "LOG",
                "BAND:RES?", "+1.0E+005", "SWEEP:TIME?", "5.0E-01", "DET?", "POS");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);
            // Set after construction and before any command, so every number below is formatted
            // under de-DE, yet 0.1 still goes out as "0.1".
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");

            sa.Frequency_MHz = 1000;
            sa.FrequencySpan_MHz = 10;
            sa.ReferenceLevel_dBm = -10;
            sa.ReferenceLevel_mV = 5;
            sa.ResolutionBandwidth_MHz = 0.1;
            sa.VideoBandwidth_MHz = 0;
            sa.SweepTime_s = 0.5;
            sa.SweepContinuousState = false;
            sa.SweepNumPoints = 1001;
            sa.SweepType = "FFT";
            sa.TraceDetector = "POS";
            sa.Attenuation_dB = 10;
            sa.PreampOnState = true;
            sa.NumAverages = 20;
            sa.HoldType = "MAXH";
            sa.TraceAverageType = " log";
            sa.VerticalScaleType = "LOG";
            sa.YScale_dB = 5;
            sa.AdcDitherState = true;
            sa.InputCouplingDCState = true;
            sa.PhNoiseOptimization = "Auto";
            sa.PeakSearchThreshold = -60.5;

            // A video bandwidth of 0 selects auto. PreampOnState asks "*IDN?" before choosing the
            // gain band, and HoldType asks it again. " log" is trimmed and upper-cased. YScale_dB
            // reads the Y spacing first and, with "LOG", writes the per-division value. The peak
            // threshold turns its state on before writing the level.
            Assert.Equal(new[] { "FREQ:CENT 1000 MHz", "FREQ:SPAN 10 MHz", "DISP:WIND:TRACE:Y:RLEV -10 dBm",
                "DISP:WIND:TRACE:Y:RLEV 5 mV", "BAND:RES 0.1 MHZ", "BAND:VID:AUTO ON", "SWEEP:TIME 0.5 S",
                "INIT:CONT OFF", "SWEEP:POINTS 1001", "SWE:TYPE FFT", "DET POS", "POWER:ATTENUATION 10 DB",
                "POWER:GAIN:STATE ON", "*IDN?", "POWER:GAIN:BAND FULL", "AVERAGE:COUNT 20", "AVERAGE:STATE ON",
                "*IDN?", ":TRAC:TYPE MAXH", "SENS:AVER:TYPE LOG", "DISP:WIND:TRAC:Y:SPAC LOG",
                "DISP:WIND:TRAC:Y:SPAC?", "DISP:WIND:TRACE:Y:PDIV 5 dB", "ADC:DITH ON", ":INP:COUP DC",
                ":SENSe:FREQuency:SYNThesis:AUTO:STATe ON", "CALC:MARK:PEAK:THR:STATE 1", "CALC:MARK:PEAK:THR -60.5" },
                analyzer.Commands);
            // Frequency, span, points, attenuation and average type have no reply set, so any
            // query for them would throw; they read back what was set. "+1.0E+005" Hz for the
            // bandwidth is 0.1 MHz, compared to 9 decimal places.
            Assert.Equal(1000, sa.Frequency_MHz);
            Assert.Equal(10, sa.FrequencySpan_MHz);
            Assert.Equal(1001, sa.SweepNumPoints);
            Assert.Equal(0.1, sa.ResolutionBandwidth_MHz, 9);
            Assert.Equal(0.5, sa.SweepTime_s);
            Assert.Equal("POS", sa.TraceDetector);
            Assert.Equal("LOG", sa.TraceAverageType);
            Assert.Equal(10, sa.Attenuation_dB);
        }

        [Fact]
        public void SetUp_AutoValuesAveragingUnderHoldAndLinearScale()
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", Mxa, "DISP:WIND:TRAC:Y:SPAC?", "LIN");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            sa.ResolutionBandwidth_MHz = 0;
            sa.Attenuation_dB = -1;
            sa.NumAverages = 1;
            sa.HoldType = "MAXH";
            sa.HoldType = "MAXH";
            sa.NumAverages = 10;
            sa.HoldType = "OFF";
            sa.YScale_dB = 5;

            // A bandwidth of 0 and an attenuation of -1 select auto. A count of 1 only turns
            // averaging off. The repeated MAXH writes nothing and asks no second "*IDN?". Under
            // the hold, a count of 10 writes only the count. Leaving the hold writes WRITE, then
            // turns averaging off and back on. With "LIN" spacing, YScale_dB writes no
            // per-division value yet reads back 5.
            Assert.Equal(new[] { "BAND:RES:AUTO ON", "POWER:ATTENUATION:AUTO ON", "AVERAGE:STATE OFF", "*IDN?",
                ":TRAC:TYPE MAXH", "AVERAGE:COUNT 10", ":TRAC:TYPE WRITE", "AVERAGE:STATE OFF", "AVERAGE:STATE ON",
                "DISP:WIND:TRAC:Y:SPAC?" }, analyzer.Commands);
            Assert.Equal(5, sa.YScale_dB);
        }

        [Fact]
        public void HoldType_OnAPsaThrows()
        {
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(Simulated.With("*IDN?", Psa));

            // Assert.Throws needs exactly System.Exception, which HoldType throws on the PSA
            // identity.
            Assert.Throws<Exception>(() => sa.HoldType = "MAXH");
        }

        [Fact]
        public void RFPath_OnlyWhereTheOptionsAllowIt()
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", Mxa, "*OPT?", "526,P26,MPB");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            // With these options PreselectorBypass asks the model and the options and then sends
            // MPB. "STD" is sent as given. LowNoise throws and sends nothing, since the list ends
            // at STD.
            sa.RFPath = XsaRFPath.PreselectorBypass;
            sa.RFPath = "STD";

            Assert.Throws<Exception>(() => sa.RFPath = XsaRFPath.LowNoise);
            Assert.Equal(new[] { "*IDN?", "*OPT?", "POW:MW:PATH MPB", "POW:MW:PATH STD" }, analyzer.Commands);
        }

        [Fact]
        public void FrequencyReference_OnAnXSeries()
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", Mxa, "ROSC:SOUR?", "INT",
                "ROSC:SOUR:TYPE?", "SENS", ":STAT:QUES:FREQ?", "0");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            sa.InternalReferenceState = false;
            sa.InternalReferenceOutState = false;
            sa.FrequencyReferenceInType = "EXT";

            // Internal state false writes ROSC:SOUR EXT. On this X-series model the output-state
            // setter asks "*IDN?" and writes nothing, and the input-type setter asks it again
            // before writing. The getters then query the source ("INT" gives true), the source
            // type and the frequency status, where "0" reads as locked. InternalReferenceOutState
            // reads true without a query.
            Assert.True(sa.InternalReferenceState);
            Assert.True(sa.InternalReferenceOutState);
            Assert.Equal("SENS", sa.FrequencyReferenceInType);
            Assert.True(sa.ReferenceFrequencyLocked);
            Assert.Equal(new[] { "ROSC:SOUR EXT", "*IDN?", "*IDN?", "ROSC:SOUR:TYPE EXT", "ROSC:SOUR?", "ROSC:SOUR:TYPE?",
                ":STAT:QUES:FREQ?" }, analyzer.Commands);
        }

        [Fact]
        public void FrequencyReference_SensOnAPsaThrowsAndBitOneIsUnlocked()
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", Psa, ":STAT:QUES:FREQ?", "2");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            // "SENS" is refused on the PSA after one "*IDN?".
            Assert.Throws<Exception>(() => sa.FrequencyReferenceInType = "SENS");
            sa.InternalReferenceOutState = false;
            // On the PSA the output-state setter does write ROSC:OUTP:STATE OFF, and a "2" from
            // the frequency status reads as unlocked.
            Assert.False(sa.ReferenceFrequencyLocked);
            Assert.Equal(new[] { "*IDN?", "*IDN?", "ROSC:OUTP:STATE OFF", ":STAT:QUES:FREQ?" }, analyzer.Commands);
        }

        [Fact]
        public void TakeSweep_RestartsOnceWhenAPxaCrossesTheBandSwitch()
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", "Simulated,N9030B,MY9876,A.14.00", "*OPC?", "1");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            sa.Frequency_MHz = 1000;
            sa.TakeSweep();
            sa.Frequency_MHz = 4000;
            sa.TakeSweep();
            sa.TakeSweep(false);
            sa.PreselectorCenter();
            sa.RestartMeasurement();

            // Going from 1000 to 4000 MHz, the second frequency set asks "*IDN?" first, and the
            // sweep after it adds INIT:REST and a second "*OPC?". TakeSweep(false) writes INIT
            // with no wait. PreselectorCenter waits on "*OPC?". RestartMeasurement writes
            // INIT:REST alone.
            Assert.Equal(new[] { "FREQ:CENT 1000 MHz", "INIT", "*OPC?", "*IDN?", "FREQ:CENT 4000 MHz", "INIT", "*OPC?",
                "INIT:REST", "*OPC?", "INIT", ":POW:RF:PCEN", "*OPC?", "INIT:REST" }, analyzer.Commands);
        }

        [Fact]
        public void Markers_AreSetAndRead()
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", Mxa, "CALC:MARK:Y?", "-20.5", "CALC:MARK:X?", "1.0E+09",
                "CALC:MARK:FUNC:BAND:RIGH?", "2.0E+09", "CALC:MARK:FUNC:BAND:LEFT?", "1.5E+09");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");

            sa.MarkerType = "Normal";
            sa.MarkerFunction = "Noise";
            sa.MarkerToCenter();
            sa.MarkerToXPosition(1000.5);
            sa.MarkerToPeak();
            sa.MarkerToParameterPeak();
            sa.MarkerToNextPeak();
            sa.MarkerToNextPeakLeft();
            sa.MarkerToNextPeakRight();
            sa.MarkerSetBand(1e9, 3e9);

            Assert.Equal(-20.5, sa.MarkerRead());
            Assert.Equal(1e9, sa.MarkerReadXAxis());
            // Both peak moves set the search mode before CALC:MARK:MAX. 1000.5 goes out with a
            // point under de-DE. MarkerSetBand reads the current right edge (2e9) and left edge
            // (1.5e9), then, for the new band 1e9 to 3e9, writes right before left as whole hertz.
            // The two reads parse "-20.5" and "1.0E+09".
            Assert.Equal(new[] { "CALC:MARK:STATE ON", "CALC:MARK:FUNC NOIS", "CALC:MARK:CENT", "CALC:MARK:X 1000.5",
                "CALC:MARK:PEAK:SEAR:MODE MAX", "CALC:MARK:MAX", "CALC:MARK:PEAK:SEAR:MODE PAR", "CALC:MARK:MAX",
                "CALC:MARK:MAX:NEXT", "CALC:MARK:MAX:LEFT", "CALC:MARK:MAX:RIGHT", "*IDN?", "CALC:MARK:FUNC:BAND:RIGH?",
                "CALC:MARK:FUNC:BAND:LEFT?", "CALC:MARK:FUNC:BAND:RIGH 3000000000", "CALC:MARK:FUNC:BAND:LEFT 1000000000",
                "CALC:MARK:Y?", "CALC:MARK:X?" }, analyzer.Commands);
            // An unknown marker function throws System.Exception.
            Assert.Throws<Exception>(() => sa.MarkerFunction = "Delta");
        }

        [Fact]
        public void MarkerSetBand_OnAPsaSendsBuckets()
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", Psa, "FREQ:CENT?", "+1.0E+009",
                "FREQ:SPAN?", "+1.0E+007", "SWEEP:POINTS?", "+1001");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            sa.MarkerSetBand(996e6, 1004e6);

            // On the PSA the band goes out as bucket positions. The sweep starts at 1e9 − 1e7/2 =
            // 995e6, and each edge maps to (f − 995e6) × 1001 / 1e7, so 1004e6 gives 900.9 and
            // 996e6 gives 100.1. Stop is written before start.
            string[] stop = analyzer.Commands[analyzer.Commands.Count - 2].Split(' ');
            string[] start = analyzer.Commands[analyzer.Commands.Count - 1].Split(' ');
            Assert.Equal("CALC:MARK:X:POS:STOP", stop[0]);
            Assert.Equal(900.9, double.Parse(stop[1], System.Globalization.CultureInfo.InvariantCulture), 9);
            Assert.Equal("CALC:MARK:X:POS:START", start[0]);
            Assert.Equal(100.1, double.Parse(start[1], System.Globalization.CultureInfo.InvariantCulture), 9);
        }

        [Fact]
        public void MarkerSetBand_WhollyLeftOfTheLeftEdgeMovesLeftFirst()
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", Mxa,
                "CALC:MARK:FUNC:BAND:RIGH?", "2.0E+09", "CALC:MARK:FUNC:BAND:LEFT?", "1.5E+09", "CALC:MARK:FCO:X?", "1.001E+09");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            sa.MarkerSetBand(1e9, 1.2e9);
            sa.MarkerType = "FrequencyCount";

            Assert.Equal(1.001e9, sa.MarkerRead());
            // The slice skips the first three commands. The new band 1e9 to 1.2e9 lies wholly
            // below the current left edge of 1.5e9, and here left is written before right.
            // FrequencyCount turns the counter on, and MarkerRead then asks CALC:MARK:FCO:X? and
            // returns 1.001e9.
            Assert.Equal(new[] { "CALC:MARK:FUNC:BAND:LEFT 1000000000", "CALC:MARK:FUNC:BAND:RIGH 1200000000",
                "CALC:MARK:FCO:STATE ON", "CALC:MARK:FCO:X?" }, analyzer.Commands.GetRange(3, 4));
        }

        [Fact]
        public void ReadTrace_ReturnsThePointsAndGetPeaksThePairs()
        {
            SimulatedInstrument analyzer = Simulated.With("*OPC?", "1", "SWEEP:POINTS?", "+3", "TRACE?", "-1.5,-2.5,-3.5,-9",
                ":CALC:DATA:PEAKS?", "2.0E+00,1.5e9,-10.5,2e9,-20");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);
            sa.TimeOut_ms = 3000;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");

            // The point count "+3" keeps the first three of the four values, parsed correctly
            // under de-DE.
            Assert.Equal(new[] { -1.5, -2.5, -3.5 }, sa.ReadTrace());
            Assert.Equal(3000, sa.TimeOut_ms);
            // The reply's first value is the peak count, 2, followed by one frequency–level pair
            // per row. The query carries the threshold, the excursion and FREQ, with '.' decimals.
            Assert.Equal(new double[,] { { 1.5e9, -10.5 }, { 2e9, -20 } }, sa.GetPeaks(-60.5, 6));
            Assert.Equal(":CALC:DATA:PEAKS? -60.5,6,FREQ", analyzer.Commands[analyzer.Commands.Count - 1]);
            // The Array overload of ReadTrace and MarkerOffset both throw NotSupportedException.
            Assert.Throws<NotSupportedException>(() => sa.ReadTrace(new double[3]));
            Assert.Throws<NotSupportedException>(() => sa.MarkerOffset());
        }

        [Fact]
        public void ReadTrace_ShorterThanThePointCountThrowsAndNoPeaksIsEmpty()
        {
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(Simulated.With("*OPC?", "1", "SWEEP:POINTS?", "+3",
                "TRACE?", "-1.5,-2.5", ":CALC:DATA:PEAKS?", "0"));

            // Two values for three points throws IndexOutOfRangeException. A peak count of "0"
            // gives an array with no elements.
            Assert.Throws<IndexOutOfRangeException>(() => sa.ReadTrace());
            Assert.Empty(sa.GetPeaks(-60, 6));
        }

        [Fact]
        public void TriggerSetup_SendsTheTriggerCommandsInOrder()
        {
            SimulatedInstrument analyzer = new SimulatedInstrument();
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");

            sa.TriggerSetup(XsaTriggerType.RelRFBurst, -20.5, true, 5.5);
            sa.TriggerSetup("Line", null, null, null);

            // Level, slope and delay are each written after the source. A null level or slope
            // writes nothing for it, and a null delay writes delay state 0. "Burst" is refused
            // with System.Exception.
            Assert.Equal(new[] { "TRIG:SOUR RFB", "TRIG:RFB:LEV:TYPE REL", "TRIG:RFB:LEV:REL -20.5", "TRIG:RFB:SLOP POS",
                "TRIG:RFB:DEL:STAT 1", "TRIG:RFB:DEL 5.5 us", "TRIG:SOUR LINE", "TRIG:LINE:DEL:STAT 0" }, analyzer.Commands);
            Assert.Throws<Exception>(() => sa.TriggerSetup("Burst", null, null, null));
        }

        [Fact]
        public void Status_ReadsTheRegisters()
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", Mxa, "STAT:QUES:INT:COND?", "+16",
                "STAT:OPER?", "8", "STAT:OPER:COND?", "+1");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            // On the MXA, "+16" from the IF condition reads as over range. OperationalStatusByte
            // returns the raw "8", and GetStatusOperationRegister parses "+1" to 1.
            Assert.True(sa.IFOverRange());
            Assert.Equal("8", sa.OperationalStatusByte);
            Assert.Equal(1, sa.GetStatusOperationRegister());
            // With only an identity reply set, the PSA returns false without throwing.
            Assert.False(new XsaSpectrumAnalyzer(Simulated.With("*IDN?", Psa)).IFOverRange());
        }

        [Fact]
        public void Preset_PresetsAndDropsTheCachedSettings()
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", Mxa, "STAT:OPER:COND?", "0", "*OPC?", "1",
                "FREQ:CENT?", "+1.0E+009");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            // -999 comes back before any set, with no query, since the first command recorded is
            // FREQ:CENT?. Frequency_MHz asks once and keeps 1e9 Hz as 1000.
            Assert.Equal(-999, sa.Attenuation_dB);
            Assert.Equal(1000, sa.Frequency_MHz);
            Assert.Equal(1000, sa.Frequency_MHz);
            sa.Attenuation_dB = 10;
            sa.Preset();

            Assert.Equal(-999, sa.Attenuation_dB);
            Assert.Equal(1000, sa.Frequency_MHz);
            // Preset asks the operation condition, selects SA, presets, asks the condition again,
            // asks "*IDN?", turns auto alignment off and waits on "*OPC?". Afterwards attenuation
            // is back to -999 and the frequency is asked again.
            Assert.Equal(new[] { "FREQ:CENT?", "POWER:ATTENUATION 10 DB", "STAT:OPER:COND?", "INST:SEL SA",
                ":SYSTem:PRESet", "STAT:OPER:COND?", "*IDN?", "CAL:AUTO OFF", "*OPC?", "FREQ:CENT?" }, analyzer.Commands);
        }

        [Fact]
        public void InstrumentPreset_SwitchesToFactoryBeforeThePreset()
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", Psa, "STAT:OPER:COND?", "0", "*OPC?", "1");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            sa.InstrumentPreset();

            // InstrumentPreset first selects SA and the factory preset type, then runs Preset's
            // steps. On the PSA it also writes ROSC:OUTP:STATE ON after the identity query, and
            // again at the end after a second "*OPC?".
            Assert.Equal(new[] { "INST:SEL SA", "SYST:PRES:TYPE FACTORY", "STAT:OPER:COND?", "INST:SEL SA",
                ":SYSTem:PRESet", "STAT:OPER:COND?", "*IDN?", "ROSC:OUTP:STATE ON", "CAL:AUTO OFF", "*OPC?", "*OPC?",
                "ROSC:OUTP:STATE ON" }, analyzer.Commands);
        }

        [Fact]
        public void Align_AutoOffAndOnReadNothing()
        {
            SimulatedInstrument analyzer = new SimulatedInstrument();
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            Assert.True(sa.Align("OFF"));
            Assert.True(sa.Align("ON"));
            // OFF and ON only write CAL:AUTO and return true. No reply is set, so any read would
            // have thrown.
            Assert.Equal(new[] { "CAL:AUTO OFF", "CAL:AUTO ON" }, analyzer.Commands);
        }

        [Theory]
        [InlineData("0", true)]
        [InlineData("+16", false)]
        public void Align_AllReadsItsReplyThenTheCalibrationRegister(string calibrationRegister, bool aligned)
        {
            SimulatedInstrument analyzer = Simulated.With("*IDN?", Mxa, "CAL:ALL?", "1", "STAT:QUES:CAL?", calibrationRegister,
                "STAT:OPER?", "8");
            XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);

            Assert.Equal(aligned, sa.Align("ALL"));
            Assert.Equal("8", sa.OperationalStatusByte);
            // ALL asks "*IDN?", then CAL:ALL?, then the calibration register, where "0" gives true
            // and "+16" false. OperationalStatusByte then asks STAT:OPER? by itself.
            Assert.Equal(new[] { "*IDN?", "CAL:ALL?", "STAT:QUES:CAL?", "STAT:OPER?" }, analyzer.Commands);
        }
    }
}
