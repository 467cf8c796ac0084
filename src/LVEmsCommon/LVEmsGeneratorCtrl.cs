namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings of the generator control function panel.
    /// </summary>
    public static class LVEmsGeneratorCtrl
    {
        /// <summary>
        /// Function of the panel. The value plus 30 goes out in byte 0 of both init packets.
        /// </summary>
        public enum FunctionType
        {
            Droop = 0,
            MagneticPole,
            PermanentMagnetGenerator,
            Variable
        }

        /// <summary>
        /// Relay output: circuit breaker sets 0x40 and contactor 0x80 in byte 4 of the first packet.
        /// </summary>
        public enum RelayOutputEnum
        {
            CircuitBreaker = 0,
            Contactor
        }

        public enum ControlModeEnum
        {
            AutoSync = 0
        }
    }
}
