namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Values shared by the receivers, the controllers and the module servers.
    /// </summary>
    public static class LVEmsGlobal
    {
        /// <summary>
        /// AC network of the lab; the value is packed in the top two bits of the function init frames.
        /// </summary>
        public enum ACNetwork
        {
            /// <summary>
            /// The members take the implicit values 0 to 3 in this order, which is exactly what two
            /// packed bits can hold. A fifth member would need a third bit, and reordering changes
            /// which network each packed value names.
            /// </summary>
            Volt240Hz50,
            Volt240Hz50_BusSide,
            Volt120Hz60,
            Volt120Hz60_BusSide
        }

        /// <summary>
        /// Names of the commands queued to the receivers. The 8540 receiver dispatches its data request on the value 71.
        /// </summary>
        public enum Commands
        {
            /// <summary>
            /// Values are implicit and start at 0 here, so each member's number is its position in
            /// the list. Inserting or removing a member shifts the number of every member after it,
            /// and a receiver dispatching on a number would then match a different command.
            /// </summary>
            AnalogOutputSet,
            Cmd8540SetDynamo,
            Cmd8540SetMotor,
            Cmd8540SetSpeed,
            Cmd8540SetTorque,
            Cmd8540Start,
            Cmd8540StartDynamo,
            Cmd8540StartDynamoMotorPower,
            Cmd8540StartMotorPower,
            Cmd8540StopDynamo,
            Cmd8540StopMotorPower,
            CMD_8960_DISPLAY_MSG1,
            CMD_8960_DISPLAY_MSG2,
            CMD_8960_GET_ANALOG_IN,
            CMD_8960_NSCALE,
            CMD_8960_SET_TQ_MODE,
            CMD_8960_UNITS,
            CMD_9063_ACQ_STATE,
            CMD_9063_AUTOMATIC_HARMONICS,
            CMD_9063_AUTOMATIC_TRIGGERED_ACQ,
            CMD_9063_BASIC_SETTINGS,
            CMD_9063_CHOPPER,
            CMD_9063_DFIG,
            CMD_9063_GENERATOR_CNTRL,
            CMD_9063_HARMONICS,
            CMD_9063_HOME_ENERGY,
            CMD_9063_INPUTS_STATUS,
            CMD_9063_LENGHT_BEFORE_TRIGGER,
            CMD_9063_METERING,
            CMD_9063_METERING_LENGHT_BEFORE_TRIGGER,
            CMD_9063_PHASOR_DATA,
            CMD_9063_PHASOR_REF,
            CMD_9063_PMSM,
            CMD_9063_PWM_RECTIFIER,
            CMD_9063_SCOPE,
            CMD_9063_SERIES_COMPENSATION,
            CMD_9063_START_AUTOMATIC_CNTRL,
            CMD_9063_STAT_COM,
            CMD_9063_SVC,
            CMD_9063_SWITCH_TO_AUTOMATIC,
            CMD_9063_SYNCHROSCOPE,
            CMD_9063_THYRISTOR,
            CMD_9063_WATCHDOG,
            CMD_CONFIGURE_8960,
            CMD_ENABLE_8960_DATA,
            CMD_ENABLE_8960_SPEED,
            CMD_ENABLE_8960_SWITCH,
            CMD_GET_DAC_1_DAC_2,
            CMD_GET_NEW_POINT_COLOR,
            CMD_GET_POINT_SHAPE,
            CMD_SEND_METER_FUNC_INPUT_10_TO_10_V,
            CMD_SET_CHART_RECORDER_MODE_DATA_LOGGER,
            CMD_SET_CHART_RECORDER_MODE_MONITOR,
            CMD_SET_DIO_LIMITS_PANEL,
            CMD_SET_LED_BAR_COLOR_GREEN,
            CMD_SET_LED_BAR_COLOR_ORANGE,
            CMD_SET_LED_BAR_COLOR_RED,
            CMD_SET_METER_FUNC_INPUT_0_TO_10_V,
            CMD_SET_METER_FUNC_INPUT_0_TO_5_V,
            CMD_SET_METER_FUNC_INPUT_10_TO_10_V,
            CMD_SET_MON_A_TO_LED_BAR_HORIZONTAL,
            CMD_SET_MON_B_TO_LED_BAR_VERTICAL,
            CmdInputRange,
            COM_8960_CCAL,
            COM_8960_LU,
            COM_8960_TRANSFER_LOOKUP,
            COM_8960_TRANSFER_LUT,
            COM_CAL_CD,
            COM_CAL_MB,
            COM_INIT,
            COM_OVERWRITE_LUT,
            /// <summary>
            /// The explicit 71 is the value this member would take anyway, since COM_OVERWRITE_LUT
            /// above is 70. Pinning it keeps 71 fixed for the 8540 receiver. A member added
            /// anywhere above would push COM_OVERWRITE_LUT to 71 as well, so two names would share
            /// the value. Members below continue from 72, so COM_RESET is 72 and Cmd8540Close is
            /// 79.
            /// </summary>
            Cmd8540GetData = 71,
            COM_RESET,
            COM_START,
            COMMAND_ALL_MODULE_CLOSE,
            COMMAND_ALL_MODULE_CONTROL,
            EMS_GBL_CLOSE_LVDAM,
            SET_INIT_CONTROL,
            Cmd8540Close
        }

        /// <summary>
        /// Encoder resolution, in pulses per revolution.
        /// </summary>
        public enum EncoderEnum
        {
            /// <summary>
            /// The implicit values 0 to 3 follow increasing resolution. The number is the member's
            /// position, not the pulse count, so code that needs 240, 480, 1000 or 2000 has to map
            /// it.
            /// </summary>
            PPR240,
            PPR480,
            PPR1000,
            PPR2000
        }

        /// <summary>
        /// Read endpoints of the 9063: the trigger state and the sample data.
        /// </summary>
        public enum EndPoints
        {
            /// <summary>
            /// Both values are set explicitly, so reordering or adding members leaves them
            /// unchanged.
            /// </summary>
            Trig = 129,
            Main = 130
        }

        /// <summary>
        /// Module status and the result of the input validations; NoError is 0.
        /// </summary>
        public enum ErrorType
        {
            /// <summary>
            /// NoError is 0 only because it is the first member under implicit numbering, so it has
            /// to stay first. Every later code is simply its position, and inserting a member
            /// shifts all codes after it.
            /// </summary>
            NoError,
            /// <summary>
            /// The codes after NoError come in groups per instrument, named after the check that
            /// raises them. Their numbers follow this order and carry no meaning of their own.
            /// </summary>
            BOTH_ERROR_RETRY,
            CHOPPER_BUCKBOOST_ERR_H1,
            CHOPPER_ERR_HAR1,
            CHOPPER_ERR_HAR2,
            CHOPPER_ERR_HAR3,
            CHOPPER_ERR_HAR4,
            Chopper_ValidateScopeInput_1,
            Chopper_ValidateScopeInput_12,
            Chopper_ValidateScopeInput_2,
            Chopper_ValidateScopeInput_3,
            Chopper_ValidateScopeInput_4,
            Chopper_ValidateScopeInput_5,
            ChpNoVdcBatteryConnection,
            DFIG_ERR_P4,
            DFIG_ERR_PP3,
            DFIG_ERR_PP4,
            DFIG_ValidateMeteringInput_26,
            DFIG_ValidateMeteringInput_27,
            DFIG_ValidateMeteringInput_28,
            DFIG_ValidateMeteringInput_31,
            DFIG_ValidateMeteringInput_32,
            DFIG_ValidateMeteringInput_33,
            E_YLCLCSPH1_AND_YLCLCSPH2_ALREADY_ASSIGN,
            E_YLCLCSPH1_INPUT_ALREADY_ASSIGN,
            E_YLCLCSPH2_INPUT_ALREADY_ASSIGN,
            E_YLDFIGSCOPECH4_NOT_ALLOWED,
            E_YLDFIGSCOPECHB2_NOT_ALLOWED,
            E_YLGENSPH1_AN_ALREADY_ASSIGN,
            E_YLGENSPH2_AN_ALREADY_ASSIGN,
            E_YLGENSPH3_AN_ALREADY_ASSIGN,
            E_YLGENSPH3_PHSR_INPUT_AN_DEFINED,
            E_YLGENSPH4_AN_ALREADY_ASSIGN,
            E_YLHOMESCOPECH2_NOT_ALLOWED,
            E_YLHOMESCOPECH3_NOT_ALLOWED,
            E_YLHOMESCOPECH4_NOT_ALLOWED,
            E_YLHOMESCOPECHA2_NOT_ALLOWED,
            E_YLHOMESCOPECHB1_NOT_ALLOWED,
            E_YLHOMESCOPECHB2_NOT_ALLOWED,
            E_YLPMSMSPH2_INPUT_ALREADY_ASSIGN,
            E_YLPMSMSPH3_INPUT_ALREADY_ASSIGN,
            E_YLPMSMSPH4_INPUT_ALREADY_ASSIGN,
            E_YLSCOPECH1_NOT_ALLOWED,
            E_YLSCOPECH2_NOT_ALLOWED,
            E_YLSCOPECH340_NOT_ALLOWED,
            E_YLSCOPECH341_NOT_ALLOWED,
            E_YLSCOPECH3_NOT_ALLOWED,
            E_YLSCOPECH4_NOT_ALLOWED,
            E_YLSCOPECHA1_NOT_ALLOWED,
            E_YLSCOPECHA2_NOT_ALLOWED,
            E_YLSCOPECHB1_NOT_ALLOWED,
            E_YLSCOPECHB2_NOT_ALLOWED,
            E_YLSCOPECHGEN_NOT_ALLOWED,
            E_YLSCOPECHSPE_TQE_NOT_ALLOWED,
            E_YLSCOPETGS_NOT_ALLOWED,
            E_YLSTATCOMSCOPECH1_NOT_ALLOWED,
            E_YLSTATCOMSCOPECH2_NOT_ALLOWED,
            E_YLSTATCOMSCOPECH3_NOT_ALLOWED,
            E_YLSTATCOMSCOPECH4_NOT_ALLOWED,
            E_YLSTATCOMSCOPECHA1_NOT_ALLOWED,
            E_YLSTATCOMSCOPECHA2_NOT_ALLOWED,
            E_YLSTATCOMSCOPECHB1_NOT_ALLOWED,
            E_YLSTATCOMSCOPECHB2_NOT_ALLOWED,
            E_YLSVCSPH1_NOT_ALLOWED,
            E_YLSVCSPH2_INPUT_ALREADY_ASSIGN,
            E_YLSVCSPH3_INPUT_ALREADY_ASSIGN,
            E_YLSVCSPH4_INPUT_ALREADY_ASSIGN,
            E_YLSYNCSCOPECH3_NOT_ALLOWED,
            E_YLSYNCSCOPECH4_NOT_ALLOWED,
            E_YLTHPSH2_FEEDBACK_INPUT_ALREADY_ASSIGN,
            E_YLTHPSH2_PYLTHPSH4_FEEDBACK_INPUT_ALREADY_ASSIGN,
            E_YLTHPSH3_PHSR_INPUT_AN_DEFINED,
            E_YLTHPSH4_PHSR_INPUT_AN_DEFINED,
            ERR_8960_TMP_LOW,
            ErrChannelFrequencyGeneratorNotValid,
            ErrChannelILaNotValid,
            ErrChannelILbNotValid,
            ErrChannelILcNotValid,
            ErrChannelVLbNotValid,
            ErrNoConnectionBatteryFeedback,
            ErrNoConnectionVacFeedback,
            ErrNoConnectionVdc,
            ErrNoConnectionVdc1Feedback,
            ErrNoConnectionVdc2Feedback,
            ERROR_DEVICE_9063_CANT_OPEN,
            ERROR_DEVICE_9063_NOT_SAME_ID,
            ERROR_DEVICE_9063_RECONNECTED,
            ERROR_DEVICE_9063_RECONNECTING,
            GENERATOR_GOVERDOR_ERR_H1,
            GENERATOR_GOVERDOR_ERR_H2,
            GENERATOR_GOVERDOR_ERR_H3,
            GENERATOR_GOVERDOR_ERR_H4,
            GENERATOR_GOVERDOR_ERR_H5,
            Generator_ValidateScopeInput_1,
            Generator_ValidateScopeInput_2,
            Generator_ValidateScopeInput_3,
            Generator_ValidateScopeInput_4,
            Generator_ValidateScopeInput_5,
            HarmonicInputForbiddenForDfigAI1,
            HarmonicInputForbiddenForDfigAI2,
            HarmonicInputForbiddenForDfigAI3,
            HarmonicInputForbiddenForDfigE4,
            HarmonicInputForbiddenForDfigI3,
            HarmonicInputForbiddenForDfigI4,
            HarmonicInputForbiddenForHomeEnergyE2,
            HarmonicInputForbiddenForHomeEnergyE3,
            HarmonicInputForbiddenForHomeEnergyE4,
            HarmonicInputForbiddenForHomeEnergyI2,
            HarmonicInputForbiddenForHomeEnergyI3,
            HarmonicInputForbiddenForHomeEnergyI4,
            HarmonicInputForbiddenForPwmRectifierE1,
            HarmonicInputForbiddenForPwmRectifierE2,
            HarmonicInputForbiddenForPwmRectifierE3,
            HarmonicInputForbiddenForPwmRectifierE4,
            HarmonicInputForbiddenForPwmRectifierI1,
            HarmonicInputForbiddenForPwmRectifierI2,
            HarmonicInputForbiddenForPwmRectifierI3,
            HarmonicInputForbiddenForPwmRectifierI4,
            HarmonicInputForbiddenForStatComE1,
            HarmonicInputForbiddenForStatComE2,
            HarmonicInputForbiddenForStatComE3,
            HarmonicInputForbiddenForStatComE4,
            HarmonicInputForbiddenForStatComI1,
            HarmonicInputForbiddenForStatComI2,
            HarmonicInputForbiddenForStatComI3,
            HarmonicInputForbiddenForStatComI4,
            HarmonicInputForbiddenForSynchroscopeE3,
            HarmonicInputForbiddenForSynchroscopeE4,
            HOMEENERGY_ERR_FREQ,
            HOMEENERGY_ERR_P2,
            HOMEENERGY_ERR_P3,
            HOMEENERGY_ERR_P4,
            HOMEENERGY_ERR_PP3,
            HOMEENERGY_ERR_PP4,
            HomeEnergy_ValidateMeteringInput_11,
            HomeEnergy_ValidateMeteringInput_12,
            HomeEnergy_ValidateMeteringInput_13,
            HomeEnergy_ValidateMeteringInput_14,
            HomeEnergy_ValidateMeteringInput_16,
            HomeEnergy_ValidateMeteringInput_17,
            METERING_NUMBER_OF_SAMPLE_PER_INPUT_EXCEEDS_MAX,
            METERING_NUMBER_OF_SAMPLE_PER_INPUT_TOO_LOW,
            MODULE_8960_ERROR,
            PMSM_AFOC_DRIVE_ERR_H4,
            PMSM_AFOC_DRIVE_ERR_H5,
            PMSM_AFOC_DRIVE_ERR_H6,
            PMSM_AFOC_DRIVE_ERR_H7,
            PMSM_DTC_DRIVE_ERR_H1,
            PMSM_DTC_DRIVE_ERR_H2,
            PMSM_DTC_DRIVE_ERR_H3,
            Pmsm_ValidateScopeInput_1,
            Pmsm_ValidateScopeInput_10,
            Pmsm_ValidateScopeInput_11,
            Pmsm_ValidateScopeInput_12,
            Pmsm_ValidateScopeInput_14,
            Pmsm_ValidateScopeInput_15,
            Pmsm_ValidateScopeInput_6,
            Pmsm_ValidateScopeInput_8,
            PmsmNoCommandInput,
            PmsmNoCurrentAlterInput,
            PmsmNoCurrentPhaseCInput,
            PmsmNoFrequencyAlterInput,
            PmsmNoVoltageAlterInput,
            PmsmNoVoltagePhase2Input,
            PmsmNoVoltagePhaseCInput,
            PWM_RECT_ERR_P1,
            PWM_RECT_ERR_P2,
            PWM_RECT_ERR_P3,
            PWM_RECT_ERR_P4,
            PWM_RECT_ERR_PP1,
            PWM_RECT_ERR_PP2,
            PWM_RECT_ERR_PP3,
            PWM_RECT_ERR_PP4,
            PwmRectifier_ValidateMeteringInput_2,
            PwmRectifier_ValidateMeteringInput_3,
            PwmRectifier_ValidateMeteringInput_4,
            PwmRectifier_ValidateMeteringInput_5,
            PwmRectifier_ValidateMeteringInput_6,
            PwmRectifier_ValidateMeteringInput_7,
            PwmRectifier_ValidateMeteringInput_8,
            PwmRectifier_ValidateMeteringInput_9,
            STAT_COM_ERR_P1,
            STAT_COM_ERR_P2,
            STAT_COM_ERR_P3,
            STAT_COM_ERR_P4,
            STAT_COM_ERR_PP1,
            STAT_COM_ERR_PP2,
            STAT_COM_ERR_PP3,
            STAT_COM_ERR_PP4,
            STATCOM_ValidateMeteringInput_2,
            STATCOM_ValidateMeteringInput_3,
            STATCOM_ValidateMeteringInput_4,
            STATCOM_ValidateMeteringInput_5,
            STATCOM_ValidateMeteringInput_6,
            STATCOM_ValidateMeteringInput_7,
            STATCOM_ValidateMeteringInput_8,
            STATCOM_ValidateMeteringInput_9,
            SVC_ERR_H1,
            SVC_ERR_H2,
            SVC_ERR_H3,
            SVC_ERR_H4,
            SVC_ValidateScopeInput_2,
            SVC_ValidateScopeInput_3,
            SVC_ValidateScopeInput_4,
            SVC_ValidateScopeInput_5,
            SvcBatteryVdcInputNoConnect,
            SvcCompReferenceNoConnect,
            SvcMeasureNoConnect,
            SvcVlimtReferenceNoConnect,
            SYNC_ERR_PP3,
            SYNC_ERR_PP4,
            Synchroscope_ValidateMeteringInput_1,
            Synchroscope_ValidateMeteringInput_2,
            ThyNoControlVdcConnection,
            ThyNoFeedbackBatteryVdcConnection,
            ThyNoFeedbackVacConnection,
            ThyNoFeedbackVdc1Connection,
            ThyNoFeedbackVdc2Connection,
            ThyNoVdcConnection,
            THYR_ERR_HAR12,
            THYR_ERR_HAR13,
            THYR_ERR_HAR21,
            THYR_ERR_HAR22,
            THYR_ERR_HAR23,
            THYR_ERR_HAR24,
            Thyristor_ValidateScopeInput_1,
            Thyristor_ValidateScopeInput_2,
            Thyristor_ValidateScopeInput_3,
            Thyristor_ValidateScopeInput_4,
            Thyristor_ValidateScopeInput_5,
            Thyristor_ValidateScopeInput_6
        }

        /// <summary>
        /// Voltage input range: the 800 V span, the 80 V span, or the automatic range setting.
        /// </summary>
        public enum InputRangeE
        {
            /// <summary>
            /// The implicit values are 0, 1 and 2; each range gets its number from member order,
            /// not from the name.
            /// </summary>
            MAX_600_V,
            MAX_150_V,
            INPUT_E_LOW
        }

        /// <summary>
        /// Current input range: the 40 A span or the 4 A span.
        /// </summary>
        public enum InputRangeI
        {
            /// <summary>
            /// INPUT_I_HIGH is 0 and INPUT_I_LOW is 1, by member order.
            /// </summary>
            INPUT_I_HIGH,
            INPUT_I_LOW
        }

        /// <summary>
        /// Instrument served by a controller.
        /// </summary>
        public enum Instrument
        {
            /// <summary>
            /// The implicit values start with METERING at 0. LVHarmonicController sets HARMONIC and
            /// LVMeteringController sets METERING when they are constructed.
            /// </summary>
            METERING,
            AnalogOutput,
            DFIG,
            Generator,
            HARMONIC,
            HomeEnergy,
            Instrument8540,
            INSTRUMENT_LVEMSCHOPPER,
            LVDAC_8960,
            Phasor,
            Pmsm,
            PWM_RECTIFIER,
            SCOPE,
            SERIES_COMPENSATION,
            STATCOM,
            SVC,
            SYNCHROSCOPE,
            THYRISTOR
        }

        /// <summary>
        /// Module a command is sent to; the 9063 and 8960 values are the module types of the USB driver.
        /// </summary>
        public enum Module
        {
            /// <summary>
            /// Numbering starts at 1, so default(Module), the value of an unset Module field, is 0
            /// and names no member. The values are explicit, so reordering the members leaves them
            /// unchanged.
            /// </summary>
            MODULE_9063 = 1,
            LVDAC_8960 = 2,
            Mod8540 = 3
        }

        /// <summary>
        /// How a command joins the receiver queue: skipped when an identical one is pending, overwriting the pending one of the same name, or appended.
        /// </summary>
        public enum PoolAdding
        {
            /// <summary>
            /// The values 0 to 2 come from member order. The controllers queue relay tables with
            /// addNoChk, and acquisition tables and data requests with ADD_PERSISTANT.
            /// </summary>
            ADD_PERSISTANT,
            KeepLatestOnly,
            addNoChk
        }

        /// <summary>
        /// Input number in the acquisition order (E k at 2k, I k at 2k+1, AI unchanged) from the
        /// input number in the org order (E1-E4 0-3, I1-I4 4-7, AI 8-15).
        /// </summary>
        public static int FromOrgToAcq(int input)
        {
            // E1 to E4 go to the even slots 0, 2, 4 and 6; for example, org 2 (E3) returns 4. Any
            // value below 4 takes this branch, a negative one too, so -1 returns -2.
            if (input < 4)
            {
                return input * 2;
            }
            // I1 to I4 go to the odd slots 1, 3, 5 and 7; for example, org 5 (I2) returns (5 - 4)
            // * 2 + 1 = 3.
            if (input < 8)
            {
                return (input - 4) * 2 + 1;
            }
            // Values of 8 and above come back unchanged, whether analog inputs or numbers past 15;
            // for example, org 9 returns 9.
            return input;
        }

        /// <summary>
        /// Input number in the org order from the input number in the acquisition order.
        /// </summary>
        public static int FromAcqToOrg(int input)
        {
            // Undoes FromOrgToAcq over 0 to 15, so FromAcqToOrg(FromOrgToAcq(x)) equals x there.
            // Values of 8 and above pass through unchanged.
            if (input >= 8)
            {
                return input;
            }
            // Even slots hold the E inputs; for example, acq 4 returns 2 (E3). A negative even
            // value halves, so -2 returns -1.
            if (input % 2 == 0)
            {
                return input / 2;
            }
            return input / 2 + 4;
        }
    }
}
