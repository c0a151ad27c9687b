/*
 * A StackPanel that separates its children by writing Spacing into each child's trailing margin:
 * the right side when horizontal, the bottom side when vertical. The last child is never given
 * spacing. Appending a child spaces the child before it, and a change to Spacing re-spaces every
 * child except the last. The other three margin sides are kept, but any earlier trailing margin is
 * overwritten.
 */
using System.Windows;
using System.Windows.Controls;

namespace ViewKit
{
  public class SpacingStackPanel : StackPanel
  {
    public static DependencyProperty SpacingProperty = DependencyProperty.Register(nameof(Spacing),
      typeof(double), typeof(SpacingStackPanel), new PropertyMetadata(OnSpacingChanged));

    public double Spacing
    {
      get => (double)GetValue(SpacingProperty);
      set => SetValue(SpacingProperty, value);
    }

    public static void OnSpacingChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
    {
      if (o is SpacingStackPanel s)
        s.SpaceAllChildren();
    }

    protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
    {
      base.OnVisualChildrenChanged(visualAdded, visualRemoved);

      if (!(visualAdded is FrameworkElement child))
        return;

      // Spacing is added only when the new child ends up last; then the previous child gains the
      // gap. Insertions elsewhere and removals leave margins unchanged.
      if (Children.Count > 1 && Children.IndexOf(child) == Children.Count - 1)
        if (Children[Children.Count - 2] is FrameworkElement previousChild)
          SpaceChild(previousChild);
    }

    private void SpaceChild(FrameworkElement child)
    {
      var margin = child.Margin;

      Thickness newMargin;
      if (Orientation == Orientation.Horizontal)
        newMargin = new Thickness(margin.Left, margin.Top, Spacing, margin.Bottom);
      else
        newMargin = new Thickness(margin.Left, margin.Top, margin.Right, Spacing);

      child.Margin = newMargin;
    }

    private void SpaceAllChildren()
    {
      for (var i = 0; i < Children.Count; ++i)
        if (Children[i] is FrameworkElement child)
        {
          // Stops before the last child so that no trailing gap follows the final element.
          if (Children.IndexOf(child) == Children.Count - 1)
            break;
          SpaceChild(child);
        }
    }
  }
}
