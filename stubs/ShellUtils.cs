// Stand-in for the host program's shell helpers (namespace TaskbarDock.ShellUtils). A file's icon
// comes from Windows through System.Drawing; reading a link's target and the shell's own context
// menu belong to the host's shell code and give empty values or do nothing here.
using System;

namespace TaskbarDock.ShellUtils
{
    public class Link
    {
        public string TargetPath = "";
        public string TargetPathResolved = "";
        public string TargetArguments = "";
        public string TargetModelID = "";
    }

    public static class LinkUtils
    {
        public static Link LoadLink(string LinkPath)
        {
            return new Link();
        }
    }

    public static class ShellUtils
    {
        public static System.Drawing.Bitmap LoadIconOfFile(string FilePath, IntPtr Owner, int Size)
        {
            if (string.IsNullOrEmpty(FilePath) || !System.IO.File.Exists(FilePath)) return null;
            using (System.Drawing.Icon Icon = System.Drawing.Icon.ExtractAssociatedIcon(FilePath))
            using (System.Drawing.Bitmap Bitmap = Icon.ToBitmap())
                return new System.Drawing.Bitmap(Bitmap, Size, Size);
        }

        public static void DoShellContextMenu(string FilePath, IntPtr Owner, System.Drawing.Point Position, uint Params)
        {
        }
    }
}
