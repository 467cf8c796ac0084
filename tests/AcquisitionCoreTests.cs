/*
 * Test helpers: NextRecord waits for a record newer than the one given and unpacks its bytes as
 * floats, and Block cuts one input's samples out of such a record.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using RaltaLia.Acq;
using Xunit;

namespace RaltaLia.GarmeTec.Acq.Tests
{
    public class AcquisitionCoreTests
    {
        // Waits for the next record written into the buffer after the given one.
        internal static float[] NextRecord(LVAcqDataBuffer buffer, byte[] previous = null, int timeoutMs = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Arrays compare by reference, so only a different record array counts as new.
            while (buffer.LastRecord == null || buffer.LastRecord == previous)
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "no record of type " + buffer.DataType);
                Thread.Sleep(20);
            }
            byte[] record = buffer.LastRecord;
            float[] values = new float[record.Length / 4];
            // Four bytes per float; any trailing bytes short of four are dropped.
            Buffer.BlockCopy(record, 0, values, 0, values.Length * 4);
            return values;
        }

        internal static float[] Block(float[] record, int slot, int length)
        {
            // Slot s covers values s·length onward; for example, slot 1 with a length of 2048
            // starts at 2048.
            return record.Skip(slot * length).Take(length).ToArray();
        }
    }
}
