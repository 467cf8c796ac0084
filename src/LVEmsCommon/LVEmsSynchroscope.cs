namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings of the synchroscope function panel.
    /// </summary>
    public static class LVEmsSynchroscope
    {
        /// <summary>
        /// Function of the panel, sent as is in byte 0 of the init frame. 29 is the phase-meter
        /// function that the simulator answers.
        /// </summary>
        public enum FunctionType
        {
            SYNCHRONIZATION = 29
        }
    }
}
