namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings of the two analog outputs.
    /// </summary>
    public static class LVEmsAnalogOutput
    {
        /// <summary>
        /// Function of an output: a DC value, or a generator of the waveform, frequency and
        /// amplitude set. SetAnalogOutputFunction accepts only values from 0 to the number of
        /// members minus 1, so the values run from 0 without gaps.
        /// </summary>
        public enum FunctionType
        {
            DC = 0,
            Generator
        }

        /// <summary>
        /// Waveform of an output, added to the run flag (4) in the output table, so it stays
        /// below 4.
        /// </summary>
        public enum Waveform
        {
            Sine = 0
        }
    }
}
