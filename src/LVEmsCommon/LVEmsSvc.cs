namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings of the SVC function panel.
    /// </summary>
    public static class LVEmsSvc
    {
        public enum TscState
        {
            Block = 0,
            Unblock
        }

        /// <summary>
        /// Function of the panel. Only TSC_TCR sets a function code (0x4E or 0x4F) in byte 0.
        /// </summary>
        public enum FunctionType
        {
            Svc = 0,
            SVC,
            SVC_STATCOM,
            TSC_TCR
        }

        public enum CtrlModeSVC
        {
            delta_v = 0,
            firingAngle,
            FixedCap,
            ReactivePowerControl,
            Stab_Iq,
            STATCOM,
            SVC,
            Vdc,
            VLT,
            VoltageControl
        }
    }
}
