using System.Threading;
using RaltaLia.Acq;
using RaltaLia.GarmeTec.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;
using Xunit;

namespace RaltaLia.GarmeTec.Acq.Tests
{
    public class Dynamometer8540Tests
    {
        // Brings the facade up the way the host does for the 8540 alone: wired mode (the 8540 has no
        // id check), the 9063 and 8960 indexes left at -1, the serial port set, the thread started.
        private static LVEmsDaiController Wired(LVAcqDataBuffer buffer)
        {
            LVEmsDaiController dai = new LVEmsDaiController();
            dai.SetConnectionMode(ModuleConnectionMode.ModuleConnectionUSB);
            Assert.True(dai.InitModules());
            dai.SetPortCom8540(3);
            dai.AddBuffer(buffer);
            dai.StartThread8540();
            Assert.True(dai.Start8540());
            return dai;
        }

        // One periodic refresh: the data request queues behind the commands sent before it, so the
        // record that answers it reflects them all. A record is [speed r/min, torque N·m].
        private static float[] Refresh(LVEmsDaiController dai, LVAcqDataBuffer buffer)
        {
            byte[] previous = buffer.LastRecord;
            dai.Refresh8540();
            return AcquisitionCoreTests.NextRecord(buffer, previous);
        }

        [Fact]
        public void MotorAndDynamoSetPointsComeBackAsSpeedAndTorqueRecords()
        {
            LVAcqDataBuffer buffer = new LVAcqDataBuffer(LVAcqDataType.AcqData8540);
            LVEmsDaiController dai = Wired(buffer);
            try
            {
                // Motor: speed mode, the driver reports the 1500 r/min set point and no torque.
                dai.Set8540Function(LVEms8540.Function.Motor);
                dai.Set8540Speed(1500);
                dai.Set8540StartStop(LVEms8540.Power.On);
                Assert.Equal(new float[] { 1500f, 0f }, Refresh(dai, buffer));
                dai.Set8540StartStop(LVEms8540.Power.Off);
                Assert.Equal(new float[] { 0f, 0f }, Refresh(dai, buffer));

                // Dynamo: torque mode, 2 N·m goes out as 2, comes back as 200 hundredths, reads 2.
                dai.Set8540Function(LVEms8540.Function.Dynamo);
                dai.Set8540Torque(2);
                dai.Set8540StartStop(LVEms8540.Power.On);
                Assert.Equal(new float[] { 0f, 2f }, Refresh(dai, buffer));

                // Closing the serial port stops the dynamometer.
                Assert.True(dai.Close8540());
                Assert.Equal(new float[] { 0f, 0f }, Refresh(dai, buffer));
            }
            finally
            {
                dai.Dispose();
            }
        }

        // A refresh made before bring-up finds no module: no record, and the thread goes on to
        // answer once the module is there.
        [Fact]
        public void RefreshBeforeBringUpGivesNoRecordAndTheThreadAnswersAfterIt()
        {
            LVAcqDataBuffer buffer = new LVAcqDataBuffer(LVAcqDataType.AcqData8540);
            LVEmsDaiController dai = new LVEmsDaiController();
            try
            {
                dai.SetConnectionMode(ModuleConnectionMode.ModuleConnectionUSB);
                dai.AddBuffer(buffer);
                dai.StartThread8540();
                dai.Refresh8540();
                Thread.Sleep(200);
                Assert.Null(buffer.LastRecord);

                Assert.True(dai.InitModules());
                dai.SetPortCom8540(3);
                Assert.Equal(new float[] { 0f, 0f }, Refresh(dai, buffer));
            }
            finally
            {
                dai.Dispose();
            }
        }
    }
}
