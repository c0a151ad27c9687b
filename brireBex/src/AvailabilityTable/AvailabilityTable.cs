/*
 * Renders a list of AvailabilityItem rows as a WPF grid with one column per OS model, and rebuilds
 * the whole grid whenever DataContext changes. Row 0 holds a PlatformTag for each model that has a
 * value in the Introduced item. Each later row holds the qualifier label in column 0 and one cell
 * per model value: a TextBlock for strings, or a true/false cell control for booleans. Deprecated
 * rows are colored orange, Removed rows red, and all other labels use the secondary color; a faint
 * divider line runs under every item row except the last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using NORSANEX;
using NORSANEX.AttributedString;
using NORSANEX.Manifests;
using brireBex.Views;
using Attribute = NORSANEX.AttributedString.Attribute;
using Color = ViewKit.Color;

namespace brireBex.AvailabilityTable;

public class AvailabilityTable : Grid
{
    /// <summary>
    /// Evaluated once, when the class is first initialized, with 15% opacity so the row dividers
    /// stay faint.
    /// </summary>
    private static SolidColorBrush lineBrush = new SolidColorBrush()
    {
        Color = Color.ProvideColor("Secondary", ViewKit.Appearance.Shared.CurrentVisualAppearance).Color,
        Opacity = 0.15
    };
    
    /// <summary>
    /// Default label color, used for every row that is neither Deprecated nor Removed.
    /// </summary>
    private static Dictionary<Attribute, object> qualiferAttributes = new Dictionary<Attribute, object>
    {
        { Attribute.ForegroundColor, Color.ProvideColor("Secondary", ViewKit.Appearance.Shared.CurrentVisualAppearance) }
    };
    
    private static Dictionary<Attribute, object> deprecationAttributes = new Dictionary<Attribute, object>
    {
        { Attribute.ForegroundColor, Brushes.Orange }
    };
    
    private static Dictionary<Attribute, object> removalAttributes = new Dictionary<Attribute, object>
    {
        { Attribute.ForegroundColor, Brushes.Red }
    };
    
    /// <summary>
    /// Nothing is drawn here; all content is built in the DataContextChanged handler.
    /// </summary>
    public AvailabilityTable()
    {
        DataContextChanged += AvailabilityTable_DataContextChanged;
    }

    private void AvailabilityTable_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Hidden when the context isn't a non-empty list or has no Introduced row, since columns
        // come from that row. A later valid context makes the table visible again.
        if (!(DataContext is List<AvailabilityItem> availabilityItems) ||
            availabilityItems.Count <= 0 ||
            availabilityItems.FirstOrDefault(item => item.Qualifier == AvailabilityItem.GetAvailabilityItemQualifier("Introduced")) is not { } introducedItem ||
            Enum.GetValues(typeof(SupportedOSes.Models)).OfType<SupportedOSes.Models>().ToList() is not
                { } sortedModels)
        {
            // Returning before the clears below leaves any previous children in place while the
            // table is collapsed.
            Visibility = Visibility.Collapsed;
            return;
        }
        
        Visibility = Visibility.Visible;
        // Each valid context rebuilds from scratch, so columns, rows and children from an earlier
        // context never accumulate.
        this.ColumnDefinitions.Clear();
        this.RowDefinitions.Clear();
        this.Children.Clear();
        
        var firstColumn = new ColumnDefinition();
        // Auto width sizes the label column to its longest qualifier.
        firstColumn.Width = GridLength.Auto;
        this.ColumnDefinitions.Add(firstColumn);
        
        var firstRow = new RowDefinition();
        firstRow.MinHeight = 24;
        this.RowDefinitions.Add(firstRow);
        
        // Model columns start at 1 because column 0 holds the labels.
        var gridColumnIndex = 1;
        // Records each model's actual column, since skipped models leave no gaps: if only the
        // first and third enum models have an Introduced value, they get columns 1 and 2.
        var columnForModels = new Dictionary<SupportedOSes.Models, int>();
        foreach (var model in sortedModels)
        {
            // Models are walked in enum value order, and a model without an Introduced value gets
            // no column; its values in other items are dropped at the column lookup below.
            if (!introducedItem.Values.ContainsKey(model))
            {
                continue;
            }
            var columnDefinition = new ColumnDefinition();
            this.ColumnDefinitions.Add(columnDefinition);

            var platformTag = new PlatformTag
            {
                DataContext = model,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            Grid.SetColumn(platformTag, gridColumnIndex);
            Grid.SetRow(platformTag, 0);
            this.Children.Add(platformTag);

            columnForModels[model] = gridColumnIndex;
            
            gridColumnIndex++;
        }
        
        // Row 0 is the platform header, so item rows start at 1.
        var gridRowIndex = 1;
        
        foreach (var availabilityItem in availabilityItems)
        {
            Dictionary<Attribute, object> attributes = null;
            if (availabilityItem.Qualifier == AvailabilityItem.GetAvailabilityItemQualifier("Deprecated"))
            {
                // A fresh copy of the shared static dictionary is used, so the static instance
                // itself is never passed to AttributedString.
                attributes = new Dictionary<Attribute, object>(deprecationAttributes);
            }
            else if (availabilityItem.Qualifier == AvailabilityItem.GetAvailabilityItemQualifier("Removed"))
            {
                attributes = new Dictionary<Attribute, object>(removalAttributes);
            }
            
            var attributedString = new AttributedString(availabilityItem.Qualifier);
            if (attributes != null)
            {
                var localAttributes = attributes;
                attributedString.AddAttributes(localAttributes, 0, availabilityItem.Qualifier.Length);
                
            }
            else
            {
                // The color covers the full qualifier text, from index 0 to its length.
                attributedString.AddAttributes(qualiferAttributes, 0, availabilityItem.Qualifier.Length);
            }
            
            var qualifierLabelView = GetStringCellViewForValue(attributedString);
            // Overrides the centered alignment set by the helper so labels line up on the left.
            qualifierLabelView.HorizontalAlignment = HorizontalAlignment.Left;
            Grid.SetColumn(qualifierLabelView, 0);
            Grid.SetRow(qualifierLabelView, gridRowIndex);
            this.Children.Add(qualifierLabelView);
            
            // Create a row definition for the qualifier label and the cells.
            var rowDefinition = new RowDefinition();
            rowDefinition.MinHeight = 40;
            this.RowDefinitions.Add(rowDefinition);

            foreach (var value in availabilityItem.Values)
            {
                var itemValue = availabilityItem.Values[value.Key];
                // A null value leaves that model's cell empty.
                if (itemValue == null)
                {
                    continue;
                }
                
                UIElement cellView = null;
                if (itemValue is string stringValue)
                {
                    // Deprecated and Removed rows also color their string values, such as
                    // Introduced values or user-enrollment mode names.
                    if (attributes != null)
                    {
                        var localAttributes = attributes;
                        cellView = GetStringCellViewForValue(new AttributedString(stringValue, localAttributes));
                    }
                    else
                    {
                        cellView = GetStringCellViewForValue(stringValue);
                    }
                }else if (itemValue is bool boolValue)
                {
                    cellView = GetBooleanCellViewForValue(boolValue);
                }

                // Values that are neither string nor bool produce no cell. Models that have no
                // column are also skipped.
                if (cellView is FrameworkElement cellFrameworkElement && columnForModels.TryGetValue(value.Key, out var column))
                {
                    Grid.SetColumn(cellFrameworkElement, column);
                    Grid.SetRow(cellFrameworkElement, gridRowIndex);
                    this.Children.Add(cellFrameworkElement);
                }
            }

            // With 3 items, the rows are 1, 2 and 3, and dividers are drawn in rows 1 and 2 only.
            if (gridRowIndex < availabilityItems.Count)
            {
                var dividerLine = new Line
                {
                    Stretch = Stretch.Fill,
                    Stroke = lineBrush,
                    X2 = 1,
                    X1 = 0,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    StrokeThickness = 1,
                };
                
                Grid.SetRow(dividerLine, gridRowIndex);
                // A high Z-index draws the line above the cells that share its row.
                Panel.SetZIndex(dividerLine, 100);
                // After the header loop, gridColumnIndex equals the total column count, so the
                // line spans the full width.
                Grid.SetColumnSpan(dividerLine, gridColumnIndex);
                this.Children.Add(dividerLine);
            }
            
            gridRowIndex++;
        }
    }

    /// <summary>
    /// Booleans map to the two XAML cell controls rather than to text.
    /// </summary>
    private static FrameworkElement GetBooleanCellViewForValue(bool value)
    {
        if (value)
        {
            return new AvailabilityCellTrue();
        }
        else
        {
            return new AvailabilityCellFalse();
        }
    }
    
    private static FrameworkElement GetStringCellViewForValue(string value)
    {
        return new TextBlock
        {
            Text = value,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
    }
    
    /// <summary>
    /// Converts the attributed string's runs into WPF inlines so their colors carry into the
    /// TextBlock.
    /// </summary>
    private static FrameworkElement GetStringCellViewForValue(AttributedString value)
    {
        return new TextBlock
        {
            Inlines = { AttributedStringWPF.Inlines(value) },
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
    }
}
