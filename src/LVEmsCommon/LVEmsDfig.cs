namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings of the DFIG function panel.
    /// </summary>
    public static class LVEmsDfig
    {
        /// <summary>
        /// State of one output. GetQState sends Z as 0, OFF as 1 and ON as 2.
        /// </summary>
        public enum QState
        {
            Z = 0,
            OFF,
            ON
        }

        /// <summary>
        /// Function of the panel. The init frame takes its function code from a switch on this
        /// value, not from the value itself.
        /// </summary>
        public enum FunctionType
        {
            ActiveReactive = 0,
            DFIG_DCBUS,
            DFIG_PWMRECT,
            DFIG_SMART,
            DualLoad,
            FluxLinkage,
            Generator,
            HOME_DFIG,
            Motor,
            SingleLoad,
            VectorSpeed
        }
    }
}
