using System;
using System.Windows;
using System.Windows.Media;

namespace TaskbarDockUI.Controls
{
    /// <summary>
    /// The hidden window that takes drops over the larger area a flyout gives it during a drag.
    /// </summary>
    public class DragExtender : Window
    {
        public DragExtender()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            // Fully transparent pixels take no mouse input, so the background is almost transparent.
            Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
            AllowDrop = true;
            ShowInTaskbar = false;
            ShowActivated = false;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.Manual;
        }
    }
}
