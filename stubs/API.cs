// Stand-in for the host program's flyout API (namespace TaskbarDock.API): the interfaces a bin
// implements for its host, and the host's window helpers. GetWindowHandle hands on to WPF; the
// other helpers belong to the host and do nothing here.
using System;
using System.Windows;

namespace TaskbarDock.API
{
    public delegate void FlyoutSizeChangeRequest(IFlyout Flyout, System.Drawing.Size RequestedSize);
    public delegate void IsActiveUpdatedHandler(IFlyout Flyout);

    public interface IFlyout
    {
        System.Drawing.Size RequestedSize { get; }
        IntPtr WindowHandle { get; }
        System.Drawing.Rectangle Bounds { get; set; }
        double Opacity { get; set; }
        bool Visible { get; set; }
        bool IsActive { get; }
        void Close();
        void Activate();
        void BringToForeground();
    }

    public interface IFlyoutInitalizable
    {
        void PopupInitalize();
        void PopupUninitalize();
    }
}

namespace TaskbarDock.API.FlyoutServices
{
    public static class Wrappers
    {
        public static IntPtr GetWindowHandle(Window Window)
        {
            return new System.Windows.Interop.WindowInteropHelper(Window).Handle;
        }

        public static void FixWindowStyles(Window Window)
        {
        }

        public static void BringToForeground(Window Window)
        {
        }

        public static void SetNoActivateStyle(Window Window, bool NoActivate)
        {
        }

        public static void DismissAeroPeek()
        {
        }

        public static void CloseAllFlyouts()
        {
        }
    }
}
