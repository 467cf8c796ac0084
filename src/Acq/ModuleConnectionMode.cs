namespace RaltaLia.Acq
{
    /// <summary>
    /// How the modules are reached: simulated, through the virtual lab, or wired; InitModules
    /// reports the wired transport (None, TCP or USB).
    /// </summary>
    public enum ModuleConnectionMode
    {
        Simulated,
        Virtual,
        ModuleConnectionNone,
        ModuleConnectionTCP,
        ModuleConnectionUSB
    }
}
