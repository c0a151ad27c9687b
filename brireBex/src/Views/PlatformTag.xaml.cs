/*
 * Shows one OS model's display name in a horizontal panel, optionally followed by colored version
 * labels for the introduction, deprecation and removal stages, and sets a tooltip describing those
 * stages. All content is rebuilt when DataContext changes. A bare SupportedOSes.Models gives only
 * the name, a KeyValuePair of model and SupportedOS adds the stage labels, and any other value
 * collapses the control. SetToolTip reads the same DataContext together with OnDomain, so changing
 * either one recomputes the tooltip. GetTagsForSupportedOSes builds one tag per supported OS
 * entry, sorted by the shared display order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using NORSANEX.Manifests;
using brireBex.Helpers;
using brireBex.Properties;
using ViewKit;
using System.Windows.Documents;
using Color = ViewKit.Color;

namespace brireBex.Views
{
    /// <summary>
    /// Interaction logic for PlatformTag.xaml
    /// </summary>
    public partial class PlatformTag : UserControl
    {
        #region Properties

        /// <summary>
        /// These two strings fill the first placeholder of every tooltip template; SetToolTip uses
        /// the domain string when OnDomain is true and the preference key string otherwise.
        /// </summary>
        private static readonly string preferenceKeyString = MainStrings.PreferenceKey_PlatformTag_label;
        private static readonly string domainString = MainStrings.Domain_PlatformTag_label;
        /// <summary>
        /// Stage templates take the platform string, the model name, then the versions of the
        /// stages present, in the order introduced, deprecated, removed.
        /// </summary>
        private static readonly string introductionToolTipTemplate = MainStrings.IntroductionToolTipTemplate_PlatformTag_ToolTip;
        private static readonly string introductionDeprecationToolTipTemplate = MainStrings.IntroductionDeprecationToolTipTemplate_PlatformTag_ToolTip;
        private static readonly string introductionDeprecationRemovalToolTipTemplate = MainStrings.IntroductionDeprecationRemovalToolTipTemplate_PlatformTag_ToolTip;
        private static readonly string introductionRemovalToolTipTemplate = MainStrings.IntroductionRemovalToolTipTemplate_PlatformTag_ToolTip;
        private static readonly string deprecationToolTipTemplate = MainStrings.DeprecationToolTipTemplate_PlatformTag_ToolTip;
        private static readonly string deprecationRemovalToolTipTemplate = MainStrings.DeprecationRemovalToolTipTemplate_PlatformTag_ToolTip;
        private static readonly string removalToolTipTemplate = MainStrings.RemovalToolTipTemplate_PlatformTag_ToolTip;
        /// <summary>
        /// Used when the DataContext is a bare model with no stage data, so it only takes the
        /// platform string and model name.
        /// </summary>
        private static readonly string noStageToolTipTemplate = MainStrings.NoStageToolTipTemplate_PlatformTag_ToolTip;

        /// <summary>
        /// Loaded once and shared by every instance; only deprecation and removal have icons.
        /// </summary>
        private static readonly BitmapImage deprecationIcon = Utilities.LoadResourceImageByName("DeprecationWindows.png");
        private static readonly BitmapImage removalIcon = Utilities.LoadResourceImageByName("RemovalWindows.png");

        /// <summary>
        /// The change callback recomputes the tooltip. The default is false, and WPF raises the
        /// callback only when the value actually changes, so assigning false to a new tag does
        /// nothing.
        /// </summary>
        public static DependencyProperty OnDomainProperty = DependencyProperty.Register("OnDomain", typeof(bool), typeof(PlatformTag), new PropertyMetadata(OnOnDomainChanged));
        public bool OnDomain
        {
            get => (bool)GetValue(OnDomainProperty);
            set => SetValue(OnDomainProperty, value);
        }

        #endregion

        #region Constructors

        public PlatformTag()
        {
            InitializeComponent();

            // Nothing is built in the constructor, so a tag whose DataContext is never set has an
            // empty panel.
            DataContextChanged += PlatformTag_DataContextChanged;
        }

        #endregion

        #region Event Handlers

        private void PlatformTag_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is SupportedOSes.Models model)
            {
                // Clearing first keeps labels from a previous DataContext from piling up when the
                // context is reassigned.
                _rootStackPanel.Children.Clear();
                var primaryTextBlock = getConfiguredTextBlock(SupportedOSesDisplay.DisplayName(model));
                _rootStackPanel.Children.Add(primaryTextBlock);

                Visibility = Visibility.Visible;

                SetToolTip();
            }
            else if (DataContext is KeyValuePair<SupportedOSes.Models, SupportedOS> kvp)
            {
                _rootStackPanel.Children.Clear();
                var primaryTextBlock = getConfiguredTextBlock(SupportedOSesDisplay.DisplayName(kvp.Key));
                _rootStackPanel.Children.Add(primaryTextBlock);

                var introduced = kvp.Value.Introduced;
                // An empty string or the value "all" adds no introduction label. SetToolTip checks
                // only for null, so the tooltip can still quote such a value.
                if (introduced is not null && !string.IsNullOrEmpty(introduced) && introduced != "all")
                {
                    _rootStackPanel.Children.Add(getLabel(LifeCycleStage.Introduction, introduced));
                }
                var deprecated = kvp.Value.Deprecated;
                if (deprecated is not null && !string.IsNullOrEmpty(deprecated))
                {
                    _rootStackPanel.Children.Add(getLabel(LifeCycleStage.Deprecation, deprecated));
                }
                var removed = kvp.Value.Removed;
                if (removed is not null && !string.IsNullOrEmpty(removed))
                {
                    _rootStackPanel.Children.Add(getLabel(LifeCycleStage.Removal, removed));
                }

                Visibility = Visibility.Visible;

                SetToolTip();
            }
            else
            {
                // Covers null and every other type; the control is hidden, and its existing
                // children and tooltip are left as they were.
                Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Static because WPF property callbacks are static; the sender is cast back to the tag so
        /// that its instance tooltip can be refreshed.
        /// </summary>
        public static void OnOnDomainChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            if (o is PlatformTag platformTag)
            {
                platformTag.SetToolTip();
            }
        }
        #endregion

        #region Private Computed Properties

        /// <summary>
        /// Builds the version text, coloured red for removal, orange for deprecation and the
        /// theme's "Secondary" colour otherwise, followed by the stage icon if there is one. The
        /// 4-unit left margin separates the label from the element before it.
        /// </summary>
        private static StackPanel getLabel(LifeCycleStage lifeCycleStage, string versionString)
        {
            var stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;
            stackPanel.Margin = new Thickness(4d, 0d, 0d, 0d);

            var versionTextBlock = getConfiguredTextBlock(versionString);
            if (lifeCycleStage == LifeCycleStage.Removal)
            {
                versionTextBlock.Foreground = Brushes.Red;
            }
            else if (lifeCycleStage == LifeCycleStage.Deprecation)
            {
                versionTextBlock.Foreground = Brushes.Orange;
            }
            else
            {
                versionTextBlock.Foreground = Color.ProvideColor("Secondary", ViewKit.Appearance.Shared.CurrentVisualAppearance);
            }
            stackPanel.Children.Add(versionTextBlock);

            var image = GetConfiguredImage(lifeCycleStage);
            if (image is not null)
            {
                stackPanel.Children.Add(image);
            }

            return stackPanel;
        }

        /// <summary>
        /// Returns an unstyled TextBlock; getLabel sets the foreground on version labels, while the
        /// model name keeps the inherited colour.
        /// </summary>
        private static TextBlock getConfiguredTextBlock(string modelString)
        {
            return new TextBlock
            {
                Text = modelString
            };
        }

        /// <summary>
        /// Maps Introduction, and any other value, to no image, so callers must handle a null
        /// return. Only the height is fixed at 8, so the width follows the icon's aspect ratio.
        /// </summary>
        private static Image GetConfiguredImage(LifeCycleStage lifeCycleStage)
        {
            BitmapImage icon;

            switch (lifeCycleStage)
            {
                case LifeCycleStage.Deprecation:
                    icon = deprecationIcon;
                    break;
                case LifeCycleStage.Removal:
                    icon = removalIcon;
                    break;
                case LifeCycleStage.Introduction:
                default:
                    icon = null;
                    break;
            }

            if (icon is not null)
            {
                return new Image
                {
                    Source = icon,
                    Height = 8d,
                    Margin = new Thickness(1, 1, 0, 0)
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Chooses one of eight cases by which of Introduced, Deprecated and Removed are non-null.
        /// For example, Introduced "10", Deprecated null and Removed "12" select
        /// introductionRemovalToolTipTemplate with arguments (platform, name, "10", "12").
        /// </summary>
        private void SetToolTip()
        {
            SupportedOS modelSupportedOSPair;
            SupportedOSes.Models model;
            if (DataContext is KeyValuePair<SupportedOSes.Models, SupportedOS> kvp)
            {
                model = kvp.Key;
                modelSupportedOSPair = kvp.Value;
            }
            else if (DataContext is SupportedOSes.Models supportedModel)
            {
                model = supportedModel;
                modelSupportedOSPair = null;
            }
            else
            {
                ToolTip = null;
                return;
            }

            var modelString = SupportedOSesDisplay.DisplayName(model);
            // If no display name is available, the tooltip is cleared instead of being formatted
            // with a null name.
            if (modelString is null)
            {
                ToolTip = null;
                return;
            }

            string platformString;
            // OnDomain only affects this first format argument; the choice of template depends on
            // the stage data alone.
            if (!OnDomain)
            {
                platformString = preferenceKeyString;
            }
            else
            {
                platformString = domainString;
            }

            if (modelSupportedOSPair is not null)
            {
                var introduced = modelSupportedOSPair.Introduced;
                if (introduced is not null)
                {
                    var deprecated = modelSupportedOSPair.Deprecated;
                    if (deprecated is not null)
                    {
                        var removed = modelSupportedOSPair.Removed;
                        if (removed is not null)
                        {
                            ToolTip = string.Format(introductionDeprecationRemovalToolTipTemplate, platformString, modelString, introduced, deprecated, removed);
                        }
                        else
                        {
                            ToolTip = string.Format(introductionDeprecationToolTipTemplate, platformString, modelString, introduced, deprecated);
                        }
                    }
                    else
                    {
                        var removed = modelSupportedOSPair.Removed;
                        if (removed is not null)
                        {
                            ToolTip = string.Format(introductionRemovalToolTipTemplate, platformString, modelString, introduced, removed);
                        }
                        else
                        {
                            ToolTip = string.Format(introductionToolTipTemplate, platformString, modelString, introduced);
                        }
                    }
                }
                else
                {
                    var deprecated = modelSupportedOSPair.Deprecated;
                    if (deprecated is not null)
                    {
                        var removed = modelSupportedOSPair.Removed;
                        if (removed is not null)
                        {
                            ToolTip = string.Format(deprecationRemovalToolTipTemplate, platformString, modelString, deprecated, removed);
                        }
                        else
                        {
                            ToolTip = string.Format(deprecationToolTipTemplate, platformString, modelString, deprecated);
                        }
                    }
                    else
                    {
                        // When all three stages are null, no branch assigns ToolTip, so any
                        // earlier tooltip stays in place.
                        var removed = modelSupportedOSPair.Removed;
                        if (removed is not null)
                        {
                            ToolTip = string.Format(removalToolTipTemplate, platformString, modelString, removed);
                        }
                    }
                }
            }
            else
            {
                ToolTip = string.Format(noStageToolTipTemplate, platformString, modelString);
            }
        }

        /// <summary>
        /// Returns a new list ordered by each model's index in ModelDisplayOrder. Models missing
        /// from that list sort last with int.MaxValue, and because OrderBy is stable they keep
        /// their source order. For example, with order [A, B] and entries C, B, A, the result is A,
        /// B, C.
        /// </summary>
        public static List<PlatformTag> GetTagsForSupportedOSes(SupportedOSes supportesOSes, bool onDomain = false)
        {
            var platformTags = new List<PlatformTag>();
            foreach (var kvp in supportesOSes.AllSupportedOSes
                .OrderBy(modelSupportedOSPair =>
                {
                    var index = SupportedOSesDisplay.ModelDisplayOrder.IndexOf(modelSupportedOSPair.Key);
                    if (index >= 0)
                    {
                        return index;
                    }
                    else
                    {
                        return int.MaxValue;
                    }
                })
                .ToList()
            )
            {
                // Setting DataContext in the initializer fires the handler at once, which builds
                // the labels and a tooltip with OnDomain still false. If onDomain is true, the
                // next assignment fires the callback and rebuilds the tooltip with the domain
                // string.
                var platformTag = new PlatformTag
                {
                    DataContext = kvp,
                    OnDomain = onDomain
                };
                platformTags.Add(platformTag);
            }
            return platformTags;
        }
        #endregion

        /// <summary>
        /// Selects both the label colour in getLabel and the icon in GetConfiguredImage.
        /// </summary>
        public enum LifeCycleStage { Introduction, Deprecation, Removal }
    }
}
