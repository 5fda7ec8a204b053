// Stand-in for the host program's helpers (namespace TaskbarDock): logging, DPI figures, timers,
// list and bitmap helpers, DWM and the dragged file's path. Each hands on to the .NET Framework
// or Windows, which do the work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace TaskbarDock
{
    public static class TraceLog
    {
        public static void WriteLine(string Message)
        {
            System.Diagnostics.Trace.WriteLine(Message);
        }
    }

    public static class Error
    {
        public static void Log(string Message)
        {
            System.Diagnostics.Trace.TraceError(Message);
        }

        public static void Log(string Message, Exception Ex)
        {
            System.Diagnostics.Trace.TraceError(Message + ": " + Ex);
        }
    }

    public static class DWM
    {
        [DllImport("dwmapi.dll", PreserveSig = false)]
        static extern bool DwmIsCompositionEnabled();

        public static bool IsCompositionEnabled
        {
            get
            {
                try
                {
                    return DwmIsCompositionEnabled();
                }
                catch
                {
                    return false;
                }
            }
        }
    }

    public static class DragDropUtils
    {
        public static string GetDataObject(IDataObject Data)
        {
            if (Data == null || !Data.GetDataPresent(DataFormats.FileDrop)) return "";
            string[] Files = Data.GetData(DataFormats.FileDrop) as string[];
            if (Files == null || Files.Length == 0) return "";
            return Files[0];
        }

        public static string GetDataObject(IDataObject Data, bool AllowLinks)
        {
            return GetDataObject(Data);
        }
    }

    public static class Utils
    {
        static double _Dpi = 0;
        static double Dpi
        {
            get
            {
                if (_Dpi == 0)
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                        _Dpi = g.DpiX;
                return _Dpi;
            }
        }

        public static double CounteractDPI(double Value)
        {
            return Value * 96 / Dpi;
        }

        public static Point CounteractDPI(Point Value)
        {
            return new Point(CounteractDPI(Value.X), CounteractDPI(Value.Y));
        }

        public static System.Drawing.Rectangle CounteractDPI(System.Drawing.Rectangle Value)
        {
            return new System.Drawing.Rectangle(CounteractDPIRound(Value.X), CounteractDPIRound(Value.Y), CounteractDPIRound(Value.Width), CounteractDPIRound(Value.Height));
        }

        /// <summary>
        /// Keeps the window's layout on whole device pixels at any system DPI.
        /// </summary>
        public static void CounteractDPI(Window Window)
        {
            Window.UseLayoutRounding = true;
        }

        public static int CounteractDPIRound(double Value)
        {
            return (int)Math.Round(CounteractDPI(Value));
        }

        public static double OvercompensateDPI(double Value)
        {
            return Value * Dpi / 96;
        }

        public static int OvercompensateDPIRound(double Value)
        {
            return (int)Math.Round(OvercompensateDPI(Value));
        }

        public static void QuickTimer(int Milliseconds, Action Action)
        {
            System.Windows.Threading.DispatcherTimer Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Interval = TimeSpan.FromMilliseconds(Milliseconds);
            Timer.Tick += (d, e) =>
            {
                Timer.Stop();
                Action();
            };
            Timer.Start();
        }

        public static bool ListsContainsCaseInsensitive<T>(List<T> List, T Value)
        {
            return List.Exists(i => string.Equals(i.ToString(), Value.ToString(), StringComparison.OrdinalIgnoreCase));
        }

        public static void ListsRemoveCaseInsensitive<T>(List<T> List, T Value)
        {
            List.RemoveAll(i => string.Equals(i.ToString(), Value.ToString(), StringComparison.OrdinalIgnoreCase));
        }

        public static string GetLocalizedNameOfLink(string LinkPath)
        {
            return Path.GetFileName(LinkPath);
        }

        public static BitmapSource ConvertBitmapToImageSource(System.Drawing.Bitmap Bitmap)
        {
            if (Bitmap == null) return null;
            using (MemoryStream Stream = new MemoryStream())
            {
                Bitmap.Save(Stream, System.Drawing.Imaging.ImageFormat.Png);
                Stream.Position = 0;
                BitmapFrame Frame = BitmapFrame.Create(Stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                Frame.Freeze();
                return Frame;
            }
        }

        public static System.Drawing.Bitmap ConvertImageSourceToBitmap(BitmapSource Source)
        {
            if (Source == null) return null;
            PngBitmapEncoder Encoder = new PngBitmapEncoder();
            Encoder.Frames.Add(BitmapFrame.Create(Source));
            using (MemoryStream Stream = new MemoryStream())
            {
                Encoder.Save(Stream);
                Stream.Position = 0;
                using (System.Drawing.Bitmap Decoded = new System.Drawing.Bitmap(Stream))
                    return new System.Drawing.Bitmap(Decoded);
            }
        }
    }
}
