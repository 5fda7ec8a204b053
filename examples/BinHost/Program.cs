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
    /// Does the host program's part for one bin: BinHost "pinned link path". The bin's title is
    /// the link's file name without its extension, so the link's copy in the bin is its primary icon.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("Usage: BinHost \"pinned link path\" (an existing .lnk, .url or .website file)");
                return 1;
            }

            TaskbarItem Item = new TaskbarItem(Path.GetFileNameWithoutExtension(args[0]), args[0]);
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

            Dispatcher BinDispatcher = Dispatcher.CurrentDispatcher;
            Action Show = () =>
            {
                // The host shows a bin only for a pinned item. "Make primary icon of Bin" unpins
                // this item and moves the bin to the newly pinned one, so its link is printed.
                if (!TaskbarList.Items.Contains(Item))
                {
                    Console.WriteLine("The bin's item was unpinned; start BinHost with its new pinned link to show the bin:");
                    foreach (TaskbarItem Pinned in TaskbarList.Items)
                        Console.WriteLine(Pinned.PinnedLinkPath);
                    return;
                }

                // As the host does before each show: clears the highlight, reloads a folder marked
                // for reloading and puts the primary icon back when it is missing.
                ((IFlyoutInitalizable)Flyout).PopupInitalize();
                ExternalInterface.Visible = true;
                ExternalInterface.Opacity = 1;
                // The window is shown by the dispatcher, so it is activated once it runs.
                BinDispatcher.BeginInvoke(new Action(ExternalInterface.Activate));
            };

            Show();

            // Each line read (Enter) shows the bin again, as hovering the host's button does; the
            // end of the input ends the dispatcher.
            System.Threading.Thread ConsoleReader = new System.Threading.Thread(() =>
            {
                while (Console.ReadLine() != null)
                    BinDispatcher.BeginInvoke(Show);
                BinDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            });
            ConsoleReader.IsBackground = true;
            ConsoleReader.Start();

            Dispatcher.Run();
            return 0;
        }
    }
}
