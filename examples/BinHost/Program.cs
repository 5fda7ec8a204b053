using System;
using System.IO;
using System.Windows.Threading;
using TaskbarDock.API;
using TaskbarDockUI.Controls;
using TaskbarItem = TaskbarDock.ShellIntegrationInterface.TaskbarItem;
using TaskbarList = TaskbarDock.ShellIntegrationInterface.TaskbarList;

namespace BinHost
{
    /// <summary>
    /// Does the host program's part for one bin: BinHost "bin title" [pinned link path].
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: BinHost \"bin title\" [pinned link path]");
                return 1;
            }

            TaskbarItem Item = new TaskbarItem(args[0], args.Length > 1 ? args[1] : "");
            TaskbarList.Items.Add(Item);
            if (!Directory.Exists(Item.BinFolder))
                Directory.CreateDirectory(Item.BinFolder);

            FolderFlyout Flyout = FolderFlyout.Create(Item, Item.BinFolder);
            IFlyout ExternalInterface = Flyout;

            // The bin asks for its size; it is placed centred just above the bottom middle of the
            // primary screen's work area.
            Flyout.SizeChangeRequest += (IFlyout Requester, System.Drawing.Size Size) =>
            {
                System.Drawing.Rectangle WorkArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                Requester.Bounds = new System.Drawing.Rectangle(
                    WorkArea.Left + (WorkArea.Width - Size.Width) / 2, WorkArea.Bottom - Size.Height, Size.Width, Size.Height);
            };
            Flyout.Closed += (d, e) => Dispatcher.CurrentDispatcher.InvokeShutdown();

            ((IFlyoutInitalizable)Flyout).PopupInitalize();
            ExternalInterface.Visible = true;
            ExternalInterface.Opacity = 1;
            // The window is shown by the dispatcher, so it is activated once it runs.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(ExternalInterface.Activate));

            Dispatcher.Run();
            return 0;
        }
    }
}
