namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings of the chopper function panel.
    /// </summary>
    public static class LVEmsChopper
    {
        /// <summary>
        /// State of one output. GetQState sends OFF as 0, ON as 1 and the PWM states as 2.
        /// </summary>
        public enum QState
        {
            OFF = 0,
            ON,
            PWM,
            PWM2,
            PWM_COMPLEMENTED
        }

        /// <summary>
        /// Function of the panel, sent as is in byte 0 of the init frame.
        /// </summary>
        public enum FunctionType
        {
            AC_SINE = 0,
            CURRENT_LOOP_MODE,
            CURRENT_LOOP_MODE_ORIGINAL,
            DC_SINE,
            HomeEnergy,
            PhaseShifted,
            Rl,
            SPEED_LOOP_MODE,
            SPEED_LOOP_MODE_ORIGINAL,
            VoltageFred
        }

        /// <summary>
        /// Reference input. ANALOG_INPUT and POTENTIOMETER_VALUE add 2 to byte 3 of the init frame.
        /// </summary>
        public enum ReferenceInputEnum
        {
            ANALOG_INPUT = 0,
            FIXED_VALUE,
            FREQ_100,
            POT,
            POTENTIOMETER_VALUE,
            Timer_Port1,
            Timer_Port3,
            Vdc1,
            Vdc2
        }

        /// <summary>
        /// Feedback input. The value is packed as value * 8 into bits 3-5 of byte 3 of the init
        /// frame, so it must stay below 8.
        /// </summary>
        public enum FeedbackEnum
        {
            Battery = 0,
            Vac,
            Vdc1,
            Vdc2
        }

        public enum RotationEnum
        {
            CLOCK_WISE = 0,
            COUNTER_CLOCKWISE
        }

        public enum PulleyRatio
        {
            HIGH_PULLEY_RATIO = 0,
            LOW_PULLEY_RATIO
        }

        public enum ModulationTypeEnum
        {
            UNIPOLAR = 0
        }

        public enum FeedbackRange
        {
            R40A = 0,
            R4A
        }
    }
}
