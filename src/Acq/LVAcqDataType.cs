namespace RaltaLia.Acq
{
    /// <summary>
    /// Kind of record a receiver writes to the data buffers.
    /// </summary>
    public enum LVAcqDataType
    {
        DATA_SCOPE,
        DATA_HARMONIC,
        DATA_PHASOR,
        DATA_METERING,
        DATA_CHOPPER,
        DATA_PMSM,
        DATA_GENERATOR_CNTRL,
        DATA_HOME_ENERGY,
        DATA_THYRISTOR,
        DATA_SVC,
        DATA_PWM_RECTIFIER,
        DATA_SYNCHROSCOPE,
        DATA_SERIES,
        DATA_STAT_COM,
        DATA_DFIG,
        Synchronous,
        AcqData8540
    }
}
