namespace DevKit.Properties
{
    /// <summary>
    /// DevKit's user settings: the tracking consent and the user id sent with reports.
    /// </summary>
    public sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool DevKitAllowTracking
        {
            get => (bool)this[nameof(DevKitAllowTracking)];
            set => this[nameof(DevKitAllowTracking)] = value;
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string DevKitUUID
        {
            get => (string)this[nameof(DevKitUUID)];
            set => this[nameof(DevKitUUID)] = value;
        }
    }
}
