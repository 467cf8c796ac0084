/*
 * Runs the acquisition facade end to end in Simulated mode and prints one phasor measurement and
 * one scope capture. One phasor buffer and one scope buffer are registered before the receiver
 * thread starts. Three simulated sine signals are then set on inputs 0, 1 and 4. Read polls a
 * buffer until its first record appears and turns the bytes into floats.
 */
using System;
using System.Threading;
using RaltaLia.Acq;
using RaltaLia.GarmeTec;
using RaltaLia.GarmeTec.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq.Example
{
    /// <summary>
    /// Does the host program's part: brings the facade up in Simulated mode, sets a simulated
    /// signal set, prints one phasor measurement and one scope capture, then closes.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            LVEmsDaiController dai = new LVEmsDaiController();
            dai.SetConnectionMode(ModuleConnectionMode.Simulated);
            dai.SetModule9063Index(0);
            // Returns before any buffer is created or any thread is started.
            if (!dai.InitModules())
            {
                Console.WriteLine("InitModules failed");
                return;
            }
            LVAcqDataBuffer phasorBuffer = new LVAcqDataBuffer(LVAcqDataType.DATA_PHASOR);
            LVAcqDataBuffer scopeBuffer = new LVAcqDataBuffer(LVAcqDataType.DATA_SCOPE);
            dai.AddBuffer(phasorBuffer);
            dai.AddBuffer(scopeBuffer);
            dai.StartThread9063();

            // E1: 120 V RMS at 60 Hz; E2: the same, 30 degrees behind; I1: 2 A RMS at 60 Hz.
            dai.SetSimulationParameter(0, Sine(120, 0));
            dai.SetSimulationParameter(1, Sine(120, -Math.PI / 6));
            dai.SetSimulationParameter(4, Sine(2, 0));
            Console.WriteLine("Module {0}", dai.GetModuleSerialNumber());

            dai.SetPhasorInput(0, OnOffEnumFullText.On);
            dai.SetPhasorInput(1, OnOffEnumFullText.On);
            dai.SetPhasorRef(0);
            dai.SetStartPhasorAcq(true);
            // Each input takes three floats: RMS, angle in degrees and frequency. E1 is at 0..2
            // and E2 is at 3..5.
            float[] phasor = Read(phasorBuffer);
            string[] names = { "E1", "E2" };
            for (int i = 0; i < 2; i++)
                Console.WriteLine("Phasor {0}: {1:F1} RMS, {2:F1} deg, {3:F2} Hz", names[i], phasor[3 * i], phasor[3 * i + 1], phasor[3 * i + 2]);

            dai.SetScopeChInput(0, LVEmsScope.ChannelInput.Phasor_Input1);
            dai.SetScopeChInput(1, LVEmsScope.ChannelInput.Current_Input1);
            dai.SetTimeBase(0.005f);
            dai.SetStartScopeAcq(true, 0);
            float[] scope = Read(scopeBuffer);
            // Channels lie end to end with n samples each, and channel ch starts at ch * n. For
            // example, a record of 1801 floats gives n = 200, so channel 2 starts at float 200.
            int n = (scope.Length - 1) / 9;
            for (int ch = 0; ch < 2; ch++)
            {
                // The min and max start at opposite extremes, so the first sample replaces both.
                float max = float.MinValue, min = float.MaxValue;
                for (int j = 0; j < n; j++)
                {
                    max = Math.Max(max, scope[ch * n + j]);
                    min = Math.Min(min, scope[ch * n + j]);
                }
                Console.WriteLine("Scope channel {0}: {1} samples, max {2:F1}, min {3:F1}, first {4:F1} {5:F1} {6:F1}", ch + 1, n, max, min, scope[ch * n], scope[ch * n + 1], scope[ch * n + 2]);
            }

            dai.CloseLVDAM();
            dai.Dispose();
        }

        private static LVEmsSignal Sine(double rms, double phase)
        {
            // The phase is in radians, as the caller's -Math.PI / 6 shows. The frequency is always
            // 60 Hz.
            return new LVEmsSignal() { waveForm = LVEmsSignal.WaveForm.PerSinusoidal, amplitude = rms, frequency = 60, phase = phase };
        }

        // Waits for the receiver to write a record into the buffer and returns it as floats.
        private static float[] Read(LVAcqDataBuffer buffer)
        {
            // LastRecord stays null until the receiver writes once. The record returned is the
            // latest one at that moment.
            while (buffer.LastRecord == null)
                Thread.Sleep(20);
            byte[] record = buffer.LastRecord;
            // Any bytes past a multiple of four are dropped. BlockCopy keeps the machine's byte
            // order.
            float[] values = new float[record.Length / 4];
            Buffer.BlockCopy(record, 0, values, 0, values.Length * 4);
            return values;
        }
    }
}
