/*
 * Shows a tag for a platform or an OS, with the DataContext deciding what goes into
 * _rootStackPanel. A SupportedPlatform gets its model display name followed by one label per
 * non-empty lifecycle version, each colored and given an icon by stage. A SupportedOSes.Models
 * value gets only its raw value, and any other context hides the control. The tooltip is rebuilt
 * whenever DataContext or OnDomain changes. SetToolTip picks a format template based on which
 * lifecycle stages are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NORSANEX.Manifests.cydaTraPFM;
using brireBex.Properties;
using brireBex.Prototype;
using static brireBex.Prototype.PFMSupportedPlatforms;

namespace brireBex.View_Controllers.Field_Controllers.Control_Parts
{
    /// <summary>
    /// Interaction logic for PlatformTag.xaml
    /// </summary>
    public partial class PlatformTag : UserControl
    {
        /// <summary>
        /// This only affects the tooltip, where it chooses whether the first format argument is the
        /// domain label or the preference-key label.
        /// </summary>
        public bool OnDomain
        {
            get { return (bool)GetValue(OnDomainProperty); }
            set
            {
                SetValue(OnDomainProperty, value);
            }
        }

        /// <summary>
        /// No default is given, so the value starts as false. Each change rebuilds the tooltip
        /// through OnOnDomainChanged.
        /// </summary>
        public static DependencyProperty OnDomainProperty =
            DependencyProperty.Register("OnDomain", typeof(bool), typeof(PlatformTag),
            new PropertyMetadata(OnOnDomainChanged));

        public PlatformTag()
        {
            InitializeComponent();
            // The panel contents and tooltip are built only when DataContext changes, not in the
            // constructor.
            DataContextChanged += PlatformTag_DataContextChanged;
        }

        private static readonly String introductionText = MainStrings.Introduction_PlatformTag_Accessibility;
        private static readonly String deprecationText = MainStrings.Deprecation_PlatformTag_Accessibility;
        private static readonly String removalText = MainStrings.Removal_PlatformTag_Accessibility;
        private static readonly String preferenceKeyString = MainStrings.PreferenceKey_PlatformTag_label;
        private static readonly String domainString = MainStrings.Domain_PlatformTag_label;
        /// <summary>
        /// Each template takes the target label as argument 0 and the model name as argument 1.
        /// Then come the versions for the stages present, in introduction, deprecation, removal
        /// order.
        /// </summary>
        private static readonly String introductionToolTipTemplate = MainStrings.IntroductionToolTipTemplate_PlatformTag_ToolTip;
        private static readonly String introductionDeprecationToolTipTemplate = MainStrings.IntroductionDeprecationToolTipTemplate_PlatformTag_ToolTip;
        private static readonly String introductionDeprecationRemovalToolTipTemplate = MainStrings.IntroductionDeprecationRemovalToolTipTemplate_PlatformTag_ToolTip;
        private static readonly String introductionRemovalToolTipTemplate = MainStrings.IntroductionRemovalToolTipTemplate_PlatformTag_ToolTip;
        private static readonly String deprecationToolTipTemplate = MainStrings.DeprecationToolTipTemplate_PlatformTag_ToolTip;
        private static readonly String deprecationRemovalToolTipTemplate = MainStrings.DeprecationRemovalToolTipTemplate_PlatformTag_ToolTip;
        private static readonly String removalToolTipTemplate = MainStrings.RemovalToolTipTemplate_PlatformTag_ToolTip;
        private static readonly String noStageToolTipTemplate = MainStrings.NoStageToolTipTemplate_PlatformTag_ToolTip;

        private void PlatformTag_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is Model.SupportedPlatform supportedPlatform)
            {
                string modelString = supportedPlatform.ModelDisplayName();
                // An empty display name hides the tag and returns before Clear, so the previous
                // children stay in the hidden panel.
                if (string.IsNullOrEmpty(modelString))
                {
                    Visibility = Visibility.Collapsed;
                    return;
                }
                // Clearing first stops a reused tag from collecting labels across DataContext
                // changes.
                _rootStackPanel.Children.Clear();
                TextBlock modelTextblock = getConfiguredTextBlock(modelString);
                _rootStackPanel.Children.Add(modelTextblock);
                Dictionary<LifeCycleStage, String> versions = supportedPlatform.Versions;
                if (versions != null)
                {
                    // Dictionary order is not guaranteed, so the pairs are sorted by each stage's
                    // position in LifeCyclesOrder, and the labels appear in that order.
                    foreach (var versionData in (from pair in versions select (pair.Key, pair.Value)).OrderBy((tuple) => LifeCyclesOrder.IndexOf(tuple.Key)).ToList())
                    {
                        // Empty version strings are left out of the display. SetToolTip uses
                        // TryGetValue, so it still includes them in the tooltip text.
                        if (!String.IsNullOrEmpty(versionData.Value))
                        {
                            StackPanel anotherLabel = getLabel(versionData.Key, versionData.Value);
                            _rootStackPanel.Children.Add(anotherLabel);
                        }
                    }
                }
                // Visibility is set explicitly because an earlier DataContext may have collapsed
                // the tag.
                Visibility = Visibility.Visible;
                SetToolTip();
            }
            else if (DataContext is SupportedOSes.Models supportedOS)
            {
                _rootStackPanel.Children.Clear();
                // An OS tag shows only its raw value. SetToolTip then clears the tooltip, because
                // the DataContext is not a SupportedPlatform.
                TextBlock modelTextblock = getConfiguredTextBlock(supportedOS.RawValue());
                _rootStackPanel.Children.Add(modelTextblock);
                Visibility = Visibility.Visible;
                SetToolTip();
            }
            else
            {
                // The tooltip is not touched on this path.
                Visibility = Visibility.Collapsed;
            }
        }

        public static void OnOnDomainChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            if (o is PlatformTag tag)
            {
                tag.SetToolTip();
            }
        }

        private static StackPanel getLabel(LifeCycleStage lifeCycleStage, String versionString)
        {
            var returnValue = new StackPanel();
            returnValue.Orientation = Orientation.Horizontal;
            // The left margin of 4 separates each version label from the element before it.
            returnValue.Margin = new Thickness(4, 0, 0, 0);

            var textBlock = getConfiguredTextBlock(versionString);
            // Removal is shown red and deprecation orange. Introduction keeps the default
            // foreground.
            if (lifeCycleStage == LifeCycleStage.Removal)
            {
                textBlock.Foreground = Brushes.Red;
            }
            else if (lifeCycleStage == LifeCycleStage.Deprecation)
            {
                textBlock.Foreground = Brushes.Orange;
            }
            returnValue.Children.Add(textBlock);

            // The icon follows the version text. For stages with no icon, only the text is added.
            var image = GetConfiguredImage(lifeCycleStage);
            if (image != null)
            {
                returnValue.Children.Add(image);
            }
            return returnValue;
        }

        private static TextBlock getConfiguredTextBlock(String modelString)
        {
            var returnValue = new TextBlock();
            returnValue.Text = modelString;
            return returnValue;
        }

        /// <summary>
        /// Loaded once for the type and shared by every tag's Image elements.
        /// </summary>
        private static readonly BitmapImage introductionIcon = Utilities.LoadResourceImageByName("IntroductionWindows.png");
        private static readonly BitmapImage deprecationIcon = Utilities.LoadResourceImageByName("DeprecationWindows.png");
        private static readonly BitmapImage removalIcon = Utilities.LoadResourceImageByName("RemovalWindows.png");

        private static Image GetConfiguredImage(LifeCycleStage lifeCycleStage)
        {
            // Stages other than the three in the switch leave this null.
            BitmapImage image = null;
            switch (lifeCycleStage)
            {
                case LifeCycleStage.Introduction:
                    image = introductionIcon;
                    break;
                case LifeCycleStage.Deprecation:
                    image = deprecationIcon;
                    break;
                case LifeCycleStage.Removal:
                    image = removalIcon;
                    break;
            }
            // A null bitmap gives no Image, and getLabel then adds only the text.
            if (!(image is BitmapImage bitmapImage))
            {
                return null;
            }
            // Only Height is set. The default Uniform stretch of Image scales the width to keep
            // the icon's aspect ratio.
            return new Image()
            {
                Source = bitmapImage,
                Height = 8,
                Margin = new Thickness(1,1,0,0)
            };
        }
        void SetToolTip()
        {
            Model.SupportedPlatform supportedPlatform;
            if (DataContext is Model.SupportedPlatform sPlat)
            {
                supportedPlatform = sPlat;
            }
            else
            {
                // Non-platform contexts, including OS tags, have no tooltip.
                ToolTip = null;
                return;
            }
            // If the model has no entry in DisplayNames, the method returns and the current
            // tooltip stays as it was.
            if (!DisplayNames.TryGetValue(supportedPlatform.Model, out var model))
            {
                return;
            }
            // OnDomain switches the first template argument between the domain label and the
            // preference-key label.
            var target = OnDomain ? domainString : preferenceKeyString;
            var versions = supportedPlatform.Versions;
            // A null or empty dictionary falls through to the no-stage template, which receives
            // only the target and the model.
            if (versions != null && versions.Count > 0)
            {
                // The nested lookups pick one of seven templates from the set of stages present.
                // For example, Introduction "10" and Removal "12" with no Deprecation gives
                // introductionRemovalToolTipTemplate formatted with target, model, "10", "12".
                if (versions.TryGetValue(LifeCycleStage.Introduction, out var introduction))
                {
                    if (versions.TryGetValue(LifeCycleStage.Deprecation, out var deprecation))
                    {
                        if (versions.TryGetValue(LifeCycleStage.Removal, out var removal))
                        {
                            ToolTip = string.Format(introductionDeprecationRemovalToolTipTemplate, target, model, introduction, deprecation, removal);
                        }
                        else
                        {
                            ToolTip = string.Format(introductionDeprecationToolTipTemplate, target, model, introduction, deprecation);
                        }
                    }
                    else
                    {
                        if (versions.TryGetValue(LifeCycleStage.Removal, out var removal))
                        {
                            ToolTip = string.Format(introductionRemovalToolTipTemplate, target, model, introduction, removal);
                        }
                        else
                        {
                            ToolTip = string.Format(introductionToolTipTemplate, target, model, introduction);
                        }
                    }
                }
                else if (versions.TryGetValue(LifeCycleStage.Deprecation, out var deprecation))
                {
                    if (versions.TryGetValue(LifeCycleStage.Removal, out var removal))
                    {
                        ToolTip = string.Format(deprecationRemovalToolTipTemplate, target, model, deprecation, removal);
                    }
                    else
                    {
                        ToolTip = string.Format(deprecationToolTipTemplate, target, model, deprecation);
                    }
                }
                else if (versions.TryGetValue(LifeCycleStage.Removal, out var removal))
                {
                    // A non-empty dictionary that holds none of these three stages matches no
                    // branch, and the tooltip keeps its previous value.
                    ToolTip = string.Format(removalToolTipTemplate, target, model, removal);
                }
            }
            else
            {
                // Used when the platform lists no versions at all.
                ToolTip = string.Format(noStageToolTipTemplate, target, model);
            }
        }
    }
}
