using System;

namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings, program steps and thermistor tables of the 8960 power supply / dynamometer.
    /// </summary>
    public static class LVEms8960
    {
        /// <summary>
        /// Thermistor tables, indexed by the raw thermistor reading divided by 16 (0..255), giving
        /// the temperature in sixteenths of a degree Celsius. lutT1 is for ThermistorType.NTC10KOhms,
        /// lutT2 for the other type.
        /// </summary>
        public static int[] lutT1;
        public static int[] lutT2;

        // Assumptions behind the tables (nothing in this repository gives them):
        // - The reading is a 12-bit ratiometric conversion (0..4095) of a divider fed from the
        //   converter's reference: the thermistor from the reference to the input, a fixed resistor
        //   equal to the thermistor's resistance at 25 °C from the input to ground. The reading
        //   therefore rises with temperature, as in the simulator's temperature coding, and
        //   R/R25 = (4096 - code) / code.
        // - Each entry is taken at the centre of its 16-code step, code = 16 * index + 8.
        // - Beta equation: 1/T = 1/T25 + ln(R/R25)/B, T in kelvin, T25 = 298.15 K.
        // - lutT1: NTC 10 kOhm at 25 °C, B = 3950 K. lutT2: NTC 100 kOhm at 25 °C, B = 4250 K.
        // - Results are clamped to -40..125 °C, the usual rated range of such thermistors.
        private const double T25 = 298.15;
        private const double KELVIN = 273.15;
        private const double TEMP_LOW = -40.0;
        private const double TEMP_HIGH = 125.0;

        static LVEms8960()
        {
            lutT1 = BuildThermistorTable(3950.0);
            lutT2 = BuildThermistorTable(4250.0);
        }

        private static int[] BuildThermistorTable(double beta)
        {
            int[] table = new int[256];
            double code, ratio, temperature;

            for (int i = 0; i < 256; i++)
            {
                code = 16 * i + 8;
                ratio = (4096 - code) / code;
                temperature = 1.0 / (1.0 / T25 + Math.Log(ratio) / beta) - KELVIN;
                if (temperature < TEMP_LOW)
                {
                    temperature = TEMP_LOW;
                }
                if (temperature > TEMP_HIGH)
                {
                    temperature = TEMP_HIGH;
                }
                table[i] = (int)Math.Round(temperature * 16);
            }
            return table;
        }

        /// <summary>
        /// Output state, sent as byte 3 of the heartbeat frame. The sweeps stop with 0.
        /// </summary>
        public enum Power
        {
            stopped = 0,
            started = 1
        }

        /// <summary>
        /// Thermistor of the battery temperature probe: NTC10KOhms reads lutT1, any other value
        /// lutT2.
        /// </summary>
        public enum ThermistorType
        {
            NTC10KOhms = 0
        }

        /// <summary>
        /// Load types (load mode) and power-supply types (source mode), sent as byte 1 of the
        /// heartbeat frame. The two families are chosen by the load switch and may share values.
        /// The numbers are those the simulator handles: manual modes 0-7, speed sweep 9, torque
        /// sweep 10; battery chargers 10-15 and the discharger 16.
        /// </summary>
        public static class LoadType
        {
            public const int ManualMode_2Quad = 0;
            public const int ManualMode_1QuadCW = 1;
            public const int ManualMode_1QuadCCW = 2;
            public const int ManualMode_1QuadCW_ConstantSpeed = 3;
            public const int ManualMode_1QuadCCW_ConstantSpeed = 4;
            public const int ManualMode_4QuadSpeed = 5;
            public const int ManualMode_1QuadCW_ConstantTorque = 6;
            public const int ManualMode_1QuadCCW_ConstantTorque = 7;
            public const int MachineLoad = 8;
            public const int Sweep_Speed = 9;
            public const int Sweep_Torque = 10;
            public const int Windturbine = 11;
            public const int Hydraulicturbine = 12;
            public const int Bicycle = 13;

            public const int PowerSupply_DCVoltage_Positive_Negative = 0;
            public const int PowerSupply_DCVoltage_Positive = 1;
            public const int PowerSupply_DCVoltage_Negative = 2;
            public const int PowerSupply_AC = 3;
            public const int PowerSupply_120 = 4;
            public const int PowerSupply_240 = 5;
            public const int PowerSupply_DCCurrent_Positive_Negative = 6;
            public const int PowerSupply_DCCurrent_Positive = 7;
            public const int PowerSupply_DCCurrent_Negative = 8;
            public const int PowerSupply_FloatLeadAcid = 9;
            public const int PowerSupply_FastLeadAcid = 10;
            public const int PowerSupply_WithVoltageCutoff = 11;
            public const int PowerSupply_TimedCharge = 12;
            public const int PowerSupply_WithdVdt = 13;
            public const int PowerSupply_WithdTdt = 14;
            public const int PowerSupply_ThreeStepCharge = 15;
            public const int PowerSupply_Discharger = 16;
            public const int PowerSupply_AM21X = 17;
        }

        /// <summary>
        /// Control mode, sent as byte 0 of the heartbeat frame. Under Remote_2 the wind or vane
        /// speed comes from the analog input.
        /// </summary>
        public static class ControlMode
        {
            public const int Remote_2 = 2;
        }

        /// <summary>
        /// Wind turbine model.
        /// </summary>
        public enum WindTurbineType
        {
            PropellerAngle = 0,
            VerticalAxis,
            PassiveDrag
        }

        /// <summary>
        /// Hydraulic turbine model.
        /// </summary>
        public enum HydraulicTurbineType
        {
            Propeller = 0
        }

        /// <summary>
        /// Charger step reported to the host. OutputOff is also the state before any program has
        /// run.
        /// </summary>
        public enum ChargeStep
        {
            OutputOff = 0,
            ConstantCurrent,
            Bulk,
            ConstantVoltage,
            Float,
            RestOfTheProcess,
            Step1,
            Step2,
            Step3
        }

        /// <summary>
        /// Discharger step.
        /// </summary>
        public enum DischargeStep
        {
            ConstantCurrent = 0,
            RestOfTheProcess,
            DischargeFinished
        }

        /// <summary>
        /// Why a charge or discharge program stopped.
        /// </summary>
        public enum StopParameter
        {
            TransitionToFloat = 0,
            TCOReachedOrLimitExceeded,
            VoltageCuttofReachedOrLimitExceeded,
            TimedChargeTCOReachedOrLimitExceeded,
            TimeElapsedOrLimitExceeded,
            MinTempProtection,
            DVdtTCOReachedOrLimitExceeded,
            TerminationVoltageReachedOrLimitExceeded,
            DTdtTCOReachedOrLimitExceeded,
            TerminationTemperatureReachedOrLimitExceeded,
            ThreeStepTCOReachedOrLimitExceeded,
            DischargeVoltageCutoffReachedOrLimitExceeded,
            DischargeTimeElapsedOrLimitExceeded
        }

        /// <summary>
        /// Steps of the float lead-acid charger.
        /// </summary>
        public enum FloatLeadAcidState
        {
            Charging = 0,
            Floating
        }

        /// <summary>
        /// Steps of the fast lead-acid charger.
        /// </summary>
        public enum FastLeadAcidState
        {
            DetectChargerType = 0,
            BulkCharging,
            ConstantVoltage,
            Floating
        }

        /// <summary>
        /// Steps of the charger with voltage cut-off.
        /// </summary>
        public enum WithVoltageCutoff
        {
            ConstantCurrent = 0,
            RestOfTheProcess,
            ChargeFinished
        }

        /// <summary>
        /// Steps of the timed charger.
        /// </summary>
        public enum TimedCharge
        {
            ConstantCurrent = 0,
            RestOfTheProcess,
            ChargeFinished
        }

        /// <summary>
        /// Steps of the -dV/dt charger.
        /// </summary>
        public enum WithdVdt
        {
            ConstantCurrent = 0,
            RestOfTheProcess,
            ChargeFinished
        }

        /// <summary>
        /// Steps of the dT/dt charger.
        /// </summary>
        public enum WithdTdt
        {
            ConstantCurrent = 0,
            RestOfTheProcess,
            ChargeFinished
        }

        /// <summary>
        /// Steps of the three-step charger.
        /// </summary>
        public enum ThreeStepCharge
        {
            ConstantCurrent = 0,
            Step1,
            Step2,
            Step3,
            ChargeFinished
        }
    }
}
