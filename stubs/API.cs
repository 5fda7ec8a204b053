// Stand-in for the host program's flyout API (namespace TaskbarDock.API): the interfaces a bin
// implements for its host, and the host's window helpers. GetWindowHandle hands on to WPF;
// FixWindowStyles gives the flyout the taskbar as its owner and CloseAllFlyouts hides the calling
// thread's flyouts, as the host does; the other helpers belong to the host and do nothing here.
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

        // The taskbar owns the flyout's window, so a window under the pointer can be traced up to it.
        public static void FixWindowStyles(Window Window)
        {
            IntPtr Taskbar = RenvaVex.Common.Win32.FindWindow_NoName("Shell_TrayWnd", IntPtr.Zero);
            if (Taskbar != IntPtr.Zero)
                RenvaVex.Common.Win32.SetWindowLong(GetWindowHandle(Window), unchecked((uint)RenvaVex.Common.Win32.GWL_HWNDPARENT), (uint)(int)Taskbar);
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

        // Hides every flyout window of the calling thread.
        public static void CloseAllFlyouts()
        {
            foreach (PresentationSource Source in PresentationSource.CurrentSources)
            {
                if (!Source.CheckAccess()) continue;
                IFlyout Flyout = Source.RootVisual as IFlyout;
                if (Flyout != null) Flyout.Visible = false;
            }
        }
    }
}
