namespace Cyretra.Backup.Uil.MiBackup.Properties
{
    /// <summary>
    /// The library's user settings; it has none of its own yet.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = new Settings();
    }
}
