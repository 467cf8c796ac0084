namespace RaltaLia.GarmeTec.LVEmsCommon.LVEmsCalibration
{
    /// <summary>
    /// Mode byte of the 8960 COM_CAL_CD command. The value is the one the type's name gives.
    /// </summary>
    public enum Mode_66
    {
        COPYING_DEFAULT_TABLE = 0x66
    }
}
