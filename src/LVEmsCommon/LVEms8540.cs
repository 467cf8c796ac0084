namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings of the 8540 motor/dynamometer.
    /// </summary>
    public static class LVEms8540
    {
        /// <summary>
        /// Start/stop request. On starts the selected function; Off stops it.
        /// </summary>
        public enum Power
        {
            Off = 0,
            On = 1
        }

        /// <summary>
        /// Function of the module. Each one has its own start command.
        /// </summary>
        public enum Function
        {
            Motor = 0,
            Dynamo,
            DynamoMotor
        }
    }
}
