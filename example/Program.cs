/*
 * Runs both drivers against SimulatedInstrument ports loaded with canned replies, then prints
 * their results and the commands each driver wrote. The meter's reply keys carry index 2 to match
 * channel B, whose enum value is 2. The analyzer's point count "+5" matches its five trace values,
 * and its peak reply starts with the peak count, 2.
 */
using System;
using Agilent.Etms.Drivers;
using Agilent.Etms.MeasurementDrivers;

// A power meter with an E-series sensor on channel B.
SimulatedInstrument meter = new SimulatedInstrument();
meter.Replies["*IDN?"] = "Simulated,N1914A,MY12345678,A2.01.05";
meter.Replies["SERVice:SENSor2:TYPE?"] = "E9301A";
meter.Replies["SERVice:SENSor2:SNUM?"] = "MY41498765";
meter.Replies["READ2?"] = "-12.5";

PowerSensorWithEPM sensor = new PowerSensorWithEPM(meter);
sensor.Channel = PwrMtrChannel.B;
sensor.Frequency_MHz = 1000;
// ReadPower asks "READ2?" here and parses "-12.5" into -12.5.
Console.WriteLine("Power: {0} dBm", sensor.ReadPower());
Console.WriteLine("Sensor serial number: {0}", sensor.SerialNumber);
Console.WriteLine("Power meter commands: {0}", string.Join(" | ", meter.Commands));
Console.WriteLine();

// A signal analyzer with a sweep of five points and two peaks.
SimulatedInstrument analyzer = new SimulatedInstrument();
analyzer.Replies["*IDN?"] = "Simulated,N9020A,MY98765432,A.14.00";
analyzer.Replies["*OPT?"] = "526,P26,MPB";
analyzer.Replies["*OPC?"] = "1";
analyzer.Replies["SWEEP:POINTS?"] = "+5";
analyzer.Replies["TRACE?"] = "-80.1,-75.3,-20.4,-74.9,-81.2";
analyzer.Replies[":CALC:DATA:PEAKS?"] = "2,1.0E+009,-20.4,1.2E+009,-35.7";

XsaSpectrumAnalyzer sa = new XsaSpectrumAnalyzer(analyzer);
Console.WriteLine("Model type: {0}", sa.ModelType);
sa.Frequency_MHz = 1000;
sa.FrequencySpan_MHz = 400;
sa.TakeSweep();
Console.WriteLine("Trace: {0}", string.Join(", ", sa.ReadTrace()));
// Each row i holds one peak, with its frequency in column 0 and its level in column 1.
double[,] peaks = sa.GetPeaks(-60, 6);
for (int i = 0; i < peaks.GetLength(0); i++)
    Console.WriteLine("Peak {0}: {1} Hz, {2} dBm", i + 1, peaks[i, 0], peaks[i, 1]);
Console.WriteLine("Analyzer commands: {0}", string.Join(" | ", analyzer.Commands));
