/*
 * Draws a cyan outline and four 8-pixel corner thumbs over an element so the user can resize it by
 * dragging. The constructor builds the thumbs and exposes them as visual children through the
 * collection. Each thumb's DragStarted calls the supplied callback, and its DragDelta passes the
 * drag offsets and two corner flags to ResizeElement. ResizeElement reads the element's Canvas
 * position and size, keeps both sides at least 20, moves the left or top edge when dragging from
 * that side, and clamps to a Canvas parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;

namespace CYLARA
{
    public class DesignerAdorner : Adorner
    {
        private readonly VisualCollection visuals;
        private readonly Thumb topLeft;
        private readonly Thumb topRight;
        private readonly Thumb bottomLeft;
        private readonly Thumb bottomRight;
        private readonly Action onResizeStarted;

        public DesignerAdorner(UIElement adornedElement, Action onResizeStarted) : base(adornedElement)
        {
            // A null callback fails at construction, so the drag handlers can call it without a
            // check.
            this.onResizeStarted = onResizeStarted ?? throw new ArgumentNullException(nameof(onResizeStarted));
            visuals = new VisualCollection(this);

            topLeft = CreateThumb(Cursors.SizeNWSE);
            topRight = CreateThumb(Cursors.SizeNESW);
            bottomLeft = CreateThumb(Cursors.SizeNESW);
            bottomRight = CreateThumb(Cursors.SizeNWSE);

            visuals.Add(topLeft);
            visuals.Add(topRight);
            visuals.Add(bottomLeft);
            visuals.Add(bottomRight);

            // The callback runs once when a drag begins, before that drag's first DragDelta
            // reaches ResizeElement.
            topLeft.DragStarted += (_, _) => this.onResizeStarted();
            topRight.DragStarted += (_, _) => this.onResizeStarted();
            bottomLeft.DragStarted += (_, _) => this.onResizeStarted();
            bottomRight.DragStarted += (_, _) => this.onResizeStarted();

            topLeft.DragDelta += TopLeft_DragDelta;
            topRight.DragDelta += TopRight_DragDelta;
            bottomLeft.DragDelta += BottomLeft_DragDelta;
            bottomRight.DragDelta += BottomRight_DragDelta;
        }

        private Thumb CreateThumb(Cursor cursor)
        {
            var thumb = new Thumb
            {
                Width = 8,
                Height = 8,
                Cursor = cursor,
                Background = new SolidColorBrush(Color.FromRgb(0x00, 0xE5, 0xFF))
            };
            return thumb;
        }

        protected override int VisualChildrenCount => visuals.Count;
        protected override Visual GetVisualChild(int index) => visuals[index];

        protected override Size ArrangeOverride(Size finalSize)
        {
            double thumbSize = 8;
            double halfThumb = thumbSize / 2;

            // Each thumb is centred on a corner. For a width of 100, the top-right thumb spans x
            // 96 to 104.
            topLeft.Arrange(new Rect(-halfThumb, -halfThumb, thumbSize, thumbSize));
            topRight.Arrange(new Rect(finalSize.Width - halfThumb, -halfThumb, thumbSize, thumbSize));
            bottomLeft.Arrange(new Rect(-halfThumb, finalSize.Height - halfThumb, thumbSize, thumbSize));
            bottomRight.Arrange(new Rect(finalSize.Width - halfThumb, finalSize.Height - halfThumb, thumbSize, thumbSize));

            return finalSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            var element = AdornedElement;
            // The outline follows the element's RenderSize, not the arranged size passed to
            // ArrangeOverride.
            Rect rect = new Rect(element.RenderSize);
            dc.DrawRectangle(null, new Pen(new SolidColorBrush(Color.FromRgb(0x00, 0xE5, 0xFF)), 1.5), rect);
        }

        /// <summary>
        /// The cast throws if the adorned element is not a FrameworkElement.
        /// </summary>
        private FrameworkElement FE => (FrameworkElement)AdornedElement;

        /// <summary>
        /// The flags say which edges move: false, false grows right and down; true, true grows left
        /// and up.
        /// </summary>
        private void BottomRight_DragDelta(object sender, DragDeltaEventArgs e) => ResizeElement(e.HorizontalChange, e.VerticalChange, false, false);
        private void BottomLeft_DragDelta(object sender, DragDeltaEventArgs e) => ResizeElement(e.HorizontalChange, e.VerticalChange, true, false);
        private void TopRight_DragDelta(object sender, DragDeltaEventArgs e) => ResizeElement(e.HorizontalChange, e.VerticalChange, false, true);
        private void TopLeft_DragDelta(object sender, DragDeltaEventArgs e) => ResizeElement(e.HorizontalChange, e.VerticalChange, true, true);

        private void ResizeElement(double horizontalChange, double verticalChange, bool fromLeft, bool fromTop)
        {
            var fe = FE;

            // Current position
            double left = Canvas.GetLeft(fe);
            double top = Canvas.GetTop(fe);
            // An unset Canvas.Left or Canvas.Top reads as NaN and is treated as 0.
            if (double.IsNaN(left)) left = 0;
            if (double.IsNaN(top)) top = 0;

            // Current size
            double width = double.IsNaN(fe.Width) ? fe.ActualWidth : fe.Width;
            double height = double.IsNaN(fe.Height) ? fe.ActualHeight : fe.Height;

            // Ensure minimum size
            width = Math.Max(20, width);
            height = Math.Max(20, height);

            // New size
            double newWidth = Math.Max(20, width + (fromLeft ? -horizontalChange : horizontalChange));
            double newHeight = Math.Max(20, height + (fromTop ? -verticalChange : verticalChange));

            // Adjust position if resizing from left or top
            if (fromLeft) left += width - newWidth;
            if (fromTop) top += height - newHeight;

            // Keep within parent bounds if possible
            var parent = fe.Parent as Canvas;
            if (parent != null)
            {
                // When the edge passes the parent's origin, the overshoot comes off the size. For
                // example, left -10 with width 130 becomes left 0 with width 120.
                if (left < 0) { newWidth = Math.Max(20, newWidth + left); left = 0; }
                if (top < 0) { newHeight = Math.Max(20, newHeight + top); top = 0; }
                // A parent with zero ActualWidth has not been laid out, so no clamp applies. The
                // clamp never goes below 20, even when that overflows the parent.
                if (parent.ActualWidth > 0) newWidth = Math.Min(newWidth, Math.Max(20, parent.ActualWidth - left));
                if (parent.ActualHeight > 0) newHeight = Math.Min(newHeight, Math.Max(20, parent.ActualHeight - top));

                // The position is written only for a Canvas parent. Otherwise only Width and
                // Height change.
                Canvas.SetLeft(fe, left);
                Canvas.SetTop(fe, top);
            }

            fe.Width = newWidth;
            fe.Height = newHeight;
        }
    }
}
