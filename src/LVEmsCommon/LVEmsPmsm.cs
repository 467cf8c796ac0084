namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings of the PMSM function panel.
    /// </summary>
    public static class LVEmsPmsm
    {
        /// <summary>
        /// State of one output. GetQState sends Q1 as 0, Q2 as 1 and every PWM state as 2.
        /// </summary>
        public enum QState
        {
            Q1 = 0,
            Q2,
            Q1PWM,
            Q2PWM,
            Q1Q2PWM,
            Q2Q1PWM
        }

        /// <summary>
        /// Function of the panel. The init frame takes its function code from a switch on this
        /// value, not from the value itself.
        /// </summary>
        public enum FunctionType
        {
            ACInverter = 0,
            ACMotorDrive,
            Alternator,
            Generic,
            Load,
            Out,
            photovoltaic,
            PtiAlternator,
            RectifierInverter
        }

        public enum ControlModeEnum
        {
            Manual = 0,
            PmsmRI,
            Ramp,
            Vf,
            VfEncoder,
            Voltage
        }

        public enum PhaseSequenceEnum
        {
            Auto = 0,
            Normal,
            One,
            Scope
        }

        public enum MPPTrackerEnum
        {
            P1 = 0,
            Track
        }

        public enum CommandInputEnum
        {
            Keypad = 0,
            None
        }

        public enum ModulationTypeEnum
        {
            APWM = 0,
            SPWM
        }
    }
}
