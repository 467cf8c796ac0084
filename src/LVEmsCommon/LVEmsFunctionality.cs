namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// One module found by ModuleFunctionality: its member index, serial number, the 32 keys it
    /// holds and the indexes of the functions they unlock (-1 in unused slots).
    /// </summary>
    public class LVEmsFunctionality
    {
        public int memberIndex;
        public string serialNumber = "";
        public uint[] keys = new uint[32];
        public int[] functionality = new int[32];

        public LVEmsFunctionality()
        {
        }

        /// <summary>
        /// The serial number proper: the text before the first NUL of the driver's fixed-length
        /// field. A server's label such as "1Wired" is kept whole.
        /// </summary>
        public string ExtractSerialNumber()
        {
            int end = this.serialNumber.IndexOf('\0');
            return (end >= 0) ? this.serialNumber.Substring(0, end) : this.serialNumber;
        }
    }
}
