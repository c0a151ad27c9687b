/*
 * Hosts a section's payload editors. Each PayloadViewController is kept both in PayloadControllers
 * and as a child of _PayloadsStackPanel, in the same order, so list indexes match on-screen
 * positions. Error counts flow upward: payload counts are summed into ErrorCount, whose change
 * callback derives HasErrors. ValidationSettings flows downward to every payload. Adding a payload
 * collapses the existing ones and appends the new one, while removal goes through the view models,
 * whose Remove leads back into PayloadViewModelsRemoved to drop the matching controllers. After
 * either change the alternating backgrounds are redrawn and PropertyChanged is raised for the
 * computed DisplayingMultiplePayloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

using Functional;

using brireBex.Sections;
using brireBex.Settings_Objects;
using brireBex.View_Models;

namespace brireBex.View_Controllers
{
    /// <summary>
    /// Interaction logic for SectionViewController.xaml
    /// </summary>
    public partial class SectionViewController : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to 0. The shared change callback recomputes HasErrors and raises
        /// PropertyChanged, so any assignment that changes the value keeps both in step, whether it
        /// comes from Validate, ResetErrorCount or PayloadErrorCountChanged.
        /// </summary>
        public static DependencyProperty ErrorCountProperty = DependencyProperty.Register("ErrorCount", typeof(int), typeof(SectionViewController), new UIPropertyMetadata(0, OnDependencyPropertyChanged));
        public int ErrorCount
        {
            get { return (int)GetValue(ErrorCountProperty); }
            set { SetValue(ErrorCountProperty, value); }
        }

        /// <summary>
        /// Goes up by one on every AddPayload and is never lowered when payloads are removed, so
        /// after adding three and removing one it is 3 while PayloadsConfigured is 2.
        /// </summary>
        public int AllCreatedPayloadIndex { get; private set; } = 0;

        public static DependencyProperty SectionProperty = DependencyProperty.Register("Section", typeof(Section), typeof(SectionViewController));
        public Section Section
        {
            get { return (Section)GetValue(SectionProperty); }
            set { SetValue(SectionProperty, value); }
        }

        /// <summary>
        /// Its change callback copies the new settings to every existing payload; payloads added
        /// later receive the current value in AddPayload instead.
        /// </summary>
        public static DependencyProperty ValidationSettingsProperty =  DependencyProperty.Register("ValidationSettings", typeof(ValidationSettings), typeof(SectionViewController), new PropertyMetadata(OnDependencyPropertyChanged));
        public ValidationSettings ValidationSettings
        {
            get { return (ValidationSettings)GetValue(ValidationSettingsProperty); }
            set { SetValue(ValidationSettingsProperty, value); }
        }

        /// <summary>
        /// Kept in step with _PayloadsStackPanel.Children, since every add and remove touches both,
        /// and RemovePayloads relies on the indexes of this list.
        /// </summary>
        public List<PayloadViewController> PayloadControllers { get; private set; } = new List<PayloadViewController>();
        public int PayloadsConfigured => PayloadControllers.Count();

        /// <summary>
        /// Not a dependency property, so bindings learn of changes only through the PropertyChanged
        /// events raised after adding and removing payloads.
        /// </summary>
        public bool DisplayingMultiplePayloads => PayloadControllers.Count > 1;

        /// <summary>
        /// Registered with a normal key but exposed without a setter; only the ErrorCount change
        /// callback writes it, through SetValue.
        /// </summary>
        public static readonly DependencyProperty HasErrorsProperty = DependencyProperty.Register("HasErrors", typeof(bool), typeof(SectionViewController), new UIPropertyMetadata(false));
        public bool HasErrors
        {
            get { return (bool)GetValue(HasErrorsProperty); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private SectionViewController() { }        // No Initializing Constructor

        /// <summary>
        /// InitializeComponent runs first so that _PayloadsStackPanel exists before AddPayload
        /// appends to it; with no view model the section starts with no payloads.
        /// </summary>
        public SectionViewController(Section section, PayloadViewModel payloadViewModel = null)
        {
            InitializeComponent();
            Section = section;

            //Initialize first payload

            if (payloadViewModel != null)
            {
                this.AddPayload(payloadViewModel);
            }
        }

        private static void OnDependencyPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (!(o is SectionViewController controller))
            {
                return;
            }

            if (e.Property == ErrorCountProperty)
            {
                // HasErrors is true for any positive count, so ErrorCount 3 gives true and 0 gives
                // false. The extra PropertyChanged lets INotifyPropertyChanged listeners see the
                // change as well as dependency property bindings.
                o.SetValue(HasErrorsProperty, controller.ErrorCount > 0);
                controller.PropertyChanged?.Invoke(controller, new PropertyChangedEventArgs(nameof(ErrorCount)));
            }
            else if (e.Property == ValidationSettingsProperty)
            {
                foreach (PayloadViewController payloadViewController in controller.PayloadControllers)
                {
                    payloadViewController.ValidationSettings = controller.ValidationSettings;
                }
            }
        }

        //Function to validate all payload view controllers
        public void Validate()
        {
            // Runs each payload's Validate and sums the counts it returns, assigning ErrorCount
            // once at the end so the change callback fires at most once; payloads returning 2 and
            // 0 give 2, and no payloads give 0.
            int errors = 0;
            foreach (PayloadViewController payload in PayloadControllers)
            {
                errors += payload.Validate();
            }

            ErrorCount = errors;
        }

        //Function to aggregate the error count from the payload view controllers without validating
        public void ResetErrorCount()
        {
            // Sums the counts the payloads already hold rather than revalidating; with no payloads
            // the section count becomes 0.
            int errorCount = 0;
            foreach (PayloadViewController payload in PayloadControllers)
            {
                errorCount += payload.ErrorCount;
            }

            ErrorCount = errorCount;
        }

        //When a payload's error count is changed, update the section error count if it's nonzero
        public void PayloadErrorCountChanged()
        {
            // Only a section already showing errors is refreshed: while ErrorCount is 0, for
            // example before Validate has run, payload changes leave it at 0 until Validate or
            // ResetErrorCount is called.
            if (ErrorCount != 0)
            {
                int errorCount = 0;
                foreach (PayloadViewController payload in PayloadControllers)
                {
                    errorCount += payload.ErrorCount;
                }

                ErrorCount = errorCount;
            }
        }

        /// <summary>
        /// Add a new payload view controller to the section view controller
        /// </summary>
        /// <param name="payloadViewModel"></param>
        public void AddPayload(PayloadViewModel payloadViewModel)
        {
            //If there is already something there:
            // - Collapse other ones
            if (PayloadControllers.Count > 0)
            {
                // Collapsing every existing payload leaves the new one as the only expanded
                // editor.
                foreach (PayloadViewController payload in PayloadControllers)
                {
                    payload.CollapsePayload();
                }
            }

            //Add new PayloadViewController instance
            PayloadViewController payloadControllerView = new PayloadViewController(this, payloadViewModel);
            // The payload gets the section's current settings before it is shown, because the
            // change callback only reaches payloads already in the list.
            payloadControllerView.ValidationSettings = ValidationSettings;
            PayloadControllers.Add(payloadControllerView);
            _PayloadsStackPanel.Children.Add(payloadControllerView);

            AllCreatedPayloadIndex += 1;

            // DisplayingMultiplePayloads may have just turned true, and the stripes are redrawn
            // over the whole list including the new payload.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayingMultiplePayloads)));
            ResetPayloadBackgrounds();
        }

        // reset all payload bgs
        private void ResetPayloadBackgrounds()
        {
            // Alternates by position: index 0 gets the window brush, 1 transparent, 2 the window
            // brush again. It runs over the whole list because adding or removing a payload shifts
            // the positions.
            bool toggle = false;
            foreach (PayloadViewController payload in PayloadControllers)
            {
                if (toggle)
                {
                    payload.Background = Brushes.Transparent;
                }
                else
                {
                    payload.Background = SystemColors.WindowBrush;
                }

                toggle = !toggle;
            }
        }

        //If we need to remove a payload, remove it from view controller and payload view model
        public void RemovePayload(int index)
        {
            // A single index goes through the same path as a set of one.
            this.RemovePayloads(new HashSet<int>() { index });
        }

        //If we need to remove multiple payloads, remove it from view controller and payload view model
        public void RemovePayloads(HashSet<int> indexes)
        {
            // Indexes at or past the end of PayloadControllers are skipped, and each remaining
            // controller's DataContext is taken as its PayloadViewModel; because a set is passed
            // in, a repeated index is handled once.
            IEnumerable<PayloadViewModel> payloadViewModelSet = indexes
                .Where(index => index < PayloadControllers.Count)
                .CompactMap<int, PayloadViewModel>(index => PayloadControllers[index].DataContext as PayloadViewModel);
            // The lazy query is turned into a list before any Remove runs, because those removals
            // shrink PayloadControllers, which the query's index filter and lookup read.
            List<PayloadViewModel> payloadViewModelList = payloadViewModelSet.ToList();

            // this will call PayloadViewModelsRemoved to do the view controller side of removal
            payloadViewModelList.ForEach(viewModel => viewModel.Remove());
        }

        //When the view model removes payload(s), remove the view controllers as well
        public void PayloadViewModelsRemoved(List<PayloadViewModel> removedPayloadViewModels)
        {
            // Every controller whose DataContext is a removed model is dropped, not just the first
            // match.
            foreach (PayloadViewModel removedPayload in removedPayloadViewModels)
            {
                // all payloadviewcontrollers that had one of the removed payloadviewmodels as its datacontext
                IEnumerable<PayloadViewController> removedPayloadControllers = PayloadControllers
                    .Where(removalCandidate => (removalCandidate.DataContext as PayloadViewModel) == removedPayload)
                    .ToList();

                // The matches were copied to a list first, so PayloadControllers can be changed
                // here without disturbing the enumeration.
                foreach (PayloadViewController payloadViewController in removedPayloadControllers)
                {
                    // Removing from both the list and the panel keeps their orders aligned.
                    PayloadControllers.Remove(payloadViewController);
                    _PayloadsStackPanel.Children.Remove(payloadViewController);
                }
            }

            // With nothing left there is nothing to restripe or expand, so only the error count,
            // which becomes 0, and the multiple-payload flag are refreshed.
            if (PayloadControllers.Count() == 0)
            {
                ResetErrorCount();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayingMultiplePayloads)));
                return;
            }

            ResetPayloadBackgrounds();

            // If every remaining payload is collapsed, for example after the expanded one was
            // removed, the last one is expanded so that one editor stays open.
            bool allCollapsed = true;
            foreach (PayloadViewController payloadViewController in PayloadControllers)
            {
                if (!payloadViewController.IsCollapsed)
                {
                    allCollapsed = false;
                    break;
                }
            }
            if (allCollapsed)
            {
                PayloadControllers.LastOrDefault()?.UncollapsePayload();
            }

            // The removed payloads' errors drop out of the section total here.
            ResetErrorCount();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayingMultiplePayloads)));
        }

        //Callback to update texts if textual representations have changed
        public void FieldDisplaySettingsChanged(FieldDisplaySettings newFieldDisplaySettings)
        {
            // Each payload applies the new display settings itself; the section only passes them
            // on.
            foreach (PayloadViewController payloadViewController in PayloadControllers)
            {
                payloadViewController.FieldDisplaySettingsChanged(newFieldDisplaySettings);
            }
        }
        
    }
}
