namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings of the home energy function panel.
    /// </summary>
    public static class LVEmsHomeEnergy
    {
        /// <summary>
        /// State of one output. GetQState sends Ruptured as 0, Conn1 as 1 and the other
        /// connections as 2.
        /// </summary>
        public enum QState
        {
            Ruptured = 0,
            Conn1,
            Conn2,
            Conn23,
            Conn123
        }

        /// <summary>
        /// Function of the panel. The value plus 13 goes out in byte 0 of the init frame.
        /// </summary>
        public enum FunctionType
        {
            AC = 0,
            DC,
            GridConnectedInverter,
            Inverter,
            MPPTracker,
            Rectifier,
            TYPE_HEMS
        }

        /// <summary>
        /// MPP tracker input. GetMPPTState sends off and binaryCommand as 0, analog10V as 1 and
        /// analog5V as 2.
        /// </summary>
        public enum MPPTrackerEnum
        {
            off = 0,
            binaryCommand,
            analog10V,
            analog5V
        }
    }
}
