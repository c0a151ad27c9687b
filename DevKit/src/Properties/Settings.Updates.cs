using System.Configuration;

namespace DevKit.Properties
{
    /// <summary>
    /// The licence agreement's and the updater's settings.
    /// </summary>
    public sealed partial class Settings
    {
        /// <summary>
        /// The licence agreement version the user accepted last; 0 before any.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int DevKitAcceptedEULAVersion
        {
            get => (int)this[nameof(DevKitAcceptedEULAVersion)];
            set => this[nameof(DevKitAcceptedEULAVersion)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool DevKitCheckForUpdatesAutomatically
        {
            get => (bool)this[nameof(DevKitCheckForUpdatesAutomatically)];
            set => this[nameof(DevKitCheckForUpdatesAutomatically)] = value;
        }

        /// <summary>
        /// When not empty, the updater reads this appcast instead of the address the program gives.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DevKitAppcastAddressOverride
        {
            get => (string)this[nameof(DevKitAppcastAddressOverride)];
            set => this[nameof(DevKitAppcastAddressOverride)] = value;
        }
    }
}
