/*
 * Shows a platform tag for each supported platform of the bound Section and reports clicks of its
 * button through OnEnable. Setting Section fires OnPropertyChanged, which rebuilds the tag panel
 * from scratch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using brireBex.Model;
using brireBex.Sections;
using brireBex.View_Controllers.Field_Controllers.Control_Parts;

namespace brireBex
{
    /// <summary>
    /// Interaction logic for NotEnabledViewController.xaml
    /// </summary>
    public partial class NotEnabledViewController : UserControl
    {
        /// <summary>
        /// Registered with a change callback so each new Section value, including null, rebuilds
        /// the tags.
        /// </summary>
        public static DependencyProperty SectionProperty = DependencyProperty.Register(nameof(Section), typeof(Section), typeof(NotEnabledViewController), new PropertyMetadata(OnPropertyChanged));
        public Section Section { get { return (Section)GetValue(SectionProperty); } set { SetValue(SectionProperty, value); } }

        public static void OnPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            if (o is NotEnabledViewController viewController && args.Property == SectionProperty)
            {
                viewController.ResetPlatformTags();
            }
        }

        public NotEnabledViewController()
        {
            InitializeComponent();
        }

        private void ResetPlatformTags()
        {
            // Clearing first means a null Section, or one without SupportedPlatforms, leaves the
            // panel empty instead of showing the previous section's tags.
            _PlatformTagsStackPanel.Children.Clear();

            if (!(Section?.SupportedPlatforms is SupportedPlatforms supportedPlatforms)) return;

            foreach (var supportedPlatform in supportedPlatforms.Sorted())
            {
                // Tags are added in the order Sorted returns.
                var tag = new PlatformTag
                {
                    OnDomain = true,
                    DataContext = supportedPlatform
                };
                _PlatformTagsStackPanel.Children.Add(tag);
            }
        }



        #region External Handlers

        /// <summary>Allows a receipient to be notified of the add domain button click.</summary>
        public Action OnEnable;

        #endregion



        #region Event Handlers

        private void _AddConfigurationButtonClicked(object sender, RoutedEventArgs e)
        {
            // Does nothing when no recipient has assigned OnEnable.
            OnEnable?.Invoke();
        }

        #endregion
    }
}
