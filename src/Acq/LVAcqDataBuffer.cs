using System;

namespace RaltaLia.Acq
{
    /// <summary>
    /// A buffer the host creates for one data type and hands to AddBuffer. The receivers write
    /// each record of that type into it; the host reads the last one.
    /// </summary>
    public class LVAcqDataBuffer
    {
        private object thisLock = new object();
        private LVAcqDataType dataType;
        private byte[] lastRecord;

        public LVAcqDataBuffer(LVAcqDataType dataType)
        {
            this.dataType = dataType;
        }

        /// <summary>
        /// Type of the records this buffer receives.
        /// </summary>
        public LVAcqDataType DataType
        {
            get
            {
                return this.dataType;
            }
        }

        /// <summary>
        /// Copy of the last record written, or null before the first one. Each write makes a new
        /// array, so a reference that changed means a new record.
        /// </summary>
        public byte[] LastRecord
        {
            get
            {
                lock (this.thisLock)
                {
                    return this.lastRecord;
                }
            }
        }

        /// <summary>
        /// Stores count bytes of buffer, from offset, as the last record.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            byte[] record = new byte[count];
            Array.Copy(buffer, offset, record, 0, count);
            lock (this.thisLock)
            {
                this.lastRecord = record;
            }
        }
    }
}
