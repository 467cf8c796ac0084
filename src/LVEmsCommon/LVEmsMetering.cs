namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Metering inputs as the function validators name them.
    /// </summary>
    public static class LVEmsMetering
    {
        /// <summary>
        /// Index into LVMeteringController.GetInputEnabled(), which is in acquisition order (E1,
        /// I1, E2, I2, E3, I3, E4, I4, then AI1-AI8). V1-Q are those eight E and I slots: the
        /// validators pair them with the phasor inputs E1 (V1), E2 (V3), E3 (I1), E4 (P) and I1
        /// (V2), I2 (V4), I3 (I2), I4 (Q). The DFIG names take the next slots. Count sizes the
        /// arrays.
        /// </summary>
        public enum PortIndex
        {
            V1 = 0,
            V2,
            V3,
            V4,
            I1,
            I2,
            P,
            Q,
            F1,
            F2,
            Sr,
            Stator_I,
            Stator_P,
            Stator_Q,
            Count
        }
    }
}
