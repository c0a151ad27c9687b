using System.Windows;
using DevKit.Alert;

namespace DevKit.Updates
{
    /// <summary>
    /// The updater's questions and notices; the only part of the updater that uses WPF.
    /// </summary>
    static class UpdatesPrompts
    {
        public static bool AskToInstall(string newVersion, string runningVersion) =>
            Modal.Show(owner => Box.Info(L10N.Localize("UpdatesAvailable_Info", "newVersion", newVersion, "runningVersion", runningVersion), L10N.Localize("UpdatesAvailable_Title", null),
                new[] { L10N.Localize("UpdatesInstall_UserReply", null), L10N.Localize("UpdatesLater_UserReply", null) }, owner) == Box.Response.First);

        public static void UpToDate(string runningVersion) =>
            Modal.Show(owner => Box.Info(L10N.Localize("UpdatesNone_Info", "runningVersion", runningVersion), L10N.Localize("UpdatesNone_Title", null), null, owner));

        public static void CheckFailed(string reason) =>
            Modal.Show(owner => Box.Error(L10N.Localize("UpdatesCheckFailed_Info", "reason", reason), L10N.Localize("UpdatesCheckFailed_Title", null), null, owner));

        public static void EndProgram() => Application.Current.Shutdown();
    }
}
