using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using RaltaLia.Acq;
using RaltaLia.GarmeTec.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;
using Xunit;

namespace RaltaLia.GarmeTec.Acq.Tests
{
    // The capture jobs through the facade in Simulated mode.
    public class CaptureJobTests
    {
        private const LVEmsGlobal.ErrorType NoError = LVEmsGlobal.ErrorType.NoError;
        private static readonly float Sqrt2 = (float)Math.Sqrt(2);

        // Mean number of samples between the rising zero crossings, each interpolated.
        private static double Period(float[] x)
        {
            double first = -1, last = 0;
            int count = 0;
            for (int i = 1; i < x.Length; i++)
            {
                if (x[i - 1] < 0 && x[i] >= 0)
                {
                    last = i - 1 + x[i - 1] / (double)(x[i - 1] - x[i]);
                    if (count++ == 0)
                        first = last;
                }
            }
            return (last - first) / (count - 1);
        }

        // Starts one capture and returns the record it writes into the buffer.
        private static float[] Capture(LVAcqDataBuffer buffer, Func<LVEmsGlobal.ErrorType> start)
        {
            byte[] previous = buffer.LastRecord;
            Assert.Equal(NoError, start());
            return AcquisitionCoreTests.NextRecord(buffer, previous);
        }

        private static void NoRecordAfter(int ms, params LVAcqDataBuffer[] buffers)
        {
            Thread.Sleep(ms);
            Assert.All(buffers, b => Assert.Null(b.LastRecord));
        }

        // The simulator, keeping the last acquisition table it is sent.
        private sealed class TableKeeping : GarmeTecPtsSimulator
        {
            internal volatile byte[] Table;

            internal TableKeeping() : base(0) { }

            public override bool WriteAcq(LVEmsCommand cmd)
            {
                if (cmd.name == LVEmsGlobal.Commands.CMD_9063_BASIC_SETTINGS)
                    Table = (byte[])cmd.command.Clone();
                return base.WriteAcq(cmd);
            }
        }

        private static LVEmsSignal Square(double amplitude, double frequency)
        {
            LVEmsSignal s = ModuleServerTests.Sine(amplitude, frequency);
            s.waveForm = LVEmsSignal.WaveForm.Square;
            return s;
        }

        // Scope: 10 divisions of 5 ms: 1024 samples per input over 50 ms, 20480 Hz.
        [Fact]
        public void ScopeShowsEachChannelsInputAndAnInterruptDropsThePendingCapture()
        {
            LVAcqDataBuffer scope = new LVAcqDataBuffer(LVAcqDataType.DATA_SCOPE);
            LVEmsDaiController dai = FacadeTests.Simulated(scope);
            try
            {
                dai.SetSimulationParameter(0, ModuleServerTests.Sine(120, 60));
                dai.SetSimulationParameter(4, ModuleServerTests.Sine(2, 60));
                dai.SetScopeChInput(0, LVEmsScope.ChannelInput.Phasor_Input1);
                dai.SetScopeChInput(1, LVEmsScope.ChannelInput.Current_Input1);
                dai.SetTimeBase(0.005f);
                dai.SetScopeTrigType(1);
                dai.SetScopeTrigSource(0);
                dai.SetScopeTrigLevel(0);
                dai.SetScopeTrigSlope(0);

                float[] record = Capture(scope, () => dai.SetStartScopeAcq(true, 0));

                Assert.Equal(9 * 1024 + 1, record.Length);
                float[] e1 = AcquisitionCoreTests.Block(record, 0, 1024);
                // Peak 120·√2 = 169.7 V, within a count of 1600/4094 V; period 20480/60 = 341.3.
                Assert.InRange(e1.Max(), 120 * Sqrt2 - 0.5f, 120 * Sqrt2 + 0.5f);
                Assert.InRange(Period(e1), 340.8, 341.9);
                Assert.InRange(AcquisitionCoreTests.Block(record, 1, 1024).Max(), 2 * Sqrt2 - 0.03f, 2 * Sqrt2 + 0.03f);
                Assert.All(AcquisitionCoreTests.Block(record, 2, 1024), v => Assert.Equal(0f, v));

                // With the thread held, the start queues its request and the interrupt removes it.
                byte[] last = scope.LastRecord;
                dai.StopThread9063();
                Assert.Equal(NoError, dai.SetStartScopeAcq(true, 0));
                dai.InterruptScopeAcq();
                dai.StartThread9063();
                Thread.Sleep(300);
                Assert.Same(last, scope.LastRecord);
                Capture(scope, () => dai.SetStartScopeAcq(true, 0));
            }
            finally
            {
                dai.Dispose();
            }
        }

        // Phasors: E2 lags E1 by 30°.
        [Fact]
        public void PhasorGivesRmsFrequencyAndTheShiftBetweenTwoInputs()
        {
            LVAcqDataBuffer phasor = new LVAcqDataBuffer(LVAcqDataType.DATA_PHASOR);
            LVEmsDaiController dai = FacadeTests.Simulated(phasor);
            try
            {
                dai.SetSimulationParameter(0, ModuleServerTests.Sine(120, 60));
                dai.SetSimulationParameter(1, ModuleServerTests.Sine(120, 60, -Math.PI / 6));
                dai.SetPhasorInput(0, OnOffEnumFullText.On);
                dai.SetPhasorInput(1, OnOffEnumFullText.On);
                dai.SetPhasorRef(0);

                float[] record = Capture(phasor, () => dai.SetStartPhasorAcq(true));

                Assert.Equal(24, record.Length);
                Assert.InRange(record[0], 119.5f, 120.5f);
                Assert.InRange(record[2], 59.9f, 60.1f);
                Assert.InRange(record[3], 119.5f, 120.5f);
                double shift = ((record[1] - record[4]) % 360 + 540) % 360 - 180;
                Assert.InRange(shift, 29.5, 30.5);
                Assert.Equal(0f, record[6]);
            }
            finally
            {
                dai.Dispose();
            }
        }

        // The phase the phasor gives is that of its window's start, and its frequency holds for any
        // window of two periods. The simulator starts its windows at the wall clock, so only a
        // given window can show it: two periods of a 60 Hz cosine at -89.5° in 1024 samples read
        // -89.5°, though the second rising crossing of the mean falls past the last sample.
        [Fact]
        public void PhasorPhaseAndFrequencyAreThoseOfTheWindow()
        {
            LVPhasorController phasor = new LVPhasorController(new LVAcqEmsDaiDataReceiver());
            phasor.SetPhasorInput(0, OnOffEnumFullText.On);
            phasor.SampleFreq = 30 * 1024;
            float[] window = Enumerable.Range(0, 1024).Select(j => (float)(100 * Math.Cos(2 * Math.PI * 2 * j / 1024 - 89.5 * Math.PI / 180))).ToArray();
            float[] result = new float[24];

            phasor.ConvertDataForPhasor(window, result);

            Assert.InRange(result[1], -89.6f, -89.4f);
            Assert.InRange(result[2], 59.9f, 60.1f);
        }

        // Metering: 2048 samples over 4 cycles, 512 samples per period. A removed buffer gets none.
        [Fact]
        public void MeteringReturnsTheInputsSamplesAndTheEncoderValue()
        {
            LVAcqDataBuffer metering = new LVAcqDataBuffer(LVAcqDataType.DATA_METERING);
            LVAcqDataBuffer removed = new LVAcqDataBuffer(LVAcqDataType.DATA_METERING);
            LVEmsDaiController dai = FacadeTests.Simulated(metering, removed);
            try
            {
                dai.RemoveBuffer(removed);
                dai.SetSimulationParameter(0, ModuleServerTests.Sine(120, 60));
                dai.SetEncoderValue(-1234);
                dai.SetMeteringInputs(0, new ArrayList() { 0 });
                dai.SetMeteringInputs(1, new ArrayList() { 16 });
                dai.SetBaseFrequency(0, 60);
                dai.SetNbCycles(4);

                float[] record = Capture(metering, () => dai.SetStartMeteringAcq(true));

                Assert.Equal(16 * 2048 + 2, record.Length);
                float[] e1 = AcquisitionCoreTests.Block(record, 0, 2048);
                Assert.InRange(e1.Max(), 120 * Sqrt2 - 0.5f, 120 * Sqrt2 + 0.5f);
                Assert.InRange(Period(e1), 511.5, 512.5);
                Assert.All(AcquisitionCoreTests.Block(record, 1, 2048), v => Assert.Equal(0f, v));
                Assert.Equal(-1234f, record[32768]);
                Assert.Equal(0f, record[32769]);
                Assert.Null(removed.LastRecord);
            }
            finally
            {
                dai.Dispose();
            }
        }

        // Metering limits: at most 16384 samples in all, and below 2048 per input only when more than
        // 8192 are asked in all. A refused start queues nothing.
        [Fact]
        public void MeteringStartAnswersTheSampleCountLimits()
        {
            LVAcqDataBuffer metering = new LVAcqDataBuffer(LVAcqDataType.DATA_METERING);
            LVEmsDaiController dai = FacadeTests.Simulated(metering);
            try
            {
                dai.SetSimulationParameter(0, ModuleServerTests.Sine(120, 60));
                dai.SetMeteringInputs(0, new ArrayList() { 0, 1, 2, 3, 4, 5, 6, 7 });
                dai.SetBaseFrequency(0, 60);
                dai.SetNbCycles(4);

                dai.SetNbSamplePerInput(2049);    // 8 × 2049 = 16392
                Assert.Equal(LVEmsGlobal.ErrorType.METERING_NUMBER_OF_SAMPLE_PER_INPUT_EXCEEDS_MAX, dai.SetStartMeteringAcq(true));
                dai.SetNbSamplePerInput(1024);    // 8 × 1024 = 8192
                Assert.Equal(LVEmsGlobal.ErrorType.METERING_NUMBER_OF_SAMPLE_PER_INPUT_TOO_LOW, dai.SetStartMeteringAcq(true));
                NoRecordAfter(300, metering);

                dai.SetNbSamplePerInput(2048);    // 8 × 2048 = 16384
                float[] record = Capture(metering, () => dai.SetStartMeteringAcq(true));
                Assert.InRange(AcquisitionCoreTests.Block(record, 0, 2048).Max(), 120 * Sqrt2 - 0.5f, 120 * Sqrt2 + 0.5f);
            }
            finally
            {
                dai.Dispose();
            }
        }

        // Harmonics, fixed fundamental. A square wave of amplitude A has a fundamental of RMS
        // 4A/(π√2) = 0.9003·A and odd harmonics of 1/k of it; its RMS being A, the rest is
        // √(1 - 0.9003²) = 0.4352·A: 43.5 % of the AC RMS, 48.3 % of the fundamental.
        [Fact]
        public void HarmonicsOfASquareWaveAtAFixedFundamental()
        {
            LVAcqDataBuffer harmonic = new LVAcqDataBuffer(LVAcqDataType.DATA_HARMONIC);
            LVEmsDaiController dai = FacadeTests.Simulated(harmonic);
            TableKeeping module = new TableKeeping();
            try
            {
                FieldInfo field = typeof(LVEmsDaiController).GetField("dataReceiver", BindingFlags.NonPublic | BindingFlags.Instance);
                ((LVAcqEmsDaiDataReceiver)field.GetValue(dai)).Acq9063 = module;
                // The facade sets the signals of the simulator class alone, so they are set here.
                module.InitParameters(0, Square(100, 60));
                dai.SetHarmonicInput(1);
                dai.SetFundamentalFreq(60);

                float[] record = Capture(harmonic, () => dai.SetStartHarmonicAcq(true));

                // The rate is the one whose whole 12 MHz period comes nearest: 5 periods in 16384
                // samples, 196608 Hz (61.04), sent as 72 MHz / 196608 = 366 timer cycles.
                Assert.Equal(new byte[] { 0, 0, 366 / 256, 366 % 256, 16384 / 256 }, module.Table.Take(5));
                Assert.Equal(43, record.Length);
                Assert.InRange(record[1], 89.5f, 90.5f);
                foreach (int k in new[] { 3, 5, 7, 9 })
                    Assert.InRange(record[k] / record[1], 1f / k - 0.005f, 1f / k + 0.005f);
                foreach (int k in new[] { 0, 2, 4, 6 })
                    Assert.InRange(record[k], 0f, 0.5f);
                Assert.InRange(record[41], 43.0f, 44.0f);
                Assert.InRange(record[42], 47.8f, 48.8f);
            }
            finally
            {
                dai.Dispose();
            }
        }

        // Harmonics, automatic fundamental: a first capture measures the fundamental, the second
        // analyses it. The simulator's timer runs half a cycle short: at 50 Hz, 6 periods in 16384
        // samples at 136533 Hz are timed as 72 MHz / 526.5, 0.16 % fast, so the window holds 5.990
        // of them and the leak reads as about 1.7 % of distortion.
        [Fact]
        public void AutomaticFundamentalFindsASineAndOnlyItsFundamental()
        {
            LVAcqDataBuffer harmonic = new LVAcqDataBuffer(LVAcqDataType.DATA_HARMONIC);
            LVEmsDaiController dai = FacadeTests.Simulated(harmonic);
            try
            {
                dai.SetSimulationParameter(0, ModuleServerTests.Sine(120, 50));
                dai.SetHarmonicInput(1);
                dai.SetFundamentalFreqType(2);

                float[] record = Capture(harmonic, () => dai.SetStartHarmonicAcq(true));

                Assert.InRange(dai.GetFundamentalFreq(), 49.95f, 50.05f);
                Assert.InRange(record[1], 119.5f, 120.5f);
                Assert.All(record.Skip(2).Take(39), v => Assert.InRange(v, 0f, 0.5f));
                Assert.InRange(record[42], 0f, 2f);
            }
            finally
            {
                dai.Dispose();
            }
        }

        // Series compensation: slots in acquisition order (E1 0, I1 1, E2 2, I2 3); the last slot
        // names the module.
        [Fact]
        public void SeriesCompensationRecordHoldsEachEnabledInput()
        {
            LVAcqDataBuffer series = new LVAcqDataBuffer(LVAcqDataType.DATA_SERIES);
            LVEmsDaiController dai = FacadeTests.Simulated(series);
            try
            {
                dai.SetModule9063Index(1);
                dai.SetSimulationParameter(0, ModuleServerTests.Sine(120, 60));
                dai.SetSimulationParameter(5, ModuleServerTests.Sine(2, 60));
                dai.SetSCInputs(0, new ArrayList() { 0 });
                dai.SetSCInputs(1, new ArrayList() { 5 });
                dai.SetSCNbSamplePerInput(2048);
                dai.SetBaseFrequency(8, 60);
                dai.SetSCNbCycles(4);

                float[] record = Capture(series, () => dai.SetStartSCAcq(true));

                Assert.Equal(16 * 2048 + 1, record.Length);
                float[] e1 = AcquisitionCoreTests.Block(record, 0, 2048);
                Assert.InRange(e1.Max(), 120 * Sqrt2 - 0.5f, 120 * Sqrt2 + 0.5f);
                Assert.InRange(Period(e1), 511.5, 512.5);
                Assert.InRange(AcquisitionCoreTests.Block(record, 3, 2048).Max(), 2 * Sqrt2 - 0.03f, 2 * Sqrt2 + 0.03f);
                Assert.All(AcquisitionCoreTests.Block(record, 1, 2048), v => Assert.Equal(0f, v));
                Assert.Equal(1f, record[32768]);
            }
            finally
            {
                dai.Dispose();
            }
        }

        // Input ranges: with E automatic, a capture whose counts stay within 1862..2231 (±72 V on
        // ±800) switches E to ±80 V, and a clipped ±80 switches it back to ±800; I keeps the span
        // set.
        [Fact]
        public void InputRangesAndClippingFollowTheSignalsSize()
        {
            LVAcqDataBuffer metering = new LVAcqDataBuffer(LVAcqDataType.DATA_METERING);
            LVEmsDaiController dai = FacadeTests.Simulated(metering);
            Func<LVEmsGlobal.ErrorType> start = () => dai.SetStartMeteringAcq(true);
            try
            {
                dai.SetSimulationParameter(0, ModuleServerTests.Sine(20, 60));
                dai.SetSimulationParameter(4, ModuleServerTests.Sine(3, 60));
                dai.SetMeteringInputs(0, new ArrayList() { 0, 4 });
                dai.SetBaseFrequency(0, 60);
                dai.SetNbCycles(4);

                // 20·√2 = 28.28 V: ±800 at first, ±80 from then on, where a count is 0.04 V
                // (0.39 V on ±800). 3·√2 = 4.24 A fits ±40 A.
                float[] record = Capture(metering, start);
                Assert.InRange(AcquisitionCoreTests.Block(record, 1, 2048).Max(), 3 * Sqrt2 - 0.03f, 3 * Sqrt2 + 0.03f);
                Assert.Equal(LVEmsGlobal.InputRangeE.MAX_150_V, dai.GetInputRangeE(0));
                Assert.Equal(LVEmsGlobal.InputRangeE.INPUT_E_LOW, dai.GetInputRangeSettingE(0));
                Assert.False(dai.Clipping(0));
                Assert.False(dai.Clipping(4));
                record = Capture(metering, start);
                Assert.InRange(AcquisitionCoreTests.Block(record, 0, 2048).Max(), 20 * Sqrt2 - 0.03f, 20 * Sqrt2 + 0.03f);

                // 500·√2 = 707 V clips ±80 V, then reads whole on ±800.
                dai.SetSimulationParameter(0, ModuleServerTests.Sine(500, 60));
                record = Capture(metering, start);
                Assert.InRange(AcquisitionCoreTests.Block(record, 0, 2048).Max(), 79.9f, 80f);
                Assert.True(dai.Clipping(0));
                Assert.Equal(LVEmsGlobal.InputRangeE.MAX_600_V, dai.GetInputRangeE(0));
                record = Capture(metering, start);
                Assert.InRange(AcquisitionCoreTests.Block(record, 0, 2048).Max(), 500 * Sqrt2 - 0.5f, 500 * Sqrt2 + 0.5f);
                Assert.False(dai.Clipping(0));

                // On ±4 A, 4.24 A clips; a fixed E range stays whatever the signal.
                dai.SetInputRangeI(0, LVEmsGlobal.InputRangeI.INPUT_I_LOW);
                dai.SetInputRangeE(0, LVEmsGlobal.InputRangeE.MAX_600_V);
                dai.SetSimulationParameter(0, ModuleServerTests.Sine(20, 60));
                record = Capture(metering, start);
                Assert.InRange(AcquisitionCoreTests.Block(record, 1, 2048).Max(), 3.99f, 4f);
                Assert.True(dai.Clipping(4));
                Assert.Equal(LVEmsGlobal.InputRangeI.INPUT_I_LOW, dai.GetInputRangeI(0));
                Assert.Equal(LVEmsGlobal.InputRangeI.INPUT_I_LOW, dai.GetInputRangeSettingI(0));
                Assert.Equal(LVEmsGlobal.InputRangeE.MAX_600_V, dai.GetInputRangeE(0));
            }
            finally
            {
                dai.Dispose();
            }
        }

        // Capture starts beside the synchroscope: powered, it holds E3 (its phase meter's input),
        // so every capture that asks for E3 is refused with the synchroscope's error and queues
        // nothing; on E1 it runs.
        [Fact]
        public void StartsAreRefusedWhileThePoweredSynchroscopeHoldsTheirInput()
        {
            LVAcqDataBuffer scope = new LVAcqDataBuffer(LVAcqDataType.DATA_SCOPE);
            LVAcqDataBuffer phasor = new LVAcqDataBuffer(LVAcqDataType.DATA_PHASOR);
            LVAcqDataBuffer metering = new LVAcqDataBuffer(LVAcqDataType.DATA_METERING);
            LVAcqDataBuffer harmonic = new LVAcqDataBuffer(LVAcqDataType.DATA_HARMONIC);
            LVEmsDaiController dai = FacadeTests.Simulated(scope, phasor, metering, harmonic);
            try
            {
                dai.SetSimulationParameter(0, ModuleServerTests.Sine(120, 60));
                dai.SetSimulationParameter(2, ModuleServerTests.Sine(120, 60));
                dai.OpenSynchroscope();
                dai.SetSynchroscopeType(LVEmsSynchroscope.FunctionType.SYNCHRONIZATION);
                dai.SetSynchroscopePower(true);
                dai.SetTimeBase(0.005f);
                dai.SetBaseFrequency(0, 60);
                dai.SetNbCycles(4);
                dai.SetFundamentalFreq(60);

                dai.SetScopeChInput(0, LVEmsScope.ChannelInput.Phasor_Input3);
                dai.SetPhasorInput(2, OnOffEnumFullText.On);
                dai.SetMeteringInputs(0, new ArrayList() { 2 });
                dai.SetHarmonicInput(3);
                Assert.Equal(LVEmsGlobal.ErrorType.E_YLSYNCSCOPECH3_NOT_ALLOWED, dai.SetStartScopeAcq(true, 0));
                Assert.Equal(LVEmsGlobal.ErrorType.SYNC_ERR_PP3, dai.SetStartPhasorAcq(true));
                Assert.Equal(LVEmsGlobal.ErrorType.Synchroscope_ValidateMeteringInput_1, dai.SetStartMeteringAcq(true));
                Assert.Equal(LVEmsGlobal.ErrorType.HarmonicInputForbiddenForSynchroscopeE3, dai.SetStartHarmonicAcq(true));
                NoRecordAfter(300, scope, phasor, metering, harmonic);

                dai.SetScopeChInput(0, LVEmsScope.ChannelInput.Phasor_Input1);
                dai.SetPhasorInput(2, OnOffEnumFullText.Off);
                dai.SetPhasorInput(0, OnOffEnumFullText.On);
                dai.SetMeteringInputs(0, new ArrayList() { 0 });
                dai.SetHarmonicInput(1);
                Capture(scope, () => dai.SetStartScopeAcq(true, 0));
                Capture(phasor, () => dai.SetStartPhasorAcq(true));
                Capture(metering, () => dai.SetStartMeteringAcq(true));
                Capture(harmonic, () => dai.SetStartHarmonicAcq(true));
            }
            finally
            {
                dai.Dispose();
            }
        }
    }
}
