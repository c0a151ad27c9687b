namespace DevKit
{
    public static class Settings
    {
        /// <summary>
        /// Settings are stored per version, so a new version starts with an empty user id. That is
        /// when the previous version's values are carried over, once; afterwards the id is set.
        /// </summary>
        public static void MigrateIfNeeded()
        {
            if (!string.IsNullOrEmpty(Properties.Settings.Default.DevKitUUID))
                return;
            try { Properties.Settings.Default.Upgrade(); } catch {}
        }
    }
}
