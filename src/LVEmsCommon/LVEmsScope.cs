namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Scope channels and the codes of the signals a channel or the external trigger can show.
    /// </summary>
    public static class LVEmsScope
    {
        /// <summary>
        /// Number of scope channels.
        /// </summary>
        public enum ChannelEnum
        {
            Count = 8
        }

        /// <summary>
        /// Signal codes held in LVScopeController.GetScopeChInput(). They share one code space with
        /// IndexChEnum, so the two sets use different numbers. 0 is left for a channel that shows
        /// nothing: the validators treat an unset channel (0) as matching no signal.
        /// </summary>
        public static class ChannelInput
        {
            public const int Phasor_Input1 = 1;
            public const int Phasor_Input2 = 2;
            public const int Phasor_Input3 = 3;
            public const int Phasor_Input4 = 4;
            public const int Current_Input1 = 5;
            public const int Current_Input2 = 6;
            public const int Current_Input3 = 7;
            public const int Current_Input4 = 8;
            public const int Phasor_Output0 = 9;
            public const int Phasor_Output1 = 10;
            public const int Phasor_Output2 = 11;
            public const int Phasor_Output3 = 12;
            public const int MotorStator_Power = 13;
            public const int MotorRotor_Power = 14;
            public const int Gen_Power_Meter = 15;
        }

        /// <summary>
        /// Signal codes of the same space as ChannelInput, compared as (int) with the channel
        /// inputs.
        /// </summary>
        public enum IndexChEnum
        {
            I1 = 16,
            I2,
            Idc,
            Idc2,
            IdcMain,
            M2mec,
            M3i,
            Timer,
            Timer2,
            TrqPos,
            V1,
            Vdc
        }

        /// <summary>
        /// External trigger source codes, compared as (int) with GetTrigSourceExt(). 0 is left
        /// for no external source.
        /// </summary>
        public enum IndexChExtEnum
        {
            Vdc_diff = 1
        }

        /// <summary>
        /// External trigger source codes of the same space as IndexChExtEnum.
        /// </summary>
        public static class TriggerSource
        {
            public const int MotorStatorPower = 2;
        }
    }
}
