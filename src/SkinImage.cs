using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TaskbarDockUI.Controls
{
    /// <summary>
    /// A skinned button: raises Click for a left press and release on it, MiddleClick and
    /// RightClick for a middle or right release on it, and, with EnableDragDetection, DragBegin
    /// once the pointer moves past the system drag distance with the left button held; that press
    /// then gives no Click. The skin art is missing: MouseOver and Selected show as a plain
    /// translucent highlight behind the content.
    /// </summary>
    public class SkinImage : ContentControl
    {
        // Fully transparent pixels of a transparent window take no mouse input, so the button's
        // own area is drawn almost transparent.
        static readonly Brush HitBrush = Freeze(new SolidColorBrush(Color.FromArgb(1, 255, 255, 255)));
        static readonly Brush SelectedBrush = Freeze(new SolidColorBrush(Color.FromArgb(48, 255, 255, 255)));
        static readonly Brush MouseOverBrush = Freeze(new SolidColorBrush(Color.FromArgb(96, 255, 255, 255)));

        bool _Selected = false;
        bool _MouseOver = false;
        bool LeftPressed = false;
        Point LeftPressPoint;

        public event EventHandler Click;
        public event EventHandler RightClick;
        public event EventHandler MiddleClick;
        public event EventHandler DragBegin;

        public SkinImage(string SkinName)
        {
        }

        public bool EnableDragDetection { get; set; }

        public bool Selected
        {
            get { return _Selected; }
            set
            {
                if (_Selected == value) return;
                _Selected = value;
                InvalidateVisual();
            }
        }

        public bool MouseOver
        {
            get { return _MouseOver; }
            set
            {
                if (_MouseOver == value) return;
                _MouseOver = value;
                InvalidateVisual();
            }
        }

        static Brush Freeze(Brush Brush)
        {
            Brush.Freeze();
            return Brush;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Brush Fill = MouseOver ? MouseOverBrush : Selected ? SelectedBrush : HitBrush;
            drawingContext.DrawRectangle(Fill, null, new Rect(RenderSize));
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            MouseOver = true;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            MouseOver = false;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            LeftPressed = true;
            LeftPressPoint = e.GetPosition(this);
            CaptureMouse();
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!LeftPressed || !EnableDragDetection || e.LeftButton != MouseButtonState.Pressed) return;

            Vector Moved = e.GetPosition(this) - LeftPressPoint;
            if (Math.Abs(Moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(Moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;

            LeftPressed = false;
            ReleaseMouseCapture();
            if (DragBegin != null) DragBegin(this, EventArgs.Empty);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            bool WasPressed = LeftPressed;
            LeftPressed = false;
            ReleaseMouseCapture();
            base.OnMouseLeftButtonUp(e);

            if (WasPressed && new Rect(RenderSize).Contains(e.GetPosition(this)) && Click != null) Click(this, EventArgs.Empty);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == MouseButton.Middle && MiddleClick != null) MiddleClick(this, EventArgs.Empty);
            else if (e.ChangedButton == MouseButton.Right && RightClick != null) RightClick(this, EventArgs.Empty);
        }
    }
}
