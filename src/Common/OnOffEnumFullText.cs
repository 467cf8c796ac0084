namespace RaltaLia.GarmeTec
{
    /// <summary>
    /// Off or on. The phasor inputs start as Off (0).
    /// </summary>
    public enum OnOffEnumFullText
    {
        Off = 0,
        On = 1
    }
}
