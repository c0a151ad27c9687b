namespace DevKit.EULA
{
    /// <summary>
    /// Which licence agreement version the user accepted, kept in DevKit's settings.
    /// </summary>
    public static class EULAAgreement
    {
        /// <summary>
        /// True until the given version or a later one has been accepted.
        /// </summary>
        public static bool IsNeeded(int version) => Properties.Settings.Default.DevKitAcceptedEULAVersion < version;

        public static void Accept(int version)
        {
            Properties.Settings.Default.DevKitAcceptedEULAVersion = version;
            try { Properties.Settings.Default.Save(); } catch {}
        }
    }
}
