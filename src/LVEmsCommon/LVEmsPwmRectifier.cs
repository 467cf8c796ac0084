namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Settings of the PWM rectifier function panel.
    /// </summary>
    public static class LVEmsPwmRectifier
    {
        public enum FunctionType
        {
            CapacitivePWMRectifier = 0,
            InductivePWMRectifier
        }
    }
}
