namespace RaltaLia.GarmeTec.LVEmsCommon.LVEmsCalibration
{
    /// <summary>
    /// Mode byte of the 8960 COM_CAL_MB command. The value is the one the type's name gives.
    /// </summary>
    public enum Mode_05
    {
        FRICTION_CURVE_CALIBRATION = 0x05
    }
}
