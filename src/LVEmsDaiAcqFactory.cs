namespace RaltaLia.GarmeTec.Acq
{
    /// <summary>
    /// Type of the facade's emsDaiAcqFactory field, which nothing assigns or reads.
    /// </summary>
    public class LVEmsDaiAcqFactory
    {
    }
}
