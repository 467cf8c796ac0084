namespace RaltaLia.Settings
{
    /// <summary>
    /// A yes/no setting; No is the default.
    /// </summary>
    public enum YesNo
    {
        No,
        Yes
    }
}
