namespace appupdatercommon.utilities
{
    /// <summary>
    /// The registry root a RegistryWriter or RegistryReader opens its key under.
    /// </summary>
    public enum Hive
    {
        LocalMachine,
        CurrentUser
    }
}
