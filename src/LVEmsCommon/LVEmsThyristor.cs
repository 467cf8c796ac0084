namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings of the thyristor function panel.
    /// </summary>
    public static class LVEmsThyristor
    {
        /// <summary>
        /// State of one thyristor output. GetQState turns it into the 2-bit frame code; PWM and
        /// PULSE share code 2.
        /// </summary>
        public enum QState
        {
            OFF = 0,
            ON,
            PWM,
            PULSE
        }

        /// <summary>
        /// Function of the panel. The value plus 64 goes out in byte 0 of the init frame (the DC
        /// motor types overwrite it with 80-82).
        /// </summary>
        public enum FunctionType
        {
            A17ThyristorTesting = 0,
            AC_CHOPPER,
            AVR,
            Capacitive,
            ControlledBridgeRectifier,
            ControlledRectifier,
            DC_MOTOR_CONTROLLER,
            DC_MOTOR_STARTER,
            DelayAndSequencingCircuit,
            DOUBLE_W,
            FcPwm,
            MagnCtrl,
            MULT_STAGE_W,
            NControlledBridgeRectifier,
            NNControlledBridgeRectifier,
            NoLoadCompen,
            PARALLEL_W,
            RectifierCtrl,
            RectifierOutput,
            ResistiveLoad,
            SequentialControlledBridgeRectifier,
            SERIES_W,
            SeriesCompen,
            SINGLE_PHASE_AC_AC,
            SINGLE_PHASE_BRIDGE,
            SingleControlledBridgeRectifier,
            SingleControlledRectifier,
            SingleSingleControlledRectifier,
            SPEED_CONTROL,
            THREE_PHASE_AC_AC,
            THREE_PHASE_BRIDGE,
            ThyristorFeedback,
            VOLTAGE_STAB
        }

        /// <summary>
        /// Feedback input. The value is packed as value * 8 into bits 3-5 of byte 3 of the init
        /// frame, so it must stay below 8.
        /// </summary>
        public enum FeedbackEnum
        {
            BatteryVoltage = 0,
            No_Speed_Feedback,
            Vac,
            Vdc1,
            Vdc2,
            Voltage
        }

        /// <summary>
        /// Control input. Voltage control adds 2 and current control adds 4 to byte 3 of the init
        /// frame; the others add nothing.
        /// </summary>
        public enum ControlInputEnum
        {
            INTERNAL_CONTROL = 0,
            VOLTAGE_CONTROL,
            CURRENT_CONTROL,
            FREQ_100,
            POT,
            Timer_Port1,
            Timer_Port3,
            Vdc1,
            Vdc2
        }

        public enum ZeroCrossingState
        {
            OFF = 0,
            ON
        }

        public enum StarterModeEnum
        {
            CLASSIC = 0
        }

        /// <summary>
        /// Soft stop of the DC motor starter, packed in bits 6-7 of byte 9 (0-3).
        /// </summary>
        public enum SoftStopEnum
        {
            NONE = 0
        }

        public enum RelayControlState
        {
            OFF = 0
        }

        public enum OverloadState
        {
            OFF = 0,
            ON = 1
        }

        public enum OnTimeControlEnum
        {
            INTERNAL = 0,
            EXTERNAL
        }

        /// <summary>
        /// Load configuration of the AVR. Byte 0 gets the value plus 2, and one more for
        /// THREE_PHASE_DELTA_Y, so Y-delta gives +2 (+3 premagnetized) and delta-Y +4 (+5): this
        /// order keeps the four codes apart.
        /// </summary>
        public enum LoadConfiguration
        {
            THREE_PHASE_Y_DELTA = 0,
            THREE_PHASE_DELTA_Y
        }

        /// <summary>
        /// Kick-start time of the DC motor starter, packed in bits 4-5 of byte 9 (0-3).
        /// </summary>
        public enum KickStartTimeEnum
        {
            NONE = 0
        }

        /// <summary>
        /// Initial torque of the classic starter, in the low four bits of byte 9 (0-15).
        /// </summary>
        public enum InitialTorqueEnum
        {
            MEDIUM = 0
        }

        /// <summary>
        /// Current limit of the other starter mode, in the low four bits of byte 9 (0-15).
        /// </summary>
        public enum CurrentLimitEnum
        {
            MEDIUM = 0
        }

        public enum CtrlModeThreePhase
        {
            NORMAL = 0,
            PREMAGNETIZED
        }

        /// <summary>
        /// Control mode of the AC chopper: transformer by-pass adds 1 and reduced adds 2 to byte 0.
        /// </summary>
        public enum CtrlModeSinglePhase
        {
            NORMAL = 0,
            TRANSFORMER_BY_PASS,
            REDUCED
        }

        /// <summary>
        /// Command input of the speed control: external adds 2 and scope adds 4 to byte 3.
        /// </summary>
        public enum CommandInputEnum
        {
            INTERNAL = 0,
            EXTERNAL,
            SCOPE
        }

        /// <summary>
        /// Overload trip class of the DC motor types, sent as its number in bytes 7-8.
        /// </summary>
        public enum ClassEnum
        {
            CLASS_10 = 10
        }

        public enum ArcCosineState
        {
            OFF = 0,
            ON
        }
    }
}
