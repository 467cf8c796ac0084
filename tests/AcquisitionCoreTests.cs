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
    public class AcquisitionCoreTests
    {
        // Waits for the next record written into the buffer after the given one.
        internal static float[] NextRecord(LVAcqDataBuffer buffer, byte[] previous = null, int timeoutMs = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (buffer.LastRecord == null || buffer.LastRecord == previous)
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "no record of type " + buffer.DataType);
                Thread.Sleep(20);
            }
            byte[] record = buffer.LastRecord;
            float[] values = new float[record.Length / 4];
            Buffer.BlockCopy(record, 0, values, 0, values.Length * 4);
            return values;
        }

        internal static float[] Block(float[] record, int slot, int length)
        {
            return record.Skip(slot * length).Take(length).ToArray();
        }

        [Fact]
        public void MeteringCaptureThroughTheReceiverThread()
        {
            LVAcqEmsDaiDataReceiver receiver = new LVAcqEmsDaiDataReceiver();
            receiver.SetConnectionMode(ModuleConnectionMode.Simulated);
            receiver.Module9063Index = 0;
            Assert.True(receiver.InitModule9063());
            receiver.SetSimulationParameter(0, ModuleServerTests.Sine(120, 60));
            receiver.SetSimulationParameter(4, ModuleServerTests.Sine(2, 60));
            LVAcqDataBuffer buffer = new LVAcqDataBuffer(LVAcqDataType.DATA_METERING);
            receiver.AddBuffer(buffer);
            receiver.Start();
            try
            {
                LVMeteringController metering = new LVMeteringController(receiver);
                metering.SetMeteringInputs(0, new ArrayList() { 0 });
                metering.SetMeteringInputs(1, new ArrayList() { 4 });
                metering.BaseFreq = 60;
                metering.SetNbCycles(4);
                metering.SetStartMeteringAcq(true);

                float[] record = NextRecord(buffer);

                Assert.InRange(Block(record, 0, 2048).Max(), 168.2f, 171.2f);
                Assert.InRange(Block(record, 0, 2048).Min(), -171.2f, -168.2f);
                Assert.InRange(Block(record, 1, 2048).Max(), 2.78f, 2.88f);
                Assert.All(Block(record, 2, 2048), v => Assert.Equal(0f, v));
            }
            finally
            {
                receiver.Stop();
            }
        }
    }
}
