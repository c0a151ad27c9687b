/*
 * Shows a modal alert window with a message, a title, up to three buttons and an optional "don't
 * show again" check box, and reports which button closed it. Every public Error, Warning, Info and
 * Show overload fills in nulls and passes through to the private six-argument Show. That method
 * picks a default title and icon from the style, copies the button labels and calls RunModal.
 * RunModal blocks in ShowDialog until a button handler calls EndModal, which stores the Response
 * and lifts the close guard set up in the constructor, and the result is read back once the dialog
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using BetterDP;
using ViewKit;
using Window = System.Windows.Window;

namespace DevKit.Alert
{
    public partial class Box : RoundedWindow
    {
        /// <summary>
        /// The void overloads discard the Response, and with no buttons passed the box shows a
        /// single localized OK button.
        /// </summary>
        public static void Error(string message) => Error(message, null, null, null);
        public static void Warning(string message) => Warning(message, null, null, null);
        public static void Info(string message) => Info(message, null, null, null);
        public static void Error(string message, string title) => Error(message, title, null, null);
        public static void Warning(string message, string title) => Warning(message, title, null, null);
        public static void Info(string message, string title) => Info(message, title, null, null);
        public static void Error(string message, string title, Window owner) => Error(message, title, null, owner);
        public static void Warning(string message, string title, Window owner) => Warning(message, title, null, owner);
        public static void Info(string message, string title, Window owner) => Info(message, title, null, owner);
        public static Response Error(string message, string title, IEnumerable<string> buttons) => Error(message, title, buttons, null);
        public static Response Warning(string message, string title, IEnumerable<string> buttons) => Warning(message, title, buttons, null);
        public static Response Info(string message, string title, IEnumerable<string> buttons) => Info(message, title, buttons, null);
        public static Response Error(string message, string title, IEnumerable<string> buttons, Window owner) => Show(message, title, AlertStyle.Error, buttons, owner);
        public static Response Warning(string message, string title, IEnumerable<string> buttons, Window owner) => Show(message, title, AlertStyle.Warning, buttons, owner);
        public static Response Info(string message, string title, IEnumerable<string> buttons, Window owner) => Show(message, title, AlertStyle.Info, buttons, owner);

        /// <summary>
        /// Shows an error alert whose text is the exception type name, a colon and the message,
        /// e.g. "System.IO.IOException: Disk busy". A null exception shows nothing.
        /// </summary>
        public static void Show(Exception e)
        {
            if (e == null)
                return;
            Error(e.GetType() + ": " + e.Message);
        }

        public static Response Show(string message, string title, AlertStyle style, IEnumerable<string> buttons) => Show(message, title, style, buttons, null);
        public static Response Show(string message, string title, AlertStyle style, IEnumerable<string> buttons, Window owner) => Show(message, title, style, buttons, owner, null).Item1;
        /// <summary>
        /// Shows a "don't show again" check box labelled suppressionLabel and returns, with the
        /// pressed slot, whether it was checked.
        /// </summary>
        public static (Response, bool) Info(string message, string title, IEnumerable<string> buttons, Window owner, string suppressionLabel) => Show(message, title, AlertStyle.Info, buttons, owner, suppressionLabel);
        private static (Response, bool) Show(string message, string title, AlertStyle style, IEnumerable<string> buttons, Window owner, string suppressionLabel)
        {
            // A null or empty title is replaced: Error and Warning get localized labels, and any
            // other style gets the entry assembly's name, or an empty string when there is no
            // entry assembly or name.
            if (title == null || title.Length == 0)
            {
                if (style == AlertStyle.Error)
                    title = L10N.Localize("Error_Label", null);
                else if (style == AlertStyle.Warning)
                    title = L10N.Localize("Warning_Label", null);
                else
                    title = (System.Reflection.Assembly.GetEntryAssembly()?.Name()) ?? "";
            }
            // The entry assembly's icon is the default. The step below replaces it for Error and
            // Warning, so only other styles keep it.
            var window = new Box { Title = title, Message = message, AlertStyle = style, Owner = owner, Icon = System.Reflection.Assembly.GetEntryAssembly()?.Icon(), SuppressionLabel = suppressionLabel };

            if (style == AlertStyle.Error)
                window.Icon = Properties.Resources.AlertError.ToImageSource();
            else if (style == AlertStyle.Warning)
                window.Icon = Properties.Resources.AlertWarning.ToImageSource();
            
            // Centers over the owner when one is given, otherwise over the screen.
            window.WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

            if (buttons != null)
            {
                // Only the first three labels are used. ["Save", "Discard", "Cancel", "Help"] sets
                // Button1 to Save, Button2 to Discard and Button3 to Cancel, and the break stops
                // before Help. Fewer labels leave the later buttons null.
                int i = 0;
                foreach (var button in buttons)
                {
                    if (i == 0)
                        window.Button1 = button;
                    else if (i == 1)
                        window.Button2 = button;
                    else
                    {
                        window.Button3 = button;
                        break;
                    }

                    i++;
                }
            }

            // Ensures at least one labelled button: a null or empty first label, including from an
            // empty or null list, falls back to the localized OK text.
            if (window.Button1 == null || window.Button1.Length == 0)
                window.Button1 = L10N.Localize("OK_UserReply", null);
            // Suppressed is read only after ShowDialog returns, so the tuple carries its value at
            // the moment the dialog closed.
            return (window.RunModal(), window.Suppressed);
        }

        [DP] public string Message { get => Get<string>(); set => Set(value); }
        [DP] public AlertStyle AlertStyle { get => Get<AlertStyle>(); set => Set(value); }
        [DP] public string Button1 { get => Get<string>(); set => Set(value); }
        [DP] public string Button2 { get => Get<string>(); set => Set(value); }
        [DP] public string Button3 { get => Get<string>(); set => Set(value); }
        [DP] public string SuppressionLabel { get => Get<string>(); set => Set(value); }
        [DP] public bool Suppressed { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Set only by EndModal and read by RunModal after ShowDialog returns.
        /// </summary>
        private Response ModalResponse { get; set; }
        /// <summary>
        /// Stays false until EndModal runs, so the Closing handler refuses any close that does not
        /// come from one of the three buttons.
        /// </summary>
        private bool AllowClose { get; set; }
        public Action<Response> Completion { get; set; }

        /// <summary>
        /// The aliases share values: First, Button1 and Continue are one value, Second, Button2 and
        /// Stop another, and Third and Button3 a third, so callers can compare against whichever
        /// name reads best.
        /// </summary>
        public enum Response
        {
            Button1,
            Button2,
            Button3,
            First = Button1,
            Second = Button2,
            Third = Button3,
            Continue = First,
            Stop = Second
        }
        
        private Box()
        {
            // Runs before InitializeComponent, the same order the other windows here use.
            this.InitializeProperties();
            InitializeComponent();
            // Cancels closes from the title bar or keyboard with a warning sound while AllowClose
            // is false.
            Closing += (o, e) =>
            {
                if (AllowClose == false)
                {
                    System.Media.SystemSounds.Exclamation.Play();
                    e.Cancel = true;
                }
            };
        }
        
        private Response RunModal()
        {
            System.Media.SystemSounds.Exclamation.Play();
            ShowDialog();
            return ModalResponse;
        }
        
        /// <summary>
        /// The order matters: ModalResponse and AllowClose must be set before Close. Close raises
        /// Closing, and the guard would otherwise cancel it and leave the dialog open.
        /// </summary>
        private void EndModal(Response r)
        {
            ModalResponse = r;
            AllowClose = true;
            Close();
        }
        
        private void Button1Click(object sender, RoutedEventArgs e)
        {
            EndModal(Response.Button1);
        }
        
        private void Button2Click(object sender, RoutedEventArgs e)
        {
            EndModal(Response.Button2);
        }
        
        private void Button3Click(object sender, RoutedEventArgs e)
        {
            EndModal(Response.Button3);
        }
    }
}
