using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ViewKit
{
    /// <summary>
    /// A horizontal strip of mutually exclusive segments, one BadgedRadioButton per segment. The
    /// first segment starts selected; a segment's CustomImage shows as its badge.
    /// </summary>
    public class SegmentedControl : ContentControl
    {
        public static readonly DependencyProperty SegmentsProperty = DependencyProperty.Register(nameof(Segments),
            typeof(ObservableCollection<Segment>), typeof(SegmentedControl), new PropertyMetadata(OnSegmentsChanged));

        public ObservableCollection<Segment> Segments
        {
            get => (ObservableCollection<Segment>)GetValue(SegmentsProperty);
            set => SetValue(SegmentsProperty, value);
        }

        public Segment SelectedSegment { get; private set; }

        public event Action<Segment> SegmentSelected;

        private readonly StackPanel SegmentsStackPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };

        public SegmentedControl()
        {
            Content = SegmentsStackPanel;
        }

        private static void OnSegmentsChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            if (!(o is SegmentedControl control))
                return;
            if (args.OldValue is ObservableCollection<Segment> oldSegments)
                oldSegments.CollectionChanged -= control.SegmentsCollectionChanged;
            if (args.NewValue is ObservableCollection<Segment> newSegments)
                newSegments.CollectionChanged += control.SegmentsCollectionChanged;
            control.Reload();
        }

        private void SegmentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Reload();

        /// <summary>
        /// Rebuilds the buttons. The selection is kept when its segment is still there, otherwise
        /// the first segment is selected.
        /// </summary>
        private void Reload()
        {
            foreach (BadgedRadioButton oldButton in SegmentsStackPanel.Children)
                oldButton.segment.PropertyChanged -= SegmentPropertyChanged;
            SegmentsStackPanel.Children.Clear();
            var segments = Segments;
            var selected = segments != null && segments.Contains(SelectedSegment) ? SelectedSegment : null;
            if (segments == null || segments.Count == 0)
            {
                SelectSegment(null);
                return;
            }
            foreach (var segment in segments)
            {
                var button = new BadgedRadioButton(segment) { GroupName = "SegmentedControl" + GetHashCode() };
                // Segments look like toggle buttons rather than radio circles.
                button.SetResourceReference(StyleProperty, typeof(ToggleButton));
                if (SegmentsStackPanel.Children.Count > 0)
                    button.BorderThickness = new Thickness(0, button.BorderThickness.Top, button.BorderThickness.Right, button.BorderThickness.Bottom);
                if (segment.CustomImage != null)
                    button.Highlight(segment.CustomImage);
                else
                    button.Unhighlight();
                button.IsChecked = segment == (selected ?? segments[0]);
                button.Checked += (o, e) => SelectSegment(segment);
                segment.PropertyChanged += SegmentPropertyChanged;
                SegmentsStackPanel.Children.Add(button);
            }
            SelectSegment(selected ?? segments[0]);
        }

        private void SegmentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (BadgedRadioButton button in SegmentsStackPanel.Children)
                if (button.segment == sender)
                {
                    if (button.segment.CustomImage != null)
                        button.Highlight(button.segment.CustomImage);
                    else
                        button.Unhighlight();
                }
        }

        private void SelectSegment(Segment segment)
        {
            if (segment == SelectedSegment)
                return;
            SelectedSegment = segment;
            SegmentSelected?.Invoke(segment);
        }
    }
}
