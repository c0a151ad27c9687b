using System;
using System.Windows;
using System.Windows.Controls;
using brireBex.Sections;

namespace brireBex
{
    /// <summary>
    /// Interaction logic for UnfamiliarDomainViewController.xaml
    /// </summary>
    public partial class UnfamiliarDomainViewController : UserControl
    {
        /// <summary>Holds the DependencyProperty backing the <see cref="UnfamiliarDomainViewController.Section"/> property.</summary>
        public static DependencyProperty SectionProperty = DependencyProperty.Register(nameof(UnfamiliarDomainViewController.Section), typeof(Section), typeof(UnfamiliarDomainViewController));

        /// <summary>Returns the section which contains this view controller.</summary>
        public Section Section
        {
            // Registered without change metadata, so setting Section triggers no refresh in this
            // control.
            get { return (Section)GetValue(SectionProperty); }
            set { SetValue(SectionProperty, value); }
        }



        #region External Handlers

        /// <summary>Allows a receipient to be notified of the add domain button click.</summary>
        public Action OnEnable;

        #endregion



        #region Construction

        public UnfamiliarDomainViewController()
        {
            InitializeComponent();
        }

        #endregion



        #region Event Handlers

        /// <summary>
        /// Forwards the button click to OnEnable; nothing happens when no handler is set. OnEnable
        /// is a plain field, so assigning it replaces any earlier handler.
        /// </summary>
        private void _RemoveConfigurationButtonClicked(object sender, RoutedEventArgs e)
        {
            OnEnable?.Invoke();
        }

        #endregion
    }
}
