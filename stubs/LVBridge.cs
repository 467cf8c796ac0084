// Stand-in for LVBridge.LVBridge, the shared-memory link to the external virtual-lab program (a
// host program that this repository cannot have). The shared memory is a table of signals shared
// by every instance in the process; whoever plays the virtual lab writes the input signals.
using RaltaLia.GarmeTec.LVEmsCommon;

namespace LVBridge
{
    /// <summary>
    /// Reads and writes the signal table shared with the virtual lab.
    /// </summary>
    public class LVBridge
    {
        /// <summary>
        /// Number of signals in the table: inputs 0-7, analog outputs 16 and 17.
        /// </summary>
        private const int SIGNAL_COUNT = 18;

        private static readonly object tableLock = new object();
        private static readonly LVEmsSignal[] table = CreateTable();

        public LVBridge()
        {
        }

        /// <summary>
        /// The table lives in the process, so there is nothing to attach to.
        /// </summary>
        public void ConnectSharedMemory()
        {
        }

        /// <summary>
        /// The table outlives every instance, so there is nothing to release.
        /// </summary>
        public void Disconnect()
        {
        }

        /// <summary>
        /// Returns a copy of the signal at the given index.
        /// </summary>
        public LVEmsSignal Read(int index)
        {
            lock (tableLock)
            {
                return table[index].Clone();
            }
        }

        /// <summary>
        /// Stores a copy of the signal at the given index.
        /// </summary>
        public void Write(LVEmsSignal signal, int index)
        {
            lock (tableLock)
            {
                table[index] = signal.Clone();
            }
        }

        private static LVEmsSignal[] CreateTable()
        {
            LVEmsSignal[] signals = new LVEmsSignal[SIGNAL_COUNT];
            for (int i = 0; i < SIGNAL_COUNT; i++)
            {
                signals[i] = new LVEmsSignal();
            }
            return signals;
        }
    }
}
