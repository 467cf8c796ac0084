using System;
using System.Linq;
using RaltaLia.GarmeTec.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;
using Xunit;

namespace RaltaLia.GarmeTec.Acq.Tests
{
    public class ModuleServerTests
    {
        internal static LVEmsSignal Sine(double rms, double frequency, double phase = 0)
        {
            return new LVEmsSignal() { waveForm = LVEmsSignal.WaveForm.PerSinusoidal, amplitude = rms, frequency = frequency, phase = phase, min = -800, max = 800 };
        }

        // An acquisition table laid out as LVEmsInstrumentController.BuildAcqTable lays it out:
        // timer 9375 with one PLL clock (about 7680 Hz), 1024 points per input, E1 and I1.
        private static LVEmsCommand AcqTable()
        {
            byte[] table = new byte[31];
            table[0] = 9374 / 256;
            table[1] = 9374 % 256;
            table[3] = 1;
            table[4] = 8;
            table[5] = 2;
            table[6] = 0;
            table[7] = 1;
            return new LVEmsCommand() { name = LVEmsGlobal.Commands.CMD_9063_BASIC_SETTINGS, command = table, module = LVEmsGlobal.Module.MODULE_9063 };
        }

        private static float[] Capture(GarmeTecPtsServer server)
        {
            Assert.True(server.WriteAcq(AcqTable()));
            Assert.True(server.WriteAcq(new LVEmsCommand() { name = LVEmsGlobal.Commands.CMD_9063_SCOPE, command = new byte[] { 1 }, length = 4096, module = LVEmsGlobal.Module.MODULE_9063 }));
            byte[] data = new byte[4096];
            Assert.True(server.ReadAcq(4096, data, (byte)LVEmsGlobal.EndPoints.Main));
            float[] real = new float[2048];
            new LV9063Controller().Convert9063Data(2, new int[] { 0, 1 }, 1024, data, real);
            return real;
        }

        private static float[] Block(float[] real, int input)
        {
            return Enumerable.Range(0, 1024).Select(j => real[input + j * 2]).ToArray();
        }

        [Fact]
        public void SimulatorCaptureConvertsBackToTheSignalSet()
        {
            GarmeTecPtsSimulator sim = new GarmeTecPtsSimulator(0);
            sim.InitParameters(0, Sine(120, 60));
            sim.InitParameters(4, Sine(2, 60));

            float[] real = Capture(sim);

            Assert.InRange(Block(real, 0).Max(), 168.2f, 171.2f);
            Assert.InRange(Block(real, 0).Min(), -171.2f, -168.2f);
            Assert.InRange(Block(real, 1).Max(), 2.78f, 2.88f);
            Assert.InRange(Block(real, 1).Min(), -2.88f, -2.78f);
        }

        [Fact]
        public void SimulatorReportsItsSerialWithTheResourceText()
        {
            string sn = "";
            new GarmeTecPtsSimulator(0).GetModuleSerialNumber(ref sn);
            Assert.Equal("1Wired", sn);
        }

        [Fact]
        public void WiredServerRefusesTheStandInModuleAndItsKeysUnlockNothing()
        {
            Assert.False(new GarmeTecPtsAcq(LVEmsGlobal.Module.MODULE_9063, 0).ValidateDeviceId());
            Assert.False(new GarmeTecPtsAcq(LVEmsGlobal.Module.LVDAC_8960, 0).ValidateDeviceId());

            var found = ModuleFunctionality.GetModuleFunctionality(LVEmsGlobal.Module.MODULE_9063);
            Assert.Single(found);
            Assert.All(found[0].functionality, f => Assert.Equal(-1, f));
        }

        [Fact]
        public void VirtualServerReturnsTheSignalWrittenIntoTheBridge()
        {
            LVBridge.LVBridge bridge = new LVBridge.LVBridge();
            bridge.Write(Sine(50, 60), 0);
            LVEmsSignal current = Sine(0.05, 60);
            current.min = -40;
            current.max = 40;
            bridge.Write(current, 3);

            float[] real = Capture(new GarmeTecPtsVirtual(0));

            Assert.InRange(Block(real, 0).Max(), 69.2f, 72.2f);
            Assert.InRange(Block(real, 1).Max(), 1.36f, 1.46f);
        }
    }
}
