namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings of the STATCOM function panel.
    /// </summary>
    public static class LVEmsStatCom
    {
        /// <summary>
        /// Function of the panel, sent as is in byte 0 of the init frame.
        /// </summary>
        public enum FunctionType
        {
            SERIES_COMPENSATION = 0,
            STATCOM
        }

        /// <summary>
        /// Control mode, sent as is in byte 4 of the init frame.
        /// </summary>
        public enum CtrlMode
        {
            VDC = 0
        }
    }
}
