namespace RaltaLia.Acq
{
    /// <summary>
    /// A controller of the acquisition modules.
    /// </summary>
    public interface IController
    {
    }
}
