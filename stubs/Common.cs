// Stand-in for the maker's common library (namespace RenvaVex.Common): the Windows functions it
// wraps, its registry and icon helpers, which hand on to Windows and the .NET Framework, and its
// skin loader, which has no skin art here and gives an empty set.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RenvaVex.Common
{
    public static class Win32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct Point
        {
            public int x;
            public int y;
        }

        public enum ShowWindowStyles
        {
            SW_SHOWNOACTIVATE = 4
        }

        public static readonly IntPtr HWND_BROADCAST = (IntPtr)0xFFFF;
        public static readonly IntPtr HWND_TOP = IntPtr.Zero;

        public const int WM_GETICON = 0x007F;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_RESTORE = 0xF120;
        public const int ICON_SMALL2 = 2;
        public const int GCL_HICONSM = -34;
        public const int GWL_HWNDPARENT = -8;

        public const uint SPI_GETFOREGROUNDLOCKTIMEOUT = 0x2000;
        public const uint SPI_SETFOREGROUNDLOCKTIMEOUT = 0x2001;
        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow_NoName(string ClassName, IntPtr WindowName);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        public static IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam)
        {
            return SendMessage(hWnd, Msg, (IntPtr)wParam, lParam);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string Name);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool AltTab);

        [DllImport("user32.dll")]
        public static extern bool SystemParametersInfo(uint Action, uint Param, ref uint vParam, uint WinIni);

        [DllImport("user32.dll")]
        public static extern bool SystemParametersInfo(uint Action, uint Param, IntPtr vParam, uint WinIni);

        [DllImport("user32.dll")]
        public static extern uint SetWindowLong(IntPtr hWnd, uint Index, uint NewLong);

        [DllImport("user32.dll")]
        public static extern uint GetWindowLong(IntPtr hWnd, uint Index);

        [DllImport("user32.dll")]
        public static extern int GetClassLong(IntPtr hWnd, int Index);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool SetProp(IntPtr hWnd, string Name, IntPtr Data);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr RemoveProp(IntPtr hWnd, string Name);

        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(ref Point Point);

        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(Point Point);

        [DllImport("user32.dll")]
        public static extern IntPtr GetAncestor(IntPtr hWnd, uint Flags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Unicode)]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder Text, int MaxCount);

        [DllImport("user32.dll")]
        static extern int GetWindowTextLength(IntPtr hWnd);

        public static string GetWindowText(IntPtr hWnd)
        {
            StringBuilder Text = new StringBuilder(GetWindowTextLength(hWnd) + 1);
            GetWindowText(hWnd, Text, Text.Capacity);
            return Text.ToString();
        }

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr InsertAfter, int X, int Y, int Width, int Height, uint Flags);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int Command);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern ushort GlobalAddAtom(string Name);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern ushort GlobalFindAtom(string Name);

        [DllImport("kernel32.dll")]
        static extern ushort GlobalDeleteAtom(ushort Atom);

        /// <summary>
        /// Deletes the named global atom however often it was added.
        /// </summary>
        public static void GlobalKillAtom(string Name)
        {
            ushort Atom;
            while ((Atom = GlobalFindAtom(Name)) != 0)
                if (GlobalDeleteAtom(Atom) != 0) break;
        }

        public static void DeleteToRecycleBin(string Path)
        {
            if (System.IO.Directory.Exists(Path))
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(Path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
            else
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(Path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
        }
    }

    public static class RegistryUtils
    {
        public static string LoadCU(string Key, string Name)
        {
            using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Key))
            {
                object Value = k == null ? null : k.GetValue(Name);
                return Value == null ? "" : Value.ToString();
            }
        }

        public static void SaveCU(string Key, string Name, object Value)
        {
            using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key))
                k.SetValue(Name, Value);
        }

        public static void DeleteValueCU(string Key, string Name)
        {
            using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Key, true))
                if (k != null) k.DeleteValue(Name, false);
        }
    }
}

namespace RenvaVex.Common.GraphicsUtils
{
    public static class GraphicsHelp
    {
        public static System.Drawing.Bitmap GetImageFromHIcon(IntPtr IconHandle)
        {
            return System.Drawing.Icon.FromHandle(IconHandle).ToBitmap();
        }
    }
}

namespace RenvaVex.Common.Skinning
{
    public class SkinBitmapSet
    {
    }

    public static class SkinFactory
    {
        public static SkinBitmapSet LoadSkinBitmapSet(string SkinName)
        {
            return new SkinBitmapSet();
        }
    }
}
