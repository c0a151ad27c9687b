/*
 * Shows a radio button whose content is a horizontal row holding a small round badge and then a
 * text label, with the badge collapsed at first. Highlight paints the badge with an image and
 * shows it. Unhighlight collapses it again. Each call also resets the button's padding, so the
 * label moves when the badge appears or disappears.
 */
using System.Collections.Generic;
using System;
using System.Windows.Controls;

using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;

namespace ViewKit
{
    class BadgedRadioButton : RadioButton
    {
        /// <summary>
        /// The segment this button shows, selected through SegmentedControl.
        /// </summary>
        public Segment segment;

        /// <summary>
        /// The Segment constructor is the only code that sets this label's text, so the
        /// parameterless constructor leaves the label empty.
        /// </summary>
        TextBlock ButtonLabel;

        Ellipse Badge; 

        public BadgedRadioButton()
        {
            ButtonLabel = new TextBlock()
            {
                VerticalAlignment = VerticalAlignment.Center
            };

            // The badge goes into the panel before the label, so it sits to the left of the text.
            Badge = GetBadge();

            StackPanel StackPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Center
            };

            StackPanel.Children.Add(Badge);
            StackPanel.Children.Add(ButtonLabel);

            Content = StackPanel;
        }

        /// <summary>
        /// Chaining to the parameterless constructor builds ButtonLabel before its Text is read
        /// from group.Title.
        /// </summary>
        public BadgedRadioButton(Segment group) : this()
        {
            segment = group;
            ButtonLabel.Text = group.Title;
        }

        public void Highlight(ImageSource image)
        {
            Badge.Fill = new ImageBrush(image);
            Badge.Visibility = Visibility.Visible;
            // Left padding 4, plus the 7-wide badge and its 3 right margin, puts the text 14 units
            // from the button's edge.
            Padding = new Thickness(4, 2, 10, 2);
        }

        public void Unhighlight()
        {
            Badge.Visibility = Visibility.Collapsed;
            // A collapsed badge takes no layout space, so the text starts just 10 units in.
            Padding = new Thickness(10, 2, 10, 2);
        }

        /// <summary>
        /// Each call builds a new Ellipse, because a WPF element can have only one parent and each
        /// button needs its own badge.
        /// </summary>
        private static Ellipse GetBadge()
        {
            return new Ellipse()
            {
                StrokeThickness = 0,
                Width = 7,
                Height = 7,
                Margin = new Thickness(0, 0, 3, 0),
                Effect = new DropShadowEffect()
                {
                    BlurRadius = 1,
                    Color = Colors.Black,
                    Opacity = 0.75,
                    Direction = 270,
                    ShadowDepth = 0.5
                },
                Visibility = Visibility.Collapsed
            };
        }

    }
}
