using System.Collections;

namespace RaltaLia.Acq
{
    /// <summary>
    /// The buffers registered with a receiver, looked up by data type.
    /// </summary>
    public class LVAcqDataVirtualBuffer
    {
        private ArrayList buffers = new ArrayList();

        public LVAcqDataVirtualBuffer()
        {
        }

        public void AddBuffer(LVAcqDataBuffer buffer)
        {
            lock (this.buffers)
            {
                this.buffers.Add(buffer);
            }
        }

        public void RemoveBuffer(LVAcqDataBuffer buffer)
        {
            lock (this.buffers)
            {
                this.buffers.Remove(buffer);
            }
        }

        /// <summary>
        /// The buffers of the given data type, or null when there are none.
        /// </summary>
        public ArrayList FindBuffers(int dataType)
        {
            ArrayList found = new ArrayList();
            lock (this.buffers)
            {
                foreach (LVAcqDataBuffer buffer in this.buffers)
                {
                    if ((int)buffer.DataType == dataType)
                        found.Add(buffer);
                }
            }
            return (found.Count > 0) ? found : null;
        }
    }
}
