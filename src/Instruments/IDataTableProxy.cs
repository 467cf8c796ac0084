namespace RaltaLia.Instruments
{
    /// <summary>
    /// The host's data table, handed in with SetIDataTableProxy.
    /// </summary>
    public interface IDataTableProxy
    {
        /// <summary>
        /// Records one row of the current values.
        /// </summary>
        void RecordData();
    }
}
