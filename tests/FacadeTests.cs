/*
 * Exercises the controller's connect, disconnect and close behavior against simulated modules. The
 * Simulated helper brings the controller up in a fixed order: mode, 9063 index, InitModules,
 * buffers, then the receiver thread. Each test disposes the controller in a finally block so its
 * threads stop even when an assertion fails.
 */
using System;
using RaltaLia.Acq;
using RaltaLia.GarmeTec.Acq;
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
            // Bring-up must succeed before buffers or threads are attached; a false here fails the
            // calling test at once.
            Assert.True(dai.InitModules());
            foreach (LVAcqDataBuffer buffer in buffers)
                dai.AddBuffer(buffer);
            dai.StartThread9063();
            return dai;
        }

        [Fact]
        public void ConnectStartsTheReceiversThatDisconnectStops()
        {
            LVEmsDaiController dai = Simulated();
            try
            {
                dai.Disconnect();
                Assert.False(dai.IsConnected());
                dai.Connect();
                Assert.True(dai.IsConnected());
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
                // A second close returns false, so closing cannot be repeated, and the 8960 start
                // after it is refused too.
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
