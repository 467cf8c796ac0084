namespace RaltaLia.Acq
{
    /// <summary>
    /// A controller that feeds data buffers.
    /// </summary>
    public interface IBufferController
    {
    }
}
