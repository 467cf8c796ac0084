using System;
using System.Collections;
using System.Threading;
using RaltaLia.Acq;
using RaltaLia.GarmeTec.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;
using Xunit;

namespace RaltaLia.GarmeTec.Acq.Tests
{
    public class FacadeTests
    {
        // Brings the facade up the way the host does, in Simulated mode with the 9063 at index 0.
        internal static LVEmsDaiController Simulated(params LVAcqDataBuffer[] buffers)
        {
            LVEmsDaiController dai = new LVEmsDaiController();
            dai.SetConnectionMode(ModuleConnectionMode.Simulated);
            dai.SetModule9063Index(0);
            Assert.True(dai.InitModules());
            foreach (LVAcqDataBuffer buffer in buffers)
                dai.AddBuffer(buffer);
            dai.StartThread9063();
            return dai;
        }

        private static void StartMetering(LVEmsDaiController dai)
        {
            dai.SetMeteringInputs(0, new ArrayList() { 0 });
            dai.SetBaseFrequency(0, 60);
            dai.SetNbCycles(4);
            Assert.Equal(LVEmsGlobal.ErrorType.NoError, dai.SetStartMeteringAcq(true));
        }

        [Fact]
        public void BringUpReportsTheSimulatorAndRemovedBufferReceivesNoData()
        {
            LVAcqDataBuffer kept = new LVAcqDataBuffer(LVAcqDataType.DATA_METERING);
            LVAcqDataBuffer removed = new LVAcqDataBuffer(LVAcqDataType.DATA_METERING);
            LVEmsDaiController dai = Simulated(kept, removed);
            try
            {
                Assert.Equal("1Wired", dai.GetModuleSerialNumber());
                dai.RemoveBuffer(removed);
                dai.SetSimulationParameter(0, ModuleServerTests.Sine(120, 60));
                StartMetering(dai);

                AcquisitionCoreTests.NextRecord(kept);
                Assert.Null(removed.LastRecord);
            }
            finally
            {
                dai.Dispose();
            }
        }

        [Fact]
        public void ConnectStartsTheReceiversThatDisconnectStops()
        {
            LVAcqDataBuffer metering = new LVAcqDataBuffer(LVAcqDataType.DATA_METERING);
            LVEmsDaiController dai = Simulated(metering);
            try
            {
                dai.Disconnect();
                Assert.False(dai.IsConnected());
                dai.Connect();
                Assert.True(dai.IsConnected());
                StartMetering(dai);
                AcquisitionCoreTests.NextRecord(metering);
            }
            finally
            {
                dai.Dispose();
            }
        }

        [Fact]
        public void CloseLVDAMRefusesCommandsToBothReceivers()
        {
            LVEmsDaiController dai = Simulated();
            try
            {
                Assert.True(dai.CloseLVDAM());
                Assert.False(dai.CloseLVDAM());
                Assert.False(dai.Start8960());
            }
            finally
            {
                dai.Dispose();
            }
        }
    }
}
