using System;
using System.Windows.Forms;

namespace TaskbarDockUI.Controls
{
    /// <summary>
    /// A menu item that raises RightClick, instead of Click, when it is chosen with the right
    /// mouse button.
    /// </summary>
    public class ToolStripMenuItem_RClickable : ToolStripMenuItem
    {
        MouseButtons LastMouseUpButton = MouseButtons.None;

        public event EventHandler RightClick;

        public ToolStripMenuItem_RClickable(string text, System.Drawing.Image image, EventHandler onClick)
            : base(text, image, onClick)
        {
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            LastMouseUpButton = e.Button;
            base.OnMouseUp(e);
        }

        protected override void OnClick(EventArgs e)
        {
            bool IsRightClick = LastMouseUpButton == MouseButtons.Right;
            LastMouseUpButton = MouseButtons.None;
            if (!IsRightClick) base.OnClick(e);
            else if (RightClick != null) RightClick(this, e);
        }
    }
}
