/*
 * A modal picker that lists payload view models and returns the rows the user chose. The
 * constructor fills the list, title, message and button text, and on load the window centres over
 * its owner. Choosing, by button or by double-clicking a row, copies the selection into
 * SelectedPayloadViewModels and closes with a true dialog result; cancelling closes with false.
 */
using brireBex.Model;
using brireBex.View_Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using ViewKit;
using Window = System.Windows.Window;

namespace brireBex
{
    /// <summary>
    /// Interaction logic for PayloadSelectorWindowController.xaml
    /// </summary>
    public partial class PayloadSelectorWindowController : RoundedWindow
    {
        #region Parameters

        public static DependencyProperty PayloadViewModelsProperty = DependencyProperty.Register("PayloadViewModels",    typeof(List<PayloadViewModel>),  typeof(PayloadSelectorWindowController), new UIPropertyMetadata(new List<PayloadViewModel>()));
        public List<PayloadViewModel> PayloadViewModels {
            get { return (List<PayloadViewModel>) GetValue(PayloadViewModelsProperty); }
            set { SetValue(PayloadViewModelsProperty, value); }
        }
        
        /// <summary>
        /// Null until a choice is made; callers read it after ShowDialog returns true.
        /// </summary>
        public HashSet<PayloadViewModel> SelectedPayloadViewModels;

        private readonly Window ownerWindow;

        #endregion

        #region Constructor

        /// <summary>
        /// With every argument null, the title falls back to the localized default, and the button
        /// text and message keep their XAML values.
        /// </summary>
        public PayloadSelectorWindowController() : this(null, null, null, null, null) { }

        public PayloadSelectorWindowController(Window ownerWindow, string message, string chooseButtonText, List<PayloadViewModel> payloadsArray) : this(ownerWindow, null, message,chooseButtonText, payloadsArray) { }

        public PayloadSelectorWindowController(Window ownerWindow, string title, string message, string chooseButtonText, List<PayloadViewModel> payloadViewModels)
        {
            InitializeComponent();

            this.ownerWindow = ownerWindow;
            PayloadViewModels = payloadViewModels;
            Title = title ?? Properties.MainStrings.Choose_PayloadSelection_Title;

            // Null or empty text leaves the XAML content in place; the same rule applies to the
            // message below.
            if (!string.IsNullOrEmpty(chooseButtonText))
            {
                _ChooseButton.Content = chooseButtonText;
            }

            if (!string.IsNullOrEmpty(message)) 
            {
                _MessageTextField.Text = message;
            }

	        Loaded += AwakeFromXaml;
        }

        /// <summary>
        /// Runs on Loaded, when Width and Height are set. Only an owner of the ViewKit.Window type
        /// is used for centring; with any other owner the default position stays.
        /// </summary>
        protected void AwakeFromXaml(object sender, RoutedEventArgs e)
        {
            if (ownerWindow is ViewKit.Window viewKitWindow)
            {
                Top = viewKitWindow.Top + ((viewKitWindow.Height - Height) / 2);
                Left = viewKitWindow.Left + ((viewKitWindow.Width - Width) / 2);
            }
        }

        #endregion

        #region Actions


        private void ChooseButtonClicked(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the click does nothing and the dialog stays open.
            if (_PayloadsTableView.SelectedItems.Count == 0)
            {
                return;
            }

            SelectedPayloadViewModels = new HashSet<PayloadViewModel>(_PayloadsTableView.SelectedItems.OfType<PayloadViewModel>());
            // Setting DialogResult on a window shown with ShowDialog closes it.
            DialogResult = true;
        }

        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void PayloadsTableViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is ListBox target))
            {
                return;
            }

            // The hit test finds the element under the pointer, and its DataContext identifies the
            // row's payload, so a double-click on empty space or on a non-payload element does
            // nothing.
            var row = target.InputHitTest(e.GetPosition(target)) as FrameworkElement;

            if (row != null && row.DataContext is PayloadViewModel payloadAtMouse)
            {
                // The double-clicked payload is added to the existing selection rather than
                // replacing it, and then the choose path runs with the whole selection.
                if (!_PayloadsTableView.SelectedItems.Contains(payloadAtMouse))
                {
                    _PayloadsTableView.SelectedItems.Add(payloadAtMouse);
                }

                ChooseButtonClicked(sender, null);
            }
        }

        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _PayloadsTableView.SelectAll();
        }

        #endregion
    }
}
