namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// A periodic signal: waveform, RMS amplitude, frequency, phase and DC offset, with the span
    /// (min, max) of the input it is read on.
    /// </summary>
    public class LVEmsSignal
    {
        public enum WaveForm
        {
            PerSinusoidal = 0,
            Square,
            Triangular,
            sawToothUp
        }

        public WaveForm waveForm;
        public double amplitude;
        public double frequency;
        public double phase;
        public double DC;
        public double min;
        public double max;

        public LVEmsSignal()
        {
        }

        /// <summary>
        /// A copy of this signal.
        /// </summary>
        public LVEmsSignal Clone()
        {
            return (LVEmsSignal)this.MemberwiseClone();
        }
    }
}
