namespace RaltaLia.Settings
{
    /// <summary>
    /// Run state of an output. The values run from 0 without gaps (range-checked by count).
    /// </summary>
    public enum StartStopStatus
    {
        Initialized,
        Active
    }
}
