// Stand-in for the host taskbar program (namespace TaskbarDock): its taskbar and shell
// integration, settings, labels and window messages. The host is not rebuilt here: these
// members do nothing or give neutral values, except the plain data a host fills in
// (TaskbarList.Items, a TaskbarItem's title and links, Settings) and pinning, which keeps
// TaskbarList.Items and the pinned folder the way the taskbar does.
using System;
using System.Collections.Generic;

namespace TaskbarDock
{
    public static class ShellIntegrationInterface
    {
        public delegate void ItemChangedHandler(TaskbarItem Item);

        public static IntPtr ListenerHandle = IntPtr.Zero;

        public static void SendCommunication(int Message, IntPtr WParam, IntPtr LParam)
        {
        }

        public class TaskbarItem
        {
            public delegate void StatNotifyHandler(int EventType, int EventSubType);
            public delegate void HotkeyChordLaunchedHandler(string TaskbarIconTitle, int BinIconIndex);

            public event ItemChangedHandler IsMouseoverChanged;
            public event ItemChangedHandler OverlayIconChanged;
            public event StatNotifyHandler StatNotifyEvent;
            public event HotkeyChordLaunchedHandler HotkeyChordLaunched;

            public string Title;
            public string PinnedLinkPath;
            public int CommunicationToken;
            public bool IsMouseover;
            public bool IsRunning;
            public System.Drawing.Rectangle Bounds;
            public List<string> BinnedLinks = new List<string>();
            public List<IntPtr> ChildWindows = new List<IntPtr>();

            public TaskbarItem(string Title, string PinnedLinkPath)
            {
                this.Title = Title;
                this.PinnedLinkPath = PinnedLinkPath;
            }

            public string BinFolder
            {
                get { return System.IO.Path.Combine(Constants.Directories.PinnedLinksFolders.BinnedApps, Title); }
            }

            public string GetLink()
            {
                return "";
            }

            public List<IntPtr> RetrieveAssociatedWindowHandles(string LinkPath)
            {
                return new List<IntPtr>();
            }

            public System.Drawing.Bitmap LocateOverlayIcon(string LinkPath)
            {
                return null;
            }

            public void TriggerAeroPeek()
            {
            }

            public bool TriggerJumplist()
            {
                return false;
            }
        }

        public static class TaskbarList
        {
            public static List<TaskbarItem> Items = new List<TaskbarItem>();

            public static TaskbarItem FindItem(string Title)
            {
                return Items.Find(i => string.Equals(i.Title, Title, StringComparison.OrdinalIgnoreCase));
            }
        }

        public static class Taskbar
        {
            public static bool Dragging = false;
            public static string DraggingItem = "";
            public static System.Windows.Forms.DockStyle Edge = System.Windows.Forms.DockStyle.Bottom;

            public static void Activate()
            {
            }

            public static void BringToForeground()
            {
            }

            public static void Redraw()
            {
            }

            // Pins as Windows does: a copy of the link in the pinned folder and a laid-out button
            // right of the last one.
            public static bool PinToTaskbar(string LinkPath)
            {
                if (!System.IO.File.Exists(LinkPath)) return false;

                string PinnedFolder = Constants.Directories.PinnedLinksFolders.TaskbarPinnedApps;
                System.IO.Directory.CreateDirectory(PinnedFolder);
                string PinnedLink = System.IO.Path.Combine(PinnedFolder, System.IO.Path.GetFileName(LinkPath));
                System.IO.File.Copy(LinkPath, PinnedLink, true);

                System.Drawing.Rectangle Last = TaskbarList.Items.Count > 0 ? TaskbarList.Items[TaskbarList.Items.Count - 1].Bounds : System.Drawing.Rectangle.Empty;
                TaskbarItem Item = new TaskbarItem(System.IO.Path.GetFileNameWithoutExtension(LinkPath), PinnedLink);
                Item.Bounds = new System.Drawing.Rectangle(Last.Right, Last.Top, 40, 40);
                TaskbarList.Items.Add(Item);
                return true;
            }

            public static void UnPinFromTaskbar(string LinkPath)
            {
                TaskbarList.Items.RemoveAll(i => string.Equals(i.PinnedLinkPath, LinkPath, StringComparison.OrdinalIgnoreCase));

                string PinnedFolder = System.IO.Path.GetFullPath(Constants.Directories.PinnedLinksFolders.TaskbarPinnedApps);
                if (System.IO.File.Exists(LinkPath) && string.Equals(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(LinkPath)), PinnedFolder, StringComparison.OrdinalIgnoreCase))
                    System.IO.File.Delete(LinkPath);
            }
        }

        public static class AeroPeek
        {
            public static bool Visible = false;

            public static void EnableCustomAeroPeek(List<IntPtr> WindowsToHide)
            {
            }

            public static void DisableCustomAeroPeek()
            {
            }
        }

        public static class JumpList
        {
            public delegate void JumplistOverrideCallback(IntPtr Action, IntPtr Param);

            public static JumplistOverrideCallback JumplistOverrideItemClicked = null;
            public static IntPtr Handle = IntPtr.Zero;
        }
    }

    public static class AppIntegrationInterface
    {
        public static List<IntPtr> GetPinnedItemRunningWindows(string Title, List<IntPtr> ChildWindows)
        {
            return new List<IntPtr>();
        }

        public static string GetPinnedLinkID(string Title)
        {
            return "";
        }

        public static void SuspendShortcutBinning(string LinkPath)
        {
        }

        public static void ResumeShortcutBinning(string LinkPath)
        {
        }
    }

    public static class Settings
    {
        public enum LabelsModeSetting
        {
            Off,
            On
        }

        public class StatusData
        {
            public int NBinClicks, NBinsOpened, NBinsOpened_OpenForMinTime, NBinsOpened_HoverForMinTime,
                NBinsOpened_ResultMouseover, NBinsOpened_ResultClick;
            public uint TAnyBinOpen, TAnyBinOpen_OpenForMinTime, TAnyBinOpen_HoverForMinTime,
                TAnyBinOpen_ResultMouseover, TAnyBinOpen_ResultClick, TMouseInBin, TMouseInBin_HoverForMinTime,
                TMouseInBin_ResultClick;
        }

        public static class Tips
        {
            public static bool ChangePrimaryIconWarning { get; set; }
        }

        public static bool LockBins = false;
        public static bool FilterAeroPeek = true;
        public static bool AeroPeekAbovePopupEnabled_ConsiderDWM = false;
        public static bool InstantAeroPeek = false;
        public static bool UseJumpListsInBins = false;
        public static bool HilightPrimaryIcon = true;
        public static LabelsModeSetting LabelsMode = LabelsModeSetting.On;
        public static StatusData TodaysData = new StatusData();
    }

    public static class Tooltips
    {
        public static void SetLabel(string Label, System.Drawing.Rectangle Bounds, bool Visible)
        {
        }
    }

    public static class NativeMethods
    {
        public static object GetDataObject(string Path)
        {
            return null;
        }
    }

    public static class NotificationMessages
    {
        public static class PopupsAndSettings
        {
            public static readonly int BinnedLinkOrderChanged = RenvaVex.Common.Win32.RegisterWindowMessage("TaskbarDock::BinnedLinkOrderChanged");
            public static readonly int SetPopup = RenvaVex.Common.Win32.RegisterWindowMessage("TaskbarDock::SetPopup");
        }
    }

    public static class RequestMessages
    {
        public static class Taskbar
        {
            public static readonly int SetBlockPainting = RenvaVex.Common.Win32.RegisterWindowMessage("TaskbarDock::SetBlockPainting");
        }
    }
}
