using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
    /// <summary>
    /// Class representing any commands that can be send to a
    /// mode(Idle, Acquisition, ...) or to an instrument(DMM, Oscilloscope, ...)
    /// </summary>
    public class LVEmsCommand
    {
        public LVEmsGlobal.Commands name;
        public byte[] command;
        /// <summary>
        /// Expected answer length. 0 means no answer is checked.
        /// </summary>
        public int length;
        public LVEmsGlobal.Module module;
    }
}
