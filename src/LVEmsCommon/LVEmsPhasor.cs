namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Phasor inputs and references as the function validators name them.
    /// </summary>
    public static class LVEmsPhasor
    {
        // Phasor input numbers (org order: E1-E4 are 0-3, I1-I4 are 4-7), as passed to
        // LVPhasorController.GetPhasorInput.
        public const int Input1 = 1;
        public const int Input2 = 2;
        public const int Input3 = 3;
        public const int Input6 = 6;
        public const int Input7 = 7;

        /// <summary>
        /// Values of LVPhasorController.GetPhasorRef(), which returns the reference input in
        /// acquisition order (LVEmsGlobal.FromOrgToAcq). Each name is checked together with one
        /// input: CurrentSense1 with Input1, CurrentSense2 with Input2, VddVoltageSense with
        /// Input3, VdcVoltageSense2 with Input6 and CurrentSense3 with Input7.
        /// </summary>
        public static class PhasorRef
        {
            public const int CurrentSense1 = 2;
            public const int CurrentSense2 = 4;
            public const int VdcVoltageSense2 = 5;
            public const int VddVoltageSense = 6;
            public const int CurrentSense3 = 7;
        }
    }
}
