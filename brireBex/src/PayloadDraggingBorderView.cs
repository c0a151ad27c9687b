/*
 * Draws a solid frame of fixed thickness around the element's whole area using Fill, with rounded
 * inner corners, as a non-interactive overlay. Measure claims all the finite space offered, and
 * render cuts a rounded rectangle out of the full rectangle.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace brireBex
{
    internal sealed class PayloadDraggingBorderView : FrameworkElement
    {
        /// <summary>
        /// AffectsRender makes assigning a new brush redraw the frame.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register(
                nameof(Fill),
                typeof(Brush),
                typeof(PayloadDraggingBorderView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private const double BorderThicknessValue = 4;
        private const double InnerCornerRadius = 4;

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }
        
        public PayloadDraggingBorderView()
        {
            IsHitTestVisible = false; // Drag visual should not receive hit testing
            SnapsToDevicePixels = true;
        }
        
        /// <summary>
        /// Takes all the finite space the parent offers, so the frame covers the parent's area,
        /// while an infinite axis is reported as 0.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Make sure width/height are not infinite
            var width = double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width;
            var height = double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height;
            return new Size(width, height);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // With no brush or no area there is nothing to draw.
            if (Fill == null || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            double borderThickness = BorderThicknessValue;

            // When either side is at most twice the thickness (8), there is no room for a hole, so
            // the whole area is filled.
            if (ActualWidth <= borderThickness * 2 || ActualHeight <= borderThickness * 2)
            {
                drawingContext.DrawRectangle(Fill, null, new Rect(0, 0, ActualWidth, ActualHeight));
                return;
            }

            var outerRect = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
            var innerRect = new Rect(borderThickness, borderThickness,
                ActualWidth - borderThickness * 2, ActualHeight - borderThickness * 2);
            // The radius is capped at half of the inner rectangle's shorter side. For example, a
            // 100×12 element gives an inner 92×4 rectangle and a radius of min(4, 2) = 2.
            double adjustedCornerRadius = Math.Min(InnerCornerRadius, Math.Min(innerRect.Width, innerRect.Height) / 2);
            var innerCutout = new RectangleGeometry(innerRect, adjustedCornerRadius, adjustedCornerRadius);

            // Exclude keeps the outer area minus the rounded cutout, which leaves a ring with
            // square outer corners and rounded inner corners.
            var borderGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, outerRect, innerCutout);
            drawingContext.DrawGeometry(Fill, null, borderGeometry);
        }
    }
}
