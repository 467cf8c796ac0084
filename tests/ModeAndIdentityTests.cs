using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using RaltaLia.Acq;
using RaltaLia.GarmeTec.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;
using Xunit;

namespace RaltaLia.GarmeTec.Acq.Tests
{
    public class ModeAndIdentityTests
    {
        // The virtual lab's signals used here: E3 (shared signal 2) and the two analog outputs.
        private const int BridgeE3 = 2;
        private const int BridgeAO0 = 16;
        private const int BridgeAO1 = 17;

        private static LVEmsDaiController Up(ModuleConnectionMode mode, int index9063, int index8960)
        {
            LVEmsDaiController dai = new LVEmsDaiController();
            dai.SetConnectionMode(mode);
            dai.SetModule9063Index(index9063);
            dai.SetModule8960Index(index8960);
            Assert.True(dai.InitModules());
            return dai;
        }

        // Wired bring-up with the USB driver's module, whose device id does not verify, is refused
        // with no display, and a host that starts the thread anyway gets no record from it.
        [Fact]
        public void WiredBringUpIsRefusedAndTheRefusedModuleGivesNoRecord()
        {
            LVAcqDataBuffer metering = new LVAcqDataBuffer(LVAcqDataType.DATA_METERING);
            LVAcqDataBuffer synchronous = new LVAcqDataBuffer(LVAcqDataType.Synchronous);
            LVEmsDaiController dai = new LVEmsDaiController();
            LVEmsDaiController dai8960 = new LVEmsDaiController();
            try
            {
                dai.SetConnectionMode(ModuleConnectionMode.ModuleConnectionUSB);
                dai.SetModule9063Index(0);
                Assert.False(dai.InitModules());
                dai8960.SetConnectionMode(ModuleConnectionMode.ModuleConnectionUSB);
                dai8960.SetModule8960Index(0);
                Assert.False(dai8960.InitModules());

                dai.AddBuffer(metering);
                dai.StartThread9063();
                dai.SetMeteringInputs(0, new ArrayList() { 0 });
                dai.SetBaseFrequency(0, 60);
                dai.SetNbCycles(4);
                dai.SetStartMeteringAcq(true);
                dai8960.AddBuffer(synchronous);
                dai8960.StartThread8960();
                // The host keeps asking past the 8960 receiver's reconnection (about 2.5 s).
                Stopwatch watch = Stopwatch.StartNew();
                while (watch.ElapsedMilliseconds < 5000)
                {
                    dai8960.Refresh8960();
                    Thread.Sleep(250);
                }

                Assert.Null(metering.LastRecord);
                Assert.Null(synchronous.LastRecord);
            }
            finally
            {
                dai.Dispose();
                dai8960.Dispose();
            }
        }

        private static void Firmware(LVEmsDaiController dai, out int v9063, out int v8960)
        {
            v9063 = -1;
            v8960 = -1;
            dai.GetFirmwareVersion(9063, ref v9063);
            dai.GetFirmwareVersion(8960, ref v8960);
        }

        // Bring-up and identity of both modules in Simulated mode: the index reaches each
        // simulator's serial label (index 1 is "2" + Strings.Module1), and the combined mode of a
        // Simulated host is reported as USB.
        [Fact]
        public void SimulatedBringUpIdentifiesBothModules()
        {
            LVEmsDaiController dai = Up(ModuleConnectionMode.Simulated, 0, 1);
            try
            {
                Assert.Equal(ModuleConnectionMode.ModuleConnectionUSB, dai.GetConnectionMode());
                Assert.Equal("1Wired", dai.GetModuleSerialNumber());
                Assert.Equal("2Wireless", dai.GetModule8960SerialNumber());
            }
            finally
            {
                dai.Dispose();
            }
        }

        // In Virtual mode there is no wired module to query, so firmware is 0 for both, the 8960's
        // language and units are left as passed in, and nothing throws.
        [Fact]
        public void VirtualBringUpReportsNoFirmwareAndNoSerial()
        {
            LVEmsDaiController dai = Up(ModuleConnectionMode.Virtual, 0, 0);
            try
            {
                int v9063, v8960;
                Firmware(dai, out v9063, out v8960);
                Assert.Equal(0, v9063);
                Assert.Equal(0, v8960);
                byte language = 7, units = 7, nScale = 7;
                dai.Get8960LangAndUnits(ref language, ref units, ref nScale);
                Assert.Equal(new byte[] { 7, 7, 7 }, new[] { language, units, nScale });
                Assert.Equal("", dai.GetModuleSerialNumber());
                Assert.Equal("", dai.GetModule8960SerialNumber());
            }
            finally
            {
                dai.Dispose();
            }
        }

        // Wired mode with no index assigned: no module is opened (so no id check), InitModules
        // succeeds, the override reports None, and the "no module" branch gives firmware 0.
        [Fact]
        public void WiredModeWithoutIndexesOpensNothingAndReportsNone()
        {
            LVEmsDaiController dai = Up(ModuleConnectionMode.ModuleConnectionUSB, -1, -1);
            try
            {
                Assert.Equal(ModuleConnectionMode.ModuleConnectionNone, dai.GetConnectionMode());
                int v9063, v8960;
                Firmware(dai, out v9063, out v8960);
                Assert.Equal(0, v9063);
                Assert.Equal(0, v8960);
                Assert.Equal("", dai.GetModuleSerialNumber());
            }
            finally
            {
                dai.Dispose();
            }
        }

        // Link supervision of both modules: traffic through both receiver threads counts no
        // disconnection and raises no error.
        [Fact]
        public void ErrorStatusStaysClearThroughTraffic()
        {
            LVAcqDataBuffer metering = new LVAcqDataBuffer(LVAcqDataType.DATA_METERING);
            LVAcqDataBuffer synchronous = new LVAcqDataBuffer(LVAcqDataType.Synchronous);
            LVEmsDaiController dai = Up(ModuleConnectionMode.Simulated, 0, 0);
            try
            {
                dai.AddBuffer(metering);
                dai.AddBuffer(synchronous);
                dai.StartThread9063();
                dai.StartThread8960();
                dai.SetMeteringInputs(0, new ArrayList() { 0 });
                dai.SetBaseFrequency(0, 60);
                dai.SetNbCycles(4);
                Assert.Equal(LVEmsGlobal.ErrorType.NoError, dai.SetStartMeteringAcq(true));
                dai.Refresh8960();
                AcquisitionCoreTests.NextRecord(metering);
                AcquisitionCoreTests.NextRecord(synchronous);

                Assert.Equal(LVEmsGlobal.ErrorType.NoError, dai.GetErrorType9063());
                Assert.Equal(LVEmsGlobal.ErrorType.NoError, dai.GetErrorType8960());
                Assert.Equal(0, dai.Get9063NbDeconnection());
                Assert.Equal(0, dai.Get8960NbDeconnection());
            }
            finally
            {
                dai.Dispose();
            }
        }

        // Virtual metering: the virtual lab writes E3 = 100 V rms at 60 Hz on 20 V DC; a metering
        // capture of E3 (org 2, acquisition slot 4) holds it: mean 20, peaks 20 +/- 141.4.
        // One count is 1600 V / 4094, about 0.4 V.
        [Fact]
        public void VirtualMeteringCapturesTheSignalTheVirtualLabWrites()
        {
            LVEmsSignal e3 = ModuleServerTests.Sine(100, 60);
            e3.DC = 20;
            new LVBridge.LVBridge().Write(e3, BridgeE3);
            LVAcqDataBuffer buffer = new LVAcqDataBuffer(LVAcqDataType.DATA_METERING);
            LVEmsDaiController dai = Up(ModuleConnectionMode.Virtual, 0, -1);
            try
            {
                dai.AddBuffer(buffer);
                dai.StartThread9063();
                dai.SetMeteringInputs(0, new ArrayList() { 2 });
                dai.SetBaseFrequency(0, 60);
                dai.SetNbCycles(4);
                Assert.Equal(LVEmsGlobal.ErrorType.NoError, dai.SetStartMeteringAcq(true));

                float[] block = AcquisitionCoreTests.Block(AcquisitionCoreTests.NextRecord(buffer), 4, 2048);

                Assert.InRange(block.Average(), 19f, 21f);
                Assert.InRange(block.Max(), 160.4f, 162.4f);
                Assert.InRange(block.Min(), -122.4f, -120.4f);
            }
            finally
            {
                dai.Dispose();
            }
        }

        // Virtual analog outputs: each analog output value set through the facade reaches the virtual
        // lab as the DC level of its output signal.
        [Fact]
        public void VirtualAnalogOutputsReachTheBridge()
        {
            LVEmsDaiController dai = Up(ModuleConnectionMode.Virtual, 0, -1);
            try
            {
                dai.StartThread9063();
                dai.SetAnalogOutputValue(0, 1234);
                dai.SetAnalogOutputValue(1, 3000);

                LVBridge.LVBridge bridge = new LVBridge.LVBridge();
                Stopwatch watch = Stopwatch.StartNew();
                while (bridge.Read(BridgeAO1).DC != 3000 && watch.ElapsedMilliseconds < 10000)
                    Thread.Sleep(20);
                Assert.Equal(1234, bridge.Read(BridgeAO0).DC);
                Assert.Equal(3000, bridge.Read(BridgeAO1).DC);
            }
            finally
            {
                dai.Dispose();
            }
        }
    }
}
