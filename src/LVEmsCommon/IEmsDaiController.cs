namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// The facade of the EMS data acquisition and interface modules.
    /// </summary>
    public interface IEmsDaiController
    {
    }
}
