using System;
using System.Windows;

namespace DevKit.Updates
{
    /// <summary>
    /// The updater's questions and notices; the only part of the updater that uses WPF.
    /// </summary>
    static class UpdatesPrompts
    {
        public static bool AskToInstall(string newVersion, string runningVersion) =>
            MessageBox.Show(string.Format(UpdatesStrings.Get("UpdatesAvailable_Info"), newVersion, runningVersion), UpdatesStrings.Get("UpdatesAvailable_Title"), MessageBoxButton.YesNo) == MessageBoxResult.Yes;

        public static void UpToDate(string runningVersion) =>
            MessageBox.Show(string.Format(UpdatesStrings.Get("UpdatesNone_Info"), runningVersion), UpdatesStrings.Get("UpdatesNone_Title"));

        public static void CheckFailed(string reason) =>
            MessageBox.Show(string.Format(UpdatesStrings.Get("UpdatesCheckFailed_Info"), reason), UpdatesStrings.Get("UpdatesCheckFailed_Title"));

        public static void EndProgram() => Application.Current.Shutdown();
    }
}
