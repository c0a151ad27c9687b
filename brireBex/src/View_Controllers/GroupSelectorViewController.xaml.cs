using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System;
using brireBex.View_Controllers.Custom_Controls;
using System.Linq;

namespace brireBex.View_Controllers
{
    /// <summary>
    /// Interaction logic for GroupSelectorViewController.xaml
    /// </summary>
    public partial class GroupSelectorViewController : UserControl
    {
        /// <summary>
        /// Kept private so the control can only be built with a label map and a delegate.
        /// </summary>
        private GroupSelectorViewController() : base() { }

        /// <param name="displayGroupsLabelMap">A dictionary containing the display group label for each of the
        /// display groups in the Manifest represented by this controller. Keys are the raw display group numbers as
        /// returned by PayloadManifest.DisplayGroupRawNumber</param>
        /// <param name="groupSelectorDelegate">
        /// This GroupSelectorViewController's delegate. The GroupSelectorViewController's delegate should support
        /// the following methods:
        /// (void) SelectedGroupChanged(int groupNum)
        /// The latter method will be called any time the user selects a new display group.
        /// Note: displayGroupsLabelMap and groupSelectorDelegate are required params because we need to set GroupSelector's
        /// initial state before calling InitializeComponent.
        /// </param>
        public GroupSelectorViewController(Dictionary<int, string> displayGroupsLabelMap, UserControl groupSelectorDelegate) : base()
        {
            DisplayGroupsLabelMap = displayGroupsLabelMap;
            GroupSelectorDelegate = groupSelectorDelegate;
            // The buttons are added after this call because _GroupsStackPanel exists only once the
            // XAML has loaded.
            InitializeComponent();
            // Segments follow the map's enumeration order. Selection reports the panel position,
            // not the group key.
            foreach (var group in displayGroupsLabelMap)
            {
                var button = new BadgedRadioButton(group);
                // A shared group name makes the segments mutually exclusive.
                button.GroupName = "FieldGroupSelector";
                button.Checked += GroupsSegmentedControlClicked;
                if (group.Key == 0)
                {
                    // The button is not yet in the panel here, so the Checked handler returns
                    // early and the delegate is not told of this initial selection. With no key 0,
                    // nothing starts checked.
                    button.IsChecked = true;
                }
                else
                {
                    // Every segment but group 0 loses its left border, so adjacent segments share
                    // one divider.
                    button.BorderThickness = new Thickness(0, button.BorderThickness.Top, button.BorderThickness.Right, button.BorderThickness.Bottom);
                }
                _GroupsStackPanel.Children.Add(button);
            }
        }

        // These are the display group numbers. Note that display group number does not necessarily correspond to display
        // group array index in the legacy PFM spec (as this is what we met out in the Wild), but it likely will once manifests
        // are reset from scratch.
        // Keys are the raw display group numbers as returned by PayloadManifest.DisplayGroupRawNumber. Values are the appropriately
        // formatted display group label for that group. The count of this dictionary should equal the count of segments
        // in _GroupsStackPanel and the number of display groups in the associated PayloadManifest
        private Dictionary<int, string> DisplayGroupsLabelMap;
        private UserControl GroupSelectorDelegate;

        int selectedGroupIndex = 0;

        // callback for UI events
        public void GroupsSegmentedControlClicked(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadioButton rb))
            {
                return;
            }
            // This is the position in the panel, passed on as the group index. -1 means the sender
            // is not a segment of this panel.
            var index = _GroupsStackPanel.Children.IndexOf(rb);
            if (index < 0)
            {
                return;
            }
            selectedGroupIndex = index;
            // Delegates of any other type are not notified.
            PayloadViewController payloadViewController = GroupSelectorDelegate as PayloadViewController;
            if (payloadViewController != null)
            {
                payloadViewController.SelectedGroupChanged(index);
            }
        }

        public int SelectedGroupIndex()
        {
            return selectedGroupIndex;
        }

        /// <summary>
        /// groups holds raw group numbers, matched against each button's segment. Segments not in
        /// the set are unhighlighted, so each call replaces the previous highlighting.
        /// </summary>
        public void HighlightGroups(HashSet<int> groups)
        {
            foreach (BadgedRadioButton radioButton in _GroupsStackPanel.Children.OfType<BadgedRadioButton>())
            {
                if (groups.Contains(radioButton.segment))
                {
                    radioButton.Highlight();
                }
                else
                {
                    radioButton.Unhighlight();
                }
            }
        }

        public void ClearGroupHighlights()
        {
            foreach (BadgedRadioButton radioButton in _GroupsStackPanel.Children.OfType<BadgedRadioButton>())
            {
                radioButton.Unhighlight();
            }
        }
    }
}
