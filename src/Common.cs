namespace AU3500_FWUpdater
{
    /// <summary>
    /// Shared members of the windows. StartupPopMessage imports it with using static.
    /// </summary>
    public static class Common
    {
    }
}
