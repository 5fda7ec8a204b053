// Stand-in for the host program's constants (namespace TaskbarDock.Constants): its registry key
// and the folders it keeps links in, all under its own folder in the user's application data,
// so that nothing is written into Windows' own pinned-links folder.
using System;
using System.IO;

namespace TaskbarDock.Constants
{
    public static class Registry
    {
        public const string AppIntegrationData = @"Software\TaskbarDock\AppIntegration";

        public static class IPC
        {
            public const string TaskbarDraggingItem = "TaskbarDraggingItem";
        }
    }

    public static class Directories
    {
        static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        public static readonly string BinnyAppData = Path.Combine(AppData, "TaskbarDock");
        public static readonly string TemporaryDragLinks = Path.Combine(BinnyAppData, "TemporaryDragLinks");

        public static class PinnedLinksFolders
        {
            public static readonly string BinnedApps = Path.Combine(BinnyAppData, "BinnedApps");
            public static readonly string WindowsPinnedLinksFolder = Path.Combine(BinnyAppData, "User Pinned");
            public static readonly string TaskbarPinnedApps = Path.Combine(WindowsPinnedLinksFolder, "TaskBar");
        }
    }
}
