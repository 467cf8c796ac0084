namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings of the 8540 motor/dynamometer.
    /// </summary>
    public static class LVEms8540
    {
        /// <summary>
        /// Start/stop request. On starts the selected function; any other value stops it.
        /// </summary>
        public enum Power
        {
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
