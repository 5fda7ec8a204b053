using System;
using System.Windows.Forms;

namespace TaskbarDockUI.Controls
{
    /// <summary>
    /// A menu item that raises RightClick, instead of Click, when the right mouse button is
    /// released on it.
    /// </summary>
    public class ToolStripMenuItem_RClickable : ToolStripMenuItem
    {
        MouseButtons PressedButton = MouseButtons.None;

        public event EventHandler RightClick;

        public ToolStripMenuItem_RClickable(string text, System.Drawing.Image image, EventHandler onClick)
            : base(text, image, onClick)
        {
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            PressedButton = e.Button;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right && RightClick != null) RightClick(this, EventArgs.Empty);
        }

        protected override void OnClick(EventArgs e)
        {
            // A press of the right button raises RightClick on its release, never Click.
            bool IsRightPress = PressedButton == MouseButtons.Right;
            PressedButton = MouseButtons.None;
            if (!IsRightPress) base.OnClick(e);
        }
    }
}
