/*
 * Checks PowerSensorWithEPM against a SimulatedInstrument, using the exact commands it records and
 * the values it returns. Replies are keyed by the query text up to its first '?', matched without
 * regard to case. A query with no reply makes the read throw TimeoutException, so a test that sets
 * no reply also shows that the value was not asked for. Tests that never set Channel run on
 * channel A, and its enum value 1 shows in their commands.
 */
using System;
using Agilent.Etms.Drivers;
using Xunit;

namespace Agilent.Etms.MeasurementDrivers.Tests
{
    public class PowerSensorWithEPMTests
    {
        /// <summary>
        /// Four fields, so FWRev can take the last one, "A2.01.05".
        /// </summary>
        const string Identity = "Simulated,N1914A,MY1234,A2.01.05";

        /// <summary>
        /// With the N1914A the setter keeps B; with the U2002A the channel stays A.
        /// </summary>
        [Theory]
        [InlineData("N1914A", PwrMtrChannel.B)]
        [InlineData("U2002A", PwrMtrChannel.A)]
        public void Channel_IsKeptOnAForAModelHoldingU(string model, PwrMtrChannel expected)
        {
            SimulatedInstrument meter = Simulated.With("*IDN?", "Simulated," + model + ",MY1234,A1");
            PowerSensorWithEPM sensor = new PowerSensorWithEPM(meter);

            sensor.Channel = PwrMtrChannel.B;

            Assert.Equal(expected, sensor.Channel);
            // The setter writes its identity query in lower case. The reply still matches because
            // reply keys ignore case, but Commands keeps the text as written, and this array
            // comparison is case-sensitive.
            Assert.Equal(new[] { "*idn?" }, meter.Commands);
        }

        [Fact]
        public void Channel_IdentityWithOneFieldThrows()
        {
            PowerSensorWithEPM sensor = new PowerSensorWithEPM(Simulated.With("*IDN?", "N1914A"));

            // A reply without a comma splits into one field, so looking up the model field throws
            // IndexOutOfRangeException out of the setter.
            Assert.Throws<IndexOutOfRangeException>(() => sensor.Channel = PwrMtrChannel.B);
        }

        [Fact]
        public void Identify_ReadsSensorTypeSerialNumberAndFirmware()
        {
            SimulatedInstrument meter = Simulated.With("*IDN?", Identity,
                "SERVice:SENSor2:TYPE?", "E9301A", "SERVice:SENSor2:SNUM?", "MY4149");
            PowerSensorWithEPM sensor = new PowerSensorWithEPM(meter);
            sensor.Channel = PwrMtrChannel.B;

            Assert.Equal("E9301A", sensor.ModelNumber);
            Assert.Equal("E9301A", sensor.ModelNumber);
            Assert.Equal("MY4149", sensor.SerialNumber);
            Assert.True(sensor.IsDualRange);
            Assert.Equal("A2.01.05", sensor.FWRev);
            // ModelNumber asks the sensor type on every read, twice here. IsDualRange asks it
            // again, and an E9301A sensor gives true. FWRev takes the fourth field of a single
            // "*IDN?" reply.
            Assert.Equal(new[] { "*idn?", "SERVice:SENSor2:TYPE?", "SERVice:SENSor2:TYPE?",
                "SERVice:SENSor2:SNUM?", "SERVice:SENSor2:TYPE?", "*IDN?" }, meter.Commands);
        }

        [Fact]
        public void Identify_SensorNotESeriesAndIdentityWithoutFirmware()
        {
            SimulatedInstrument meter = Simulated.With("*IDN?", "Simulated,N1914A", "SERVice:SENSor1:TYPE?", "8481A");
            PowerSensorWithEPM sensor = new PowerSensorWithEPM(meter);

            // With no channel set, index 1 is used. An 8481A sensor is not E-series, so
            // SerialNumber returns "NotESeries" without asking for SNUM.
            Assert.Equal("NotESeries", sensor.SerialNumber);
            Assert.False(sensor.IsDualRange);
            // "Simulated,N1914A" has no firmware field; FWRev gives "0" instead of throwing as the
            // Channel setter does.
            Assert.Equal("0", sensor.FWRev);
            Assert.DoesNotContain("SERVice:SENSor1:SNUM?", meter.Commands);
        }

        [Fact]
        public void CalibrateAndZero_AreTrueWhenTheMeterCompletes()
        {
            SimulatedInstrument meter = Simulated.With("*OPC?", "1");
            PowerSensorWithEPM sensor = new PowerSensorWithEPM(meter);

            Assert.True(sensor.CalMeter());
            Assert.True(sensor.CalMeter(true));
            Assert.True(sensor.ZeroMeter());
            // Each call writes its calibration command and then waits on "*OPC?". CalMeter(true)
            // sends the same as CalMeter().
            Assert.Equal(new[] { "CAL1:ALL", "*OPC?", "CAL1:ALL", "*OPC?", "CAL1:ZERO:AUTO ONCE", "*OPC?" }, meter.Commands);

            // With no replies left, the "*OPC?" read throws TimeoutException, and CalMeter must
            // report false instead of passing the exception on.
            meter.Replies.Clear();
            Assert.False(sensor.CalMeter());
        }

        [Fact]
        public void SetUp_SendsEachSettingOnTheChannel()
        {
            SimulatedInstrument meter = Simulated.With("*IDN?", Identity, "SERVice:SENSor2:TYPE?", "E9301A");
            PowerSensorWithEPM sensor = new PowerSensorWithEPM(meter);
            sensor.Channel = PwrMtrChannel.B;
            // Drops the "*idn?" from the Channel setter so that the list starts with the settings.
            meter.Commands.Clear();

            sensor.TriggerMode = "Immediate";
            sensor.TriggerMode = "WithDelay";
            sensor.TriggerMode = "FreeRun";
            sensor.Resolution = 2;
            sensor.ReadingsPerSecond = 200;
            sensor.NumAverages = 16;
            sensor.SetAveragingToAuto();
            sensor.SensorRange = "Low";
            sensor.SensorRange = "High";
            sensor.SensorRange = "Auto";
            sensor.Frequency_MHz = 50;

            // Immediate turns continuous init off and then triggers once; WithDelay turns auto
            // delay on; FreeRun turns continuous init on. Resolution asks the sensor type before
            // it writes. 50 MHz goes out as 50000000 Hz, formatted with the invariant culture.
            Assert.Equal(new[] { "INIT2:CONT OFF", "TRIG2:IMM", "TRIG2:DEL:AUTO ON", "INIT2:CONT ON",
                "SERVice:SENSor2:TYPE?", "DISP:WIND2:RES 2", "SENS2:SPE 200", "SENS2:AVER:COUN 16",
                "SENS2:AVER:COUN:AUTO ON", "SENS2:POW:AC:RANG 0", "SENS2:POW:AC:RANG 1",
                "SENS2:POW:AC:RANG:AUTO ON", "SENS2:FREQ 50000000" }, meter.Commands);
            // Read back from the value set: no query follows the frequency command.
            Assert.Equal(50, sensor.Frequency_MHz);
        }

        [Fact]
        public void SetUp_ClampsAndFallsBack()
        {
            SimulatedInstrument meter = Simulated.With("SERVice:SENSor1:TYPE?", "E9301A");
            PowerSensorWithEPM sensor = new PowerSensorWithEPM(meter);

            sensor.Resolution = 7;
            sensor.ReadingsPerSecond = 33;
            sensor.NumAverages = -1;
            sensor.TriggerMode = "Gated";

            // 7 is clamped to 4. A rate of 33 goes out as speed 20 but reads back as 33. A count
            // of -1 turns auto averaging on. "Gated" writes nothing and still reads back.
            Assert.Equal(4, sensor.Resolution);
            Assert.Equal(33, sensor.ReadingsPerSecond);
            Assert.Equal("Gated", sensor.TriggerMode);
            Assert.Equal(new[] { "SERVice:SENSor1:TYPE?", "DISP:WIND1:RES 4", "SENS1:SPE 20",
                "SENS1:AVER:COUN:AUTO ON" }, meter.Commands);
        }

        [Fact]
        public void Resolution_SendsNothingForASensorModelStartingWithU()
        {
            SimulatedInstrument meter = Simulated.With("SERVice:SENSor1:TYPE?", "U2000A");
            PowerSensorWithEPM sensor = new PowerSensorWithEPM(meter);

            sensor.Resolution = 2;

            Assert.Equal(2, sensor.Resolution);
            // Only the type query is sent: for a U2000A sensor the resolution command is skipped,
            // yet the property reads back 2.
            Assert.Equal(new[] { "SERVice:SENSor1:TYPE?" }, meter.Commands);
        }

        [Fact]
        public void ReadPower_ReturnsTheMetersReading()
        {
            SimulatedInstrument meter = Simulated.With("READ1?", "-12.5", "MEAS1?", "-3.25", "FETC1?", "+1.5E+00");
            PowerSensorWithEPM sensor = new PowerSensorWithEPM(meter);

            Assert.Equal(-12.5, sensor.ReadPower());
            Assert.Equal(-3.25, sensor.MeasPower());
            // "+1.5E+00" parses to 1.5 under the invariant culture.
            Assert.Equal(1.5, sensor.FetchPower());
        }

        [Fact]
        public void Housekeeping_GoesToTheMeter()
        {
            SimulatedInstrument meter = Simulated.With("SYST:ERR?", "-113,\"Undefined header\"", "*OPC?", "1");
            PowerSensorWithEPM sensor = new PowerSensorWithEPM(meter);

            sensor.TimeOut_ms = 2500;
            sensor.ClearStatus();
            sensor.Reset();
            sensor.ClearErrorQueue();
            sensor.ClearErrorQueue(true);

            Assert.Equal(2500, sensor.TimeOut_ms);
            // The timeout goes straight through to the port's DeviceTimeOutmSec.
            Assert.Equal(2500, meter.DeviceTimeOutmSec);
            Assert.Equal("-113,\"Undefined header\"", sensor.GetError());
            Assert.Equal(-113, sensor.GetErrorNumber());
            Assert.True(sensor.OperationComplete());
            Assert.True(sensor.OperationComplete(1000));
            // ClearStatus and both ClearErrorQueue overloads each write "*CLS". GetError and
            // GetErrorNumber each ask "SYST:ERR?", and the number is the reply's leading field,
            // -113.
            Assert.Equal(new[] { "*CLS", "*RST", "*CLS", "*CLS", "SYST:ERR?", "SYST:ERR?", "*OPC?", "*OPC?" }, meter.Commands);
        }

        [Fact]
        public void Housekeeping_PlainErrorTextAndNoReply()
        {
            PowerSensorWithEPM sensor = new PowerSensorWithEPM(Simulated.With("SYST:ERR?", "No error"));

            // "No error" has no leading number and gives 0. With no "*OPC?" reply,
            // OperationComplete(1000) returns false instead of throwing.
            Assert.Equal(0, sensor.GetErrorNumber());
            Assert.False(sensor.OperationComplete(1000));
        }
    }
}
