/*
 * Shows one file, folder or shortcut as a skinned button inside a folder flyout, and runs,
 * deletes, pins or opens menus for it. The constructor loads the file's shell icon, with any
 * taskbar overlay, wires mouse and skin click events, and sizes the control from the icon size
 * plus padding. Hovering starts a one-shot timer that shows a custom Aero Peek preview. Left and
 * middle click run the file, and right click picks the shell menu, a custom drop-down or a taskbar
 * jump list from settings and modifier keys. Static counters and a shared timestamp are read and
 * written by every instance and by the background threads that pin and unpin shortcuts; those
 * threads wait until a second has passed since the last pin operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO;
using TaskbarDock.Constants;
using RenvaVex.Common.Skinning;
using TaskbarDock;
using API = TaskbarDock.API;

namespace TaskbarDockUI.Controls
{
    /// <summary>
    /// A skinned image button that reports itself to the flyout through IFolderIcon. SkinButton
    /// points back at this instance, so skin events and padding are set on the control itself.
    /// </summary>
    public class IconViewItem : SkinImage, IFolderIcon
    {
        /// <summary>
        /// Milliseconds sent as the long paint-block length in SetBlockPainting messages, used as
        /// the sleep step while MakePrimaryIcon waits before unpinning, and as the delay of the
        /// fourth taskbar redraw.
        /// </summary>
        public const int BlockPaintTime_Long = 1000;
        /// <summary>
        /// Milliseconds used as the delay before a pressed icon reverts the custom peek, as the
        /// sleep step in the pin throttling loops, and as the shorter paint block sent around an
        /// unpin.
        /// </summary>
        public const int BlockPaintTime = 500;
        /// <summary>
        /// Number of custom drop-down menus currently shown. It is raised just before a menu is
        /// shown and lowered once the closed menu is seen hidden; the taskbar is reactivated
        /// afterwards only when it is back at zero, so nested or overlapping menus don't steal
        /// focus from each other.
        /// </summary>
        public static int AnyMenusOpen = 0;

        /// <summary>
        /// Returning true means the hook handled the action and the built-in behaviour is skipped;
        /// false lets the default run.
        /// </summary>
        public delegate bool IconViewItemActionHook(string AppTitle, string FileToExecute);

        /// <summary>
        /// Consulted by Execute only when AllowExecutionHook is true, so a middle click, which
        /// passes false, always bypasses it.
        /// </summary>
        public static IconViewItemActionHook ExecutionHook;
        /// <summary>
        /// CloseWindows has no built-in behaviour of its own: with no hook set, asking to close
        /// windows only dismisses the peek.
        /// </summary>
        public static IconViewItemActionHook CloseWindowsHook;

        /// <summary>
        /// Space between the icon and the button's skinned edge. Together with the outer padding it
        /// gives 6 px per side, so a 32 px icon yields a 44 px button (32 + 6 * 2).
        /// </summary>
        private static readonly int _ButtonInnerPadding = 4;
        private static readonly int _ButtonOutterPadding = 2;
        private static System.Windows.Forms.Padding _IconPadding = default(System.Windows.Forms.Padding);
        /// <summary>
        /// Guards LoadStaticImages so the shared skin set is loaded only once for all instances.
        /// </summary>
        private static bool _IconImagesLoaded = false;
        /// <summary>
        /// Skin bitmap set loaded once and shared by every instance.
        /// </summary>
        private static SkinBitmapSet _IconButtonSkin = null;

        /// <summary>
        /// Star bitmap converted once, on the first primary icon, and reused by every later primary
        /// icon.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapSource PrimaryIconStarImageSource = null;

        /// <summary>
        /// Uses a 32 px icon when no size is given.
        /// </summary>
        public IconViewItem(FolderFlyout ParentFlyout, string ParentTitle, string IconPath)
            : this(ParentFlyout, ParentTitle, IconPath, 32) { }

        /// <summary>
        /// Taskbar entry of the parent group, found by title at construction. It may be null; then
        /// no overlay icon is drawn and overlay changes are never received.
        /// </summary>
        private TaskbarDock.ShellIntegrationInterface.TaskbarItem Item;
        private SkinImage SkinButton;
        private string ParentTitle = "";
        private FolderFlyout ParentFlyout;
        /// <summary>
        /// Created on first hover and reused; each hover arms it, and its tick stops it, so it
        /// fires at most once per arming.
        /// </summary>
        private System.Windows.Forms.Timer DetectAeroPeekTimer = null;
        private string _IconPath = "";
        private readonly int _IconSize = 32;
        /// <summary>
        /// Set only for the icon whose file name without extension matches the parent title,
        /// ignoring case; it stays null on every other icon.
        /// </summary>
        public System.Windows.Controls.Image PrimaryIconStar = null;

        /// <summary>
        /// The base constructor receives the skin name, and the body assigns the path and size
        /// before anything that reads them.
        /// </summary>
        public IconViewItem(FolderFlyout ParentFlyout, string ParentTitle, string IconPath, int IconSize)
            : base(@"PopupItem\PopupItem")
        {
            this.ParentFlyout = ParentFlyout;
            this.ParentTitle = ParentTitle;
            SkinButton = this;

            // The lookup happens once; a parent taskbar entry that appears later is not picked up
            // by this instance.
            this.Item = TaskbarDock.ShellIntegrationInterface.TaskbarList.FindItem(ParentTitle);

            // Make sure the overlay icon gets updated
            if (this.Item != null)
                this.Item.OverlayIconChanged += (TaskbarDock.ShellIntegrationInterface.TaskbarItem d) =>
                {
                    // Rebuilds Content from scratch so the new overlay is composed into the icon,
                    // then forces a repaint.
                    LoadIconImage();
                    this.InvalidateVisual();
                };

            System.Windows.Controls.ContextMenu warmUpContextMenu = new ContextMenu();
            System.Windows.Controls.MenuItem warmUpMenuItem = new MenuItem();

            System.Windows.Forms.ToolStripDropDownMenu warmUpDropDownMenu = new System.Windows.Forms.ToolStripDropDownMenu();
            warmUpDropDownMenu.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Init", null, (object d, EventArgs e) => { }));

            // These must be set before LoadIconImage and SizeDesired below, which both read them.
            _IconPath = IconPath;
            _IconSize = IconSize;
            // Resets layout values; the zero width and height are replaced a few steps later by
            // the desired size.
            this.InitializeComponent();
            LoadStaticImages();
            LoadSkin();
            LoadIconImage();

            // Ignore this when rendering the first frame 
            // so it is displayed nicely animated.
            this.Opacity = 1;
            // The control starts fully transparent, so whatever shows it must raise Opacity.
            this.Opacity = 0;

            // With the default 32 px icon this gives 44 by 44: the icon plus 6 px of combined
            // padding on each side.
            Width = (this as IFolderIcon).SizeDesired.Width;
            Height = (this as IFolderIcon).SizeDesired.Height;

            this.SnapsToDevicePixels = true;
            this.Focusable = false;
            this.MouseEnter += new MouseEventHandler(IconViewItem_MouseEnter);
            this.MouseLeave += new MouseEventHandler(IconViewItem_MouseLeave);
            this.MouseDown += new MouseButtonEventHandler(IconViewItem_MouseDown);

            // Padding of 6 px (outer 2 plus inner 4) keeps the icon inside the skin, and the 2 px
            // margin separates neighbouring buttons.
            SkinButton.Padding = new Thickness(_ButtonOutterPadding + _ButtonInnerPadding);
            SkinButton.Margin = new Thickness(_ButtonOutterPadding);
            SkinButton.SnapsToDevicePixels = true;
            SkinButton.EnableDragDetection = true;
        }
        /// <summary>
        /// Puts the control at the top-left of its cell with no margin; the size set here is
        /// overwritten by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SnapsToDevicePixels = true;
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Top;
            this.Margin = new Thickness(0, 0, 0, 0);
            this.Width = 0;
            this.Height = 0;
        }
        /// <summary>
        /// Shows this icon's label only while the flyout is visible and at least 10% opaque, so
        /// hovering during a fade doesn't set it; a failure there is logged rather than thrown so
        /// the peek timer below still runs.
        /// </summary>
        private void IconViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            try { if (this.ParentFlyout.Visibility == Visibility.Visible && this.ParentFlyout.Opacity >= .1) this.ParentFlyout.SetLabel(this); }
            catch (Exception ex) { TaskbarDock.Error.Log("Error while setting label", ex); }

            // Built once per instance. Its tick first stops the timer, then shows the peek only if
            // no mouse button is held at that moment, so a press or drag in progress does not
            // bring up the preview. The taskbar item is looked up fresh on each tick.
            if (this.DetectAeroPeekTimer == null)
            {
                this.DetectAeroPeekTimer = new System.Windows.Forms.Timer();
                this.DetectAeroPeekTimer.Interval = 1;
                this.DetectAeroPeekTimer.Tick += (object d, EventArgs _) =>
                {
                    this.DetectAeroPeekTimer.Stop();

                    if (System.Windows.Forms.Control.MouseButtons == System.Windows.Forms.MouseButtons.None)
                    {
                        TaskbarDock.ShellIntegrationInterface.TaskbarItem tbi = TaskbarDock.ShellIntegrationInterface.TaskbarList.FindItem(this.ParentTitle);
                        FolderFlyout.ShowCustomAeroPeek(tbi, (this as IFolderIcon).IconPath, (this as IFolderIcon).Running);
                    }
                };
            }

            // The interval is chosen only when the timer isn't already counting, so repeated enter
            // events don't restart the countdown. It is 50 ms when the peek is already switching
            // between icons or instant peek is on, otherwise 250 ms.
            if (!this.DetectAeroPeekTimer.Enabled)
            {
                if (FolderFlyout.ChangeCustomAeroPeekQuickly)
                    this.DetectAeroPeekTimer.Interval = 50;
                else
                {
                    if (Settings.InstantAeroPeek)
                        this.DetectAeroPeekTimer.Interval = 50;
                    else
                        this.DetectAeroPeekTimer.Interval = 250;
                }
                this.DetectAeroPeekTimer.Enabled = true;
            }
        }

        /// <summary>
        /// A press hides the label, counts the click in today's statistics, cancels a pending peek
        /// and, 500 ms later, reverts any custom peek that is shown.
        /// </summary>
        void IconViewItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ParentFlyout.SetLabel(null);
            Settings.TodaysData.NBinClicks++;
            // Cancelling here keeps a peek from popping up after the click has already started an
            // action.
            if (this.DetectAeroPeekTimer != null && this.DetectAeroPeekTimer.Enabled) this.DetectAeroPeekTimer.Enabled = false;

            TaskbarDock.Utils.QuickTimer(BlockPaintTime, () =>
            {
                FolderFlyout.RevertCustomAeroPeek();
            });
        }
        /// <summary>
        /// Leaving cancels only a peek that hasn't appeared yet; a peek already shown is not
        /// reverted here.
        /// </summary>
        private void IconViewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            this.ParentFlyout.SetLabel(null);
            if (this.DetectAeroPeekTimer != null && this.DetectAeroPeekTimer.Enabled) this.DetectAeroPeekTimer.Enabled = false;
        }

        /// <summary>
        /// Ignores the constraint and always asks for the same size as SizeDesired, e.g. 44 by 44
        /// for a 32 px icon.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(_IconSize + _ButtonPaddingCombined * 2, _IconSize + _ButtonPaddingCombined * 2);
        }


        #region IFolderIcon Members

        string IFolderIcon.IconPath
        {
            get { return _IconPath; }
        }

        /// <summary>
        /// Padding on one side: inner 4 plus outer 2 gives 6.
        /// </summary>
        static int _ButtonPaddingCombined { get { return _ButtonInnerPadding + _ButtonOutterPadding; } }

        /// <summary>
        /// Runs once per process; the flag is set before the skin is loaded, so later calls return
        /// immediately.
        /// </summary>
        static void LoadStaticImages()
        {
            if (_IconImagesLoaded == true)
                return;

            _IconImagesLoaded = true;
            _IconButtonSkin = SkinFactory.LoadSkinBitmapSet(@"PopupItem\PopupItem");
            _IconPadding = new System.Windows.Forms.Padding(_ButtonInnerPadding,
                _ButtonInnerPadding, _ButtonInnerPadding, _ButtonInnerPadding);
        }
        
        
        /// <summary>
        /// Running is the button's Selected state, the highlight that marks a program with open
        /// windows.
        /// </summary>
        bool IFolderIcon.Running
        {
            get
            {
                return this.Selected;
            }
            set
            {
                // While any jump list is showing, attempts to clear Running are ignored, so the
                // icon stays highlighted until the jump list closes; setting true still goes
                // through.
                if (!value && IconViewItem.JumpListDisplaying > 0) return;

                if (this.Selected == value)
                    return;
                this.Selected = value;
            }
        }

        /// <summary>
        /// Actual rendered size truncated to whole pixels, e.g. 44.6 becomes 44.
        /// </summary>
        System.Drawing.Size IFolderIcon.SizeCurrent
        {
            get
            {
                return new System.Drawing.Size((int)this.ActualWidth, (int)this.ActualHeight);
            }
        }
        /// <summary>
        /// Same arithmetic as MeasureOverride, so the layout size and the reported size agree.
        /// </summary>
        System.Drawing.Size IFolderIcon.SizeDesired
        {
            get { return new System.Drawing.Size(_IconSize + _ButtonPaddingCombined * 2, _IconSize + _ButtonPaddingCombined * 2); }
        }

        /// <summary>
        /// The interface events forward straight to the base button's events, so handlers added
        /// through IFolderIcon fire on the same clicks as the skin handlers.
        /// </summary>
        event System.EventHandler IFolderIcon.Click
        {
            add { this.Click += value; }
            remove { this.Click -= value; }
        }
        event System.EventHandler IFolderIcon.RightClick
        {
            add { this.RightClick += value; }
            remove { this.RightClick -= value; }
        }
        event System.EventHandler IFolderIcon.DragBegin
        {
            add { this.DragBegin += value; }
            remove { this.DragBegin -= value; }
        }

        #endregion


        /// <summary>
        /// Each call adds another set of handlers rather than replacing them, so it is called only
        /// once, from the constructor.
        /// </summary>
        private void LoadSkin()
        {
            LoadStaticImages();

            SkinButton.Click += new System.EventHandler(SkinButton_Click);
            SkinButton.MiddleClick += new System.EventHandler(SkinButton_MiddleClick);
            SkinButton.RightClick += new System.EventHandler(SkinButton_RightClick);
            SkinButton.DragBegin += new System.EventHandler(SkinButton_DragBegin);
        }

        /// <summary>
        /// Middle click runs the file without consulting ExecutionHook.
        /// </summary>
        void SkinButton_MiddleClick(object sender, System.EventArgs e)
        {
            Execute(false);
        }
        /// <summary>
        /// Left click goes through ExecutionHook first, which may take over the launch.
        /// </summary>
        void SkinButton_Click(object sender, System.EventArgs e)
        {
            Execute();
        }
        void SkinButton_RightClick(object sender, System.EventArgs e)
        {
            DoRightClick();
        }
        /// <summary>
        /// Marks the peek as visible during a popup and stops it from being adjusted, then picks a
        /// menu. Without jump lists, Shift opens the shell menu and anything else the custom menu.
        /// With jump lists, Ctrl opens the shell menu, then Shift the custom menu, and otherwise
        /// the jump list is tried, falling back to the custom menu when DoJumpList returns false.
        /// With Ctrl and Shift both held, Ctrl wins.
        /// </summary>
        public void DoRightClick()
        {
            FolderFlyout.AeroPeekVisibleOnPopup = true;
            FolderFlyout.AeroPeekVisibleOnPopup_NeedsDetecting = false;
            FolderFlyout.AeroPeekAdjustingAllowed = false;

            if (!Settings.UseJumpListsInBins)
            {
                if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift) this.DoClassicContextMenu();
                else DoContextMenu();
                return;
            }
            else
            {
                if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control) this.DoClassicContextMenu();
                else if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift) DoContextMenu();
                else
                {
                    if (!this.DoJumpList()) DoContextMenu();
                    return;
                }
            }
        }

        private void SkinButton_DragBegin(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Loads the shell icon at the configured size. If the parent taskbar entry has an overlay
        /// for this path, the icon is scaled to 48 by 48 and the overlay is drawn into its
        /// bottom-right quarter. Any error while composing is swallowed and the plain icon is kept.
        /// </summary>
        private void LoadIconImage()
        {
            System.Windows.Media.Imaging.BitmapSource ib;
            using (System.Drawing.Bitmap bm = TaskbarDock.ShellUtils.ShellUtils.LoadIconOfFile(_IconPath, IntPtr.Zero, _IconSize))
            {
                System.Drawing.Bitmap bm2 = bm;
                try
                {
                    System.Drawing.Bitmap overlayIcon = null;
                    // With no parent taskbar entry there is nothing to overlay, and the plain icon
                    // is used.
                    if (this.Item != null)
                        overlayIcon = this.Item.LocateOverlayIcon(_IconPath);

                    // The overlay bitmap is held under a lock while it is drawn from.
                    if (overlayIcon != null)
                        lock (overlayIcon)
                        {
                            bm2 = new System.Drawing.Bitmap(bm, new System.Drawing.Size(48, 48));
                            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bm2))
                            {
                                // For the 48 px copy the target rectangle is (24, 24, 24, 24), so
                                // the whole overlay is scaled to fill the bottom-right quarter.
                                g.DrawImage(overlayIcon, new System.Drawing.Rectangle(bm2.Width / 2, bm2.Height / 2, bm2.Width / 2, bm2.Height / 2), 0, 0, overlayIcon.Width, overlayIcon.Height, System.Drawing.GraphicsUnit.Pixel);
                            }
                        }
                }
                catch { }

                // bm2 is either the composed 48 px copy or the original icon; only the copy is
                // disposed here, because the using block already owns the original.
                ib = TaskbarDock.Utils.ConvertBitmapToImageSource(bm2);
                if (bm2 != bm) bm2.Dispose();
            }

            // If conversion yields nothing, the previous Content is left in place.
            if (ib != null)
            {
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Margin = new Thickness(0, 0, 0, 0);
                image.Source = ib;
                image.IsHitTestVisible = false;
                image.SnapsToDevicePixels = true;

                // Name without extension, e.g. "Notepad.lnk" becomes "Notepad"; a name without an
                // extension is used as is.
                string name = new FileInfo(_IconPath).Name;
                if (new FileInfo(_IconPath).Extension != "") name = name.Replace(new FileInfo(_IconPath).Extension, "");

                bool isPrimary = false;
                // The primary icon is the one whose name equals the parent title ignoring case,
                // e.g. "Paint.lnk" inside a group titled "paint".
                if (name.ToLower() == this.ParentTitle.ToLower()) isPrimary = true;

                if (!isPrimary)
                    this.Content = image;
                else
                {
                    // A Grid stacks the icon and a Canvas holding the star. The Canvas accepts
                    // negative offsets, so the star can hang over the icon's top-left corner.
                    // Neither panel takes hit tests, so clicks reach the button.
                    Grid sp = new Grid();
                    System.Windows.Controls.Canvas inner = new System.Windows.Controls.Canvas();
                    sp.IsHitTestVisible = false;
                    inner.IsHitTestVisible = false;

                    if (PrimaryIconStarImageSource == null)
                    {
                        PrimaryIconStarImageSource = Utils.ConvertBitmapToImageSource(TaskbarDockUI.Xtensions.Bins.Properties.Resources.Star);
                    }
                    PrimaryIconStar = new System.Windows.Controls.Image();
                    PrimaryIconStar.Margin = new Thickness(0, 0, 0, 0);
                    PrimaryIconStar.Source = PrimaryIconStarImageSource;
                    PrimaryIconStar.IsHitTestVisible = false;
                    PrimaryIconStar.SnapsToDevicePixels = true;
                    PrimaryIconStar.Width = PrimaryIconStarImageSource.Width;
                    PrimaryIconStar.Height = PrimaryIconStarImageSource.Height;
                    // Initial visibility follows the highlight setting;
                    // UpdatePrimaryIconStarVisibility applies later changes.
                    PrimaryIconStar.Visibility = Settings.HilightPrimaryIcon ? Visibility.Visible : Visibility.Hidden;
                    inner.Children.Add(PrimaryIconStar);

                    // The offset is 4 minus half the star's size, so the star's centre sits 4 px
                    // inside the corner; a 16 px star is placed at -4, -4.
                    Canvas.SetTop(PrimaryIconStar, 4 + PrimaryIconStarImageSource.Width / 2 * -1);
                    Canvas.SetLeft(PrimaryIconStar, 4 + PrimaryIconStarImageSource.Height / 2 * -1);

                    sp.Children.Add(image);
                    sp.Children.Add(inner);

                    this.Content = sp;
                }
            }
        }
        /// <summary>
        /// Applies the current highlight setting to the star; icons without a star are left alone.
        /// </summary>
        public void UpdatePrimaryIconStarVisibility()
        {
            if (PrimaryIconStar != null)
                PrimaryIconStar.Visibility = Settings.HilightPrimaryIcon ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// Runs the file, letting ExecutionHook take over first.
        /// </summary>
        public void Execute()
        {
            Execute(true);
        }
        public void Execute(bool AllowExecutionHook)
        {
            Execute(AllowExecutionHook, "");
        }
        /// <summary>
        /// Dismisses any peek, lets the hook claim the launch when allowed, then starts the path
        /// through the shell with the file's own folder as working directory. Holding both Shift
        /// and Ctrl (either side) uses the "runas" verb, which asks the shell to start it elevated.
        /// Failures, including a declined elevation prompt, are swallowed.
        /// </summary>
        public void Execute(bool AllowExecutionHook, string Arguments)
        {
            API.FlyoutServices.Wrappers.DismissAeroPeek();

            if (AllowExecutionHook)
            {
                if (ExecutionHook != null)
                {
                    if (ExecutionHook.Invoke(this.ParentTitle, _IconPath)) return;
                }
            }
            try
            {
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = _IconPath;
                psi.UseShellExecute = true;
                psi.WorkingDirectory = new FileInfo(psi.FileName).DirectoryName;
                psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;

                // An empty string leaves Arguments unset rather than passing an empty argument
                // list.
                if (Arguments != "") psi.Arguments = Arguments;

                if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    psi.Verb = "runas";
                }

                System.Diagnostics.Process.Start(psi);
            }
            catch { }
        }
        /// <summary>
        /// Dismisses any peek and hands the request to CloseWindowsHook; with no hook, or one that
        /// returns false, nothing more happens.
        /// </summary>
        public void CloseWindows()
        {
            API.FlyoutServices.Wrappers.DismissAeroPeek();

            if (CloseWindowsHook != null)
            {
                if (CloseWindowsHook.Invoke(this.ParentTitle, _IconPath)) return;
            }
        }
        /// <summary>
        /// Chooses the wording and whether to confirm from what the path is. A folder always asks.
        /// A file ending in .lnk, .website or .url is removed without asking, while any other file
        /// asks. The item is then handed to DeleteToRecycleBin, and errors are ignored.
        /// </summary>
        public void DeleteFile()
        {
            API.FlyoutServices.Wrappers.DismissAeroPeek();

            string caption = "";
            string shortName = "";
            bool shouldAsk = true;

            try
            {
                // The folder test comes first, so a directory always gets the folder wording and a
                // confirmation.
                if (System.IO.Directory.Exists(_IconPath))
                {
                    caption = "delete the entire folder";
                    shortName = new System.IO.DirectoryInfo(_IconPath).Name;
                }
                else if (System.IO.File.Exists(_IconPath))
                {
                    caption = "delete the file";
                    shouldAsk = false;
                    shortName = new System.IO.FileInfo(_IconPath).Name;
                    if (_IconPath.ToLower().EndsWith(".lnk")) caption = "remove the link";
                    else if (_IconPath.ToLower().EndsWith(".website")) caption = "remove the web-link";
                    else if (_IconPath.ToLower().EndsWith(".url")) caption = "remove the web-link";
                    else shouldAsk = true;
                }
            }
            catch { }

            // A path that is neither a folder nor a file, or whose checks threw, leaves the
            // caption empty and returns without prompting.
            if (caption == "" || shortName == "") return;

            // Any answer other than Yes, including closing the box, cancels the removal.
            if (shouldAsk)
                if (System.Windows.Forms.MessageBox.Show(string.Format("Are you sure you want to {0} \"{1}\"?", caption, shortName), "Confirm Remove", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                {
                    return;
                }

            try
            {
                RenvaVex.Common.Win32.DeleteToRecycleBin(_IconPath);
            }
            catch { }
        }
        /// <summary>
        /// Shows the shell's own context menu for this file at the cursor, with no extra flags.
        /// </summary>
        public void DoClassicContextMenu()
        {
            DoClassicContextMenu(_IconPath, 0);
        }
        public void DoClassicContextMenu(uint Params)
        {
            DoClassicContextMenu(_IconPath, Params);
        }
        /// <summary>
        /// Makes a 1 by 1 borderless form far off-screen at -10000, -10000 and shows it without
        /// taking focus, so the shell menu has a window handle to attach to. The cursor position is
        /// read first and the menu opens there; the form is closed once DoShellContextMenu returns.
        /// </summary>
        public static void DoClassicContextMenu(string Filename, uint Params)
        {
            System.Windows.Forms.ContextMenu mnuShell = new System.Windows.Forms.ContextMenu();
            System.Windows.Forms.Form f = new System.Windows.Forms.Form();

            f.ShowInTaskbar = false;
            f.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;

            f.Width = 1; f.Height = 1;
            f.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            f.CreateControl();
            f.Left = -10000;
            f.Top = -10000;
            RenvaVex.Common.Win32.ShowWindow(f.Handle, (int)RenvaVex.Common.Win32.ShowWindowStyles.SW_SHOWNOACTIVATE);

            RenvaVex.Common.Win32.Point pos;
            pos = new RenvaVex.Common.Win32.Point();
            RenvaVex.Common.Win32.GetCursorPos(ref pos);

            DoClassicContextMenu(Filename, f, new System.Drawing.Point(pos.x, pos.y), Params);

            f.Close();
        }
        /// <summary>
        /// Opens the shell menu for this icon's path over a given parent, as the custom menu's
        /// right-click does.
        /// </summary>
        public void DoClassicContextMenu(System.Windows.Forms.Control Parent, System.Drawing.Point Position, uint Params)
        {
            TaskbarDock.ShellUtils.ShellUtils.DoShellContextMenu(_IconPath, Parent.Handle, Position, Params);
        }
        public static void DoClassicContextMenu(string Filename, System.Windows.Forms.Control Parent, System.Drawing.Point Position, uint Params)
        {
            TaskbarDock.ShellUtils.ShellUtils.DoShellContextMenu(Filename, Parent.Handle, Position, Params);
        }

        /// <summary>
        /// Builds and shows a WinForms drop-down at the cursor. It lists any visible titled windows
        /// of this program, then this program's own entry, then either the primary-icon note or the
        /// make-primary and delete entries, and finally Close all windows while running. The whole
        /// body sits in a try block whose errors are swallowed, so a failure simply shows no menu.
        /// </summary>
        public void DoContextMenu()
        {
            // The peek is dismissed only while desktop composition is on.
            if (TaskbarDock.DWM.IsCompositionEnabled) API.FlyoutServices.Wrappers.DismissAeroPeek();

            try
            {
                RenvaVex.Common.Win32.Point pos;
                pos = new RenvaVex.Common.Win32.Point();
                // The cursor is read before the menu is built, so the menu opens where the
                // right-click happened even if the mouse moves meanwhile.
                RenvaVex.Common.Win32.GetCursorPos(ref pos);

                {
                    bool addedSomething = false;
                    System.Windows.Forms.ToolStripDropDownMenu menu = new System.Windows.Forms.ToolStripDropDownMenu();

                    // Create a context menu out of the windows that are available 
                    // with this ToolbarIcon represented in the taskbar
                    if (((IFolderIcon)this).Running)
                    {
                        TaskbarDock.ShellIntegrationInterface.TaskbarItem ti = TaskbarDock.ShellIntegrationInterface.TaskbarList.FindItem(this.ParentTitle);
                        if (ti != null)
                        {
                            // Windows belonging to this icon's path within the parent taskbar
                            // entry, not every window of the group.
                            List<IntPtr> windows = ti.RetrieveAssociatedWindowHandles(_IconPath);
                            foreach (IntPtr w in windows)
                            {
                                // Hidden windows and windows whose title is empty or only spaces
                                // get no entry.
                                if (RenvaVex.Common.Win32.IsWindowVisible(w) == false)
                                    continue;

                                string title = RenvaVex.Common.Win32.GetWindowText(w);
                                if (title.Trim() == "")
                                    continue;

                                // Asks the window for its small icon first and falls back to the
                                // class's small icon; when both are zero the entry has no image.
                                IntPtr ic_handle = RenvaVex.Common.Win32.SendMessage(w, RenvaVex.Common.Win32.WM_GETICON, RenvaVex.Common.Win32.ICON_SMALL2, IntPtr.Zero);
                                if (ic_handle == IntPtr.Zero)
                                    ic_handle = (IntPtr)RenvaVex.Common.Win32.GetClassLong(w, RenvaVex.Common.Win32.GCL_HICONSM);

                                System.Drawing.Bitmap ic = null;
                                if (ic_handle != IntPtr.Zero)
                                {
                                    try
                                    {
                                        ic = RenvaVex.Common.GraphicsUtils.GraphicsHelp.GetImageFromHIcon(ic_handle);
                                    }
                                    catch { }
                                }

                                // Brings the chosen window forward. The foreground lock timeout is
                                // read and set to 0 so SetForegroundWindow isn't held back, a
                                // minimized window is sent a restore, any other is raised to the
                                // top without moving or resizing, and the saved timeout is put
                                // back afterwards.
                                EventHandler executeWindow = (object d, EventArgs e) =>
                                {
                                    uint oldTimeout = 0;
                                    RenvaVex.Common.Win32.SystemParametersInfo(RenvaVex.Common.Win32.SPI_GETFOREGROUNDLOCKTIMEOUT, 0, ref oldTimeout, 0);
                                    RenvaVex.Common.Win32.SystemParametersInfo(RenvaVex.Common.Win32.SPI_SETFOREGROUNDLOCKTIMEOUT, 0, System.IntPtr.Zero, 0);

                                    if (RenvaVex.Common.Win32.IsIconic(w))
                                        RenvaVex.Common.Win32.PostMessage(w, RenvaVex.Common.Win32.WM_SYSCOMMAND, (IntPtr)RenvaVex.Common.Win32.SC_RESTORE, IntPtr.Zero);
                                    else
                                        RenvaVex.Common.Win32.SetWindowPos(
                                            w, RenvaVex.Common.Win32.HWND_TOP, 0, 0, 0, 0,
                                            RenvaVex.Common.Win32.SWP_NOMOVE | RenvaVex.Common.Win32.SWP_NOSIZE);

                                    RenvaVex.Common.Win32.SetForegroundWindow(w);
                                    System.Threading.Thread.Sleep(1);
                                    RenvaVex.Common.Win32.SystemParametersInfo(RenvaVex.Common.Win32.SPI_SETFOREGROUNDLOCKTIMEOUT, 0, (System.IntPtr)oldTimeout, 0);
                                };

                                menu.Items.Add(new ToolStripMenuItem_RClickable(title, ic, executeWindow));
                                addedSomething = true;
                            }

                            // The separator appears only when at least one window entry was added.
                            if (addedSomething) menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                        }
                    }

                    System.Windows.Forms.ToolStripMenuItem optionsStrip = new System.Windows.Forms.ToolStripMenuItem("Options");
                    optionsStrip.DropDownItems.Add("Use this icon as this Bin's group-icon");
                    optionsStrip.DropDownItems.Add("Launch this program by default when this Bin is clicked");

                    string name = new FileInfo(_IconPath).Name;
                    if (new FileInfo(_IconPath).Extension != "") name = name.Replace(new FileInfo(_IconPath).Extension, "");

                    // A 16 px icon for this program's own entry; images on these entries are
                    // disposed when the menu is closed.
                    System.Drawing.Bitmap ib = TaskbarDock.ShellUtils.ShellUtils.LoadIconOfFile(_IconPath, IntPtr.Zero, 16);
                    // Running from this entry bypasses ExecutionHook, then activates the taskbar
                    // now and once more 250 ms later through a one-shot timer.
                    menu.Items.Add(new ToolStripMenuItem_RClickable(name, ib, (object d, EventArgs e) =>
                    {
                        this.Execute(false);
                        TaskbarDock.ShellIntegrationInterface.Taskbar.Activate();

                        System.Windows.Forms.Timer DelayActivateTaskbar = new System.Windows.Forms.Timer();
                        DelayActivateTaskbar.Interval = 250;
                        DelayActivateTaskbar.Tick += (object Sender, EventArgs e1) =>
                        {
                            DelayActivateTaskbar.Stop();
                            TaskbarDock.ShellIntegrationInterface.Taskbar.Activate();
                        };
                        DelayActivateTaskbar.Start();
                    }));
                    (menu.Items[menu.Items.Count - 1] as ToolStripMenuItem_RClickable).RightClick += (object d, EventArgs _) =>
                    {
                        RenvaVex.Common.Win32.Point pos2;
                        pos2 = new RenvaVex.Common.Win32.Point();
                        RenvaVex.Common.Win32.GetCursorPos(ref pos2);

                        DoClassicContextMenu(menu, new System.Drawing.Point(pos2.x, pos2.y), 0);
                        menu.Close();
                    };

                    bool isPrimary = false;
                    // Same primary test as LoadIconImage: the name without extension equals the
                    // parent title, ignoring case.
                    if (name.ToLower() == this.ParentTitle.ToLower()) isPrimary = true;

                    if (isPrimary)
                    {
                        // For the primary icon an informational entry replaces the make-primary
                        // and delete entries, so the primary shortcut cannot be removed from this
                        // menu.
                        menu.Items.Add(new System.Windows.Forms.ToolStripMenuItem("This is this Bin's primary icon", TaskbarDockUI.Xtensions.Bins.Properties.Resources.Star, (object d, EventArgs e) =>
                        {
                            System.Windows.Forms.MessageBox.Show("Clicking on this Bin's taskbar icon when no programs are running in it will cause this program to open. Right clicking the Bin's taskbar icon will show this program's JumpList.\n\nTo change the primary icon, right click another icon and choose 'Make primary icon of Bin'.", "Bins - Primary icon", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                        }));
                    }

                    // Only shortcut files (.lnk, .website, .url) can become primary, and a file
                    // named "Spacer", in any case, never can.
                    if (!isPrimary)
                    {
                        bool canBePrimary = false;
                        if (_IconPath.ToLower().EndsWith(".lnk")) canBePrimary = true;
                        if (_IconPath.ToLower().EndsWith(".website")) canBePrimary = true;
                        if (_IconPath.ToLower().EndsWith(".url")) canBePrimary = true;

                        if (name.Trim().ToLower() == "Spacer".ToLower()) canBePrimary = false;

                        if (canBePrimary)
                        {
                            menu.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Make primary icon of Bin", TaskbarDockUI.Xtensions.Bins.Properties.Resources.Star, (object d, EventArgs e) =>
                            {
                                this.MakePrimaryIcon();
                            }));
                        }

                        // The label defaults to unpinning; a folder reads "Delete Folder", and an
                        // existing file other than a shortcut reads "Delete File". All three call
                        // DeleteFile.
                        string deleteText = "";
                        deleteText = "Unpin from group";
                        if (System.IO.Directory.Exists(_IconPath))
                            deleteText = "Delete Folder";
                        if (System.IO.File.Exists(_IconPath) && !_IconPath.ToLower().EndsWith(".lnk") && !_IconPath.ToLower().EndsWith(".url") && !_IconPath.ToLower().EndsWith(".website"))
                            deleteText = "Delete File";

                        menu.Items.Add(new System.Windows.Forms.ToolStripMenuItem(deleteText, TaskbarDockUI.Xtensions.Bins.Properties.Resources.Unpin, (object d, EventArgs e) =>
                        {
                            this.DeleteFile();
                            TaskbarDock.ShellIntegrationInterface.Taskbar.Activate();

                            System.Windows.Forms.Timer DelayActivateTaskbar = new System.Windows.Forms.Timer();
                            DelayActivateTaskbar.Interval = 250;
                            DelayActivateTaskbar.Tick += (object Sender, EventArgs e1) =>
                            {
                                DelayActivateTaskbar.Stop();
                                TaskbarDock.ShellIntegrationInterface.Taskbar.Activate();
                            };
                            DelayActivateTaskbar.Start();
                        }));
                    }

                    // Close all windows is offered only while the icon is marked Running.
                    if (((IFolderIcon)this).Running)
                    {
                        menu.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Close all windows", TaskbarDockUI.Xtensions.Bins.Properties.Resources.Close, (object d, EventArgs e) =>
                        {
                            this.CloseWindows();
                            TaskbarDock.ShellIntegrationInterface.Taskbar.Activate();

                            System.Windows.Forms.Timer DelayActivateTaskbar = new System.Windows.Forms.Timer();
                            DelayActivateTaskbar.Interval = 250;
                            DelayActivateTaskbar.Tick += (object Sender, EventArgs e1) =>
                            {
                                DelayActivateTaskbar.Stop();
                                TaskbarDock.ShellIntegrationInterface.Taskbar.Activate();
                            };
                            DelayActivateTaskbar.Start();
                        }));
                    }

                    // After closing, a 100 ms timer polls until the menu is really hidden. Then it
                    // lowers AnyMenusOpen, disposes the entries' images and the menu, and 200 ms
                    // later activates the taskbar only if no other custom menu is still open.
                    menu.Closed += (object d, System.Windows.Forms.ToolStripDropDownClosedEventArgs e) =>
                    {
                        System.Windows.Forms.Timer DelayActivateTaskbar = new System.Windows.Forms.Timer();
                        DelayActivateTaskbar.Interval = 100;
                        DelayActivateTaskbar.Tick += (object Sender, EventArgs e1) =>
                        {
                            if (menu.Visible == false)
                            {
                                AnyMenusOpen--;

                                DelayActivateTaskbar.Stop();
                                foreach (System.Windows.Forms.ToolStripItem MenuItem in menu.Items)
                                    if (MenuItem is ToolStripMenuItem_RClickable && MenuItem.Image != null) MenuItem.Image.Dispose();
                                menu.Dispose();
                                System.Windows.Forms.Timer DelayActivateTaskbar2 = new System.Windows.Forms.Timer();
                                DelayActivateTaskbar2.Interval = 200;
                                DelayActivateTaskbar2.Tick += (object Sender2, EventArgs e2) =>
                                {
                                    DelayActivateTaskbar2.Stop();

                                    if (AnyMenusOpen == 0)
                                        TaskbarDock.ShellIntegrationInterface.Taskbar.Activate();
                                };
                                DelayActivateTaskbar2.Start();
                            }
                        };
                        DelayActivateTaskbar.Start();
                    };

                    // With the taskbar docked at the top the menu drops below the cursor; on every
                    // other edge it opens above it.
                    System.Windows.Forms.ToolStripDropDownDirection dir = System.Windows.Forms.ToolStripDropDownDirection.Default;
                    if (TaskbarDock.ShellIntegrationInterface.Taskbar.Edge == System.Windows.Forms.DockStyle.Top) dir = System.Windows.Forms.ToolStripDropDownDirection.BelowRight;
                    else dir = System.Windows.Forms.ToolStripDropDownDirection.AboveRight;

                    {
                        System.Windows.Forms.Timer SetParent = new System.Windows.Forms.Timer();
                        SetParent.Interval = 100;
                        SetParent.Tick += (object d, EventArgs e) =>
                        {
                            try
                            {
                                SetParent.Stop();
                            }
                            catch { }
                        };
                        SetParent.Start();
                    }

                    // Counted before showing so the Closed handler's decrement always has a
                    // matching increment.
                    AnyMenusOpen++;
                    menu.Show(new System.Drawing.Point(pos.x, pos.y), dir);
                    // Makes sure the menu has a window handle before its owner and property are
                    // set.
                    menu.CreateControl();

                    // Makes the flyout's top-level window the owner of the menu window.
                    RenvaVex.Common.Win32.SetWindowLong(menu.Handle, unchecked((uint)RenvaVex.Common.Win32.GWL_HWNDPARENT), (uint)(int)API.FlyoutServices.Wrappers.GetWindowHandle(GetTopParent()));

                    // Tags the menu window with a property set to 1, which other code can read
                    // from the window itself.
                    RenvaVex.Common.Win32.SetProp(menu.Handle, "TaskbarDock::LockPopupItem", (IntPtr)1);
                }
            }
            catch { }
        }


        /// <summary>
        /// Walks up the logical tree until it reaches an object whose direct base type is Window.
        /// The first step happens before the test, so the search starts at the parent of this
        /// control's parent.
        /// </summary>
        private System.Windows.Window GetTopParent()
        {
            var obj = base.Parent;
            do
            {
                obj = LogicalTreeHelper.GetParent(obj);
            } while (obj.GetType().BaseType != typeof(System.Windows.Window));
            return obj as System.Windows.Window;
        }

        static List<string> IconsToUnpin = new List<string>();
        /// <summary>
        /// Shared timestamp of the last pin or unpin. Each pin step waits until 1000 ms have passed
        /// since it, and stamps it again afterwards.
        /// </summary>
        static DateTime LastPinOperationTime = DateTime.MinValue;
        /// <summary>
        /// Number of jump lists currently shown by this code. While it is above zero, Running can't
        /// be cleared and pending unpins wait.
        /// </summary>
        static int JumpListDisplaying = 0;
        /// <summary>
        /// Pins this shortcut to the taskbar if no entry with its name exists, finds the new entry,
        /// reports it, and may unpin it again, all on three chained background threads. An empty
        /// name returns without calling either callback. An existing entry is passed straight to
        /// SuccessCallback and is never unpinned, since only a pin made here can be undone. Both
        /// callbacks run on a background thread, not the UI thread.
        /// </summary>
        void PinAndIdentify(TaskbarDock.ShellIntegrationInterface.ItemChangedHandler SuccessCallback, System.Action FailureCallback, bool UnpinOnSuccess, bool UnpinOnFailure, bool HidePainting)
        {
            System.Threading.Thread pinThread = new System.Threading.Thread(() =>
            {
                TaskbarDock.API.FlyoutServices.Wrappers.DismissAeroPeek();

                string name = "";
                try
                {
                    name = new System.IO.FileInfo(this._IconPath).Name.Replace(new System.IO.FileInfo(this._IconPath).Extension, "");
                }
                catch { }

                // A path whose name can't be worked out ends the operation with no callback at
                // all.
                if (name.Trim() == "") return;

                TaskbarDock.ShellIntegrationInterface.TaskbarItem pinnedItemOfLink = TaskbarDock.ShellIntegrationInterface.TaskbarList.FindItem(name);

                List<string> taskbarItems = new List<string>();

                // Item count before pinning, the baseline the wait below compares against.
                int prePinPinnedItemCount = TaskbarDock.ShellIntegrationInterface.TaskbarList.Items.Count;

                foreach (TaskbarDock.ShellIntegrationInterface.TaskbarItem ti in TaskbarDock.ShellIntegrationInterface.TaskbarList.Items)
                    taskbarItems.Add(ti.Title);

                bool didPin = false;
                if (pinnedItemOfLink == null)
                {
                    // Throttle: sleep in 500 ms steps until a second has passed since the last pin
                    // operation.
                    while ((DateTime.Now - IconViewItem.LastPinOperationTime).TotalMilliseconds < 1000)
                        System.Threading.Thread.Sleep(BlockPaintTime);

                    while ((DateTime.Now - IconViewItem.LastPinOperationTime).TotalMilliseconds < 1000)
                        System.Threading.Thread.Sleep(BlockPaintTime);

                    IconViewItem.LastPinOperationTime = DateTime.Now;

                    // When painting is hidden, the taskbar is told to stop painting for 1000 ms
                    // both before and after the pin, so the added button doesn't flash.
                    if (HidePainting)
                        TaskbarDock.ShellIntegrationInterface.SendCommunication(TaskbarDock.RequestMessages.Taskbar.SetBlockPainting, (IntPtr)0, (IntPtr)BlockPaintTime_Long);

                    didPin = TaskbarDock.ShellIntegrationInterface.Taskbar.PinToTaskbar(_IconPath);

                    if (HidePainting)
                        TaskbarDock.ShellIntegrationInterface.SendCommunication(TaskbarDock.RequestMessages.Taskbar.SetBlockPainting, (IntPtr)0, (IntPtr)BlockPaintTime_Long);

                    IconViewItem.LastPinOperationTime = DateTime.Now;
                }

                // Waits for the pinned button to appear. For up to a second it polls every 10 ms
                // until the item count is exactly one more than the baseline; any other count
                // becomes the new baseline, e.g. 12 before, then 14 seen, then it waits for 15.
                // The last item is taken once its bounds exceed 2 by 2 pixels, so a button still
                // animating in is not accepted.
                System.Threading.Thread waitThread = new System.Threading.Thread(() =>
                {
                    // Wait for windows seven
                    {
                        DateTime sTime = DateTime.Now;
                        if (pinnedItemOfLink == null && didPin == true)
                        {
                            while ((DateTime.Now - sTime).TotalMilliseconds < 1000)
                            {
                                System.Threading.Thread.Sleep(10);

                                List<TaskbarDock.ShellIntegrationInterface.TaskbarItem> taskbarItems_New = TaskbarDock.ShellIntegrationInterface.TaskbarList.Items;

                                if (taskbarItems_New.Count != prePinPinnedItemCount + 1)
                                {
                                    prePinPinnedItemCount = taskbarItems_New.Count;
                                    continue;
                                }

                                // An empty list ends the wait with nothing found.
                                if (taskbarItems_New.Count == 0) break;

                                if (taskbarItems_New[taskbarItems_New.Count - 1].Bounds.Width <= 2) continue;
                                if (taskbarItems_New[taskbarItems_New.Count - 1].Bounds.Height <= 2) continue;

                                pinnedItemOfLink = taskbarItems_New[taskbarItems_New.Count - 1];
                                break;
                            }
                        }
                    }

                    System.Threading.Thread callbackThread = new System.Threading.Thread(() =>
                    {
                        // Nothing identified means failure: the path is logged and FailureCallback
                        // runs; otherwise SuccessCallback gets the found entry.
                        if (pinnedItemOfLink == null)
                        {
                            TaskbarDock.Error.Log("Failed to pin to taskbar: " + this._IconPath);
                            FailureCallback();
                        }
                        
                        if (pinnedItemOfLink != null) SuccessCallback(pinnedItemOfLink);

                        // Unpinning follows UnpinOnFailure or UnpinOnSuccess by outcome, and
                        // happens only if this call made the pin.
                        bool shouldUnpin = UnpinOnFailure;
                        if (pinnedItemOfLink != null) shouldUnpin = UnpinOnSuccess;

                        if (didPin && shouldUnpin)
                        {
                            bool wasMouseButtonHeld;
                            // Before unpinning, waits until no jump list is showing and a second
                            // has passed since the last pin operation, in 500 ms steps.
                            while (IconViewItem.JumpListDisplaying > 0 || (DateTime.Now - IconViewItem.LastPinOperationTime).TotalMilliseconds < 1000)
                                System.Threading.Thread.Sleep(BlockPaintTime);
                            while (IconViewItem.JumpListDisplaying > 0 || (DateTime.Now - IconViewItem.LastPinOperationTime).TotalMilliseconds < 1000)
                                System.Threading.Thread.Sleep(BlockPaintTime);

                            wasMouseButtonHeld = false;
                            // Also waits for all mouse buttons to be released, plus another 500 ms
                            // if one was held, so the unpin doesn't disturb a drag or click in
                            // progress.
                            while (System.Windows.Forms.Control.MouseButtons != System.Windows.Forms.MouseButtons.None)
                            {
                                wasMouseButtonHeld = true;
                                System.Threading.Thread.Sleep(BlockPaintTime);
                            }
                            if (wasMouseButtonHeld) System.Threading.Thread.Sleep(BlockPaintTime);

                            IconViewItem.LastPinOperationTime = DateTime.Now;

                            // Unpinning is wrapped in the shorter 500 ms paint block.
                            if (HidePainting) TaskbarDock.ShellIntegrationInterface.SendCommunication(TaskbarDock.RequestMessages.Taskbar.SetBlockPainting,
                                (IntPtr)0, (IntPtr)BlockPaintTime);

                            TaskbarDock.ShellIntegrationInterface.Taskbar.UnPinFromTaskbar(this._IconPath);

                            if (HidePainting) TaskbarDock.ShellIntegrationInterface.SendCommunication(TaskbarDock.RequestMessages.Taskbar.SetBlockPainting,
                                (IntPtr)0, (IntPtr)BlockPaintTime);

                            IconViewItem.LastPinOperationTime = DateTime.Now;
                        }

                        // When painting was hidden, the UI thread schedules taskbar redraws at
                        // 100, 250, 505, 1000 and 2000 ms so the taskbar repaints once the blocks
                        // have lapsed.
                        if (HidePainting)
                        {
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                            {
                                TaskbarDock.Utils.QuickTimer(100, () =>
                                {
                                    TaskbarDock.ShellIntegrationInterface.Taskbar.Redraw();
                                });
                                TaskbarDock.Utils.QuickTimer(250, () =>
                                {
                                    TaskbarDock.ShellIntegrationInterface.Taskbar.Redraw();
                                });
                                TaskbarDock.Utils.QuickTimer(505, () =>
                                {
                                    TaskbarDock.ShellIntegrationInterface.Taskbar.Redraw();
                                });
                                TaskbarDock.Utils.QuickTimer(BlockPaintTime_Long, () =>
                                {
                                    TaskbarDock.ShellIntegrationInterface.Taskbar.Redraw();
                                });
                                TaskbarDock.Utils.QuickTimer(2000, () =>
                                {
                                    TaskbarDock.ShellIntegrationInterface.Taskbar.Redraw();
                                });
                            }));
                        }
                    });
                    // Each helper thread is a background thread in a single-threaded apartment, so
                    // none of them keeps the process alive.
                    callbackThread.IsBackground = true;
                    callbackThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    callbackThread.Start();
                });
                waitThread.IsBackground = true;
                waitThread.SetApartmentState(System.Threading.ApartmentState.STA);
                waitThread.Start();
            });

            pinThread.IsBackground = true;
            pinThread.SetApartmentState(System.Threading.ApartmentState.STA);
            pinThread.Start();
        }

        /// <summary>
        /// Shows the parent taskbar entry's jump list as if it belonged to this icon. Override
        /// values are written to the current-user registry so the taskbar side can swap the group's
        /// ID, link and name for this icon's, then the jump list is triggered. It returns false, so
        /// the caller shows the custom menu instead, when there is no parent entry, a value is
        /// missing, or triggering fails.
        /// </summary>
        bool DoJumpList()
        {
            API.FlyoutServices.Wrappers.CloseAllFlyouts();

            TaskbarDock.ShellIntegrationInterface.TaskbarItem t = TaskbarDock.ShellIntegrationInterface.TaskbarList.FindItem(ParentTitle);
            if (t == null)
                return false;

            string ModelID = "";
            string JLI_LinkPath = "";

            // The group's own pinned shortcut provides the ID to replace. It tries the link's app
            // model ID, then the group's pinned-link ID, then the resolved target, then the raw
            // target path.
            string PL_LinkPath = t.PinnedLinkPath;
            string JLI_IconPath = (this as IFolderIcon).IconPath;

            TaskbarDock.ShellUtils.Link PL_Link = TaskbarDock.ShellUtils.LinkUtils.LoadLink(PL_LinkPath);
            if (PL_Link.TargetModelID != "") ModelID = PL_Link.TargetModelID;
            else if (TaskbarDock.AppIntegrationInterface.GetPinnedLinkID(ParentTitle) != "") ModelID = TaskbarDock.AppIntegrationInterface.GetPinnedLinkID(ParentTitle);
            else if (PL_Link.TargetPathResolved != "") ModelID = PL_Link.TargetPathResolved;
            else if (PL_Link.TargetPath != "") ModelID = PL_Link.TargetPath;

            // This icon's replacement ID comes from its own shortcut in the same order, without
            // the pinned-link ID lookup.
            TaskbarDock.ShellUtils.Link JLI_Link = TaskbarDock.ShellUtils.LinkUtils.LoadLink(JLI_IconPath);
            if (JLI_Link.TargetModelID != "") JLI_LinkPath = JLI_Link.TargetModelID;
            else if (JLI_Link.TargetPathResolved != "") JLI_LinkPath = JLI_Link.TargetPathResolved;
            else if (JLI_Link.TargetPath != "") JLI_LinkPath = JLI_Link.TargetPath;

            string name = new System.IO.FileInfo(_IconPath).Name;
            if (new System.IO.FileInfo(_IconPath).Extension != "") name = name.Replace(new System.IO.FileInfo(_IconPath).Extension, "");
            bool isPrimary = false;
            if (name.ToLower() == this.ParentTitle.ToLower()) isPrimary = true;


            // For the primary icon the group's own ID and pinned link are used, so the override
            // points the group at itself.
            if (isPrimary)
            {
                JLI_LinkPath = ModelID;
                JLI_IconPath = PL_LinkPath;
            }

            string ParentName = t.Title;
            string JLI_Name = name;

            // Checked before anything is written, so a missing value leaves the registry
            // untouched.
            if (ModelID == "" || JLI_LinkPath == "" || PL_LinkPath == "" || JLI_IconPath == "") return false;


            // Same rule as the custom menu: shortcut extensions may become primary, and a file
            // named Spacer may not.
            bool canBePrimary = false;
            if (_IconPath.ToLower().EndsWith(".lnk")) canBePrimary = true;
            if (_IconPath.ToLower().EndsWith(".website")) canBePrimary = true;
            if (_IconPath.ToLower().EndsWith(".url")) canBePrimary = true;

            if (name.Trim().ToLower() == "Spacer".ToLower()) canBePrimary = false;


            RenvaVex.Common.RegistryUtils.SaveCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_ModelID_ToReplace", ModelID);
            RenvaVex.Common.RegistryUtils.SaveCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_ModelID_Replacement", JLI_LinkPath);
            RenvaVex.Common.RegistryUtils.SaveCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_LinkPath_ToReplace", PL_LinkPath);
            RenvaVex.Common.RegistryUtils.SaveCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_LinkPath_Replacement", JLI_IconPath);
            RenvaVex.Common.RegistryUtils.SaveCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_Name_ToReplace", ParentName);
            RenvaVex.Common.RegistryUtils.SaveCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_Name_Replacement", JLI_Name);
            RenvaVex.Common.RegistryUtils.SaveCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_CanBePrimary", canBePrimary ? 1 : 0);

            {
                // Window count written for the jump list: 2 open windows give 2, none while the
                // entry runs gives 0, and none while it is not running gives -1.
                List<IntPtr> windows = t.RetrieveAssociatedWindowHandles(_IconPath);
                int numberOfWindowsOpen = windows.Count;
                if (numberOfWindowsOpen == 0 && !t.IsRunning) numberOfWindowsOpen = -1;
                RenvaVex.Common.RegistryUtils.SaveCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumplistOverride_NumberOfWindowsOpen", numberOfWindowsOpen);
            }

            {
                try
                {
                    // A failure here is only logged; the jump list is still triggered.
                    RenvaVex.Common.RegistryUtils.SaveCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumplistOverride_NotifyWindow", (int)TaskbarDock.ShellIntegrationInterface.ListenerHandle);
                }
                catch (Exception ex) { TaskbarDock.Error.Log("Problem while saving notifywindow hwnd to registry: " + ex.Message); }
            }

            // Set before triggering so the callback is in place before anything is clicked in the
            // jump list.
            TaskbarDock.ShellIntegrationInterface.JumpList.JumplistOverrideItemClicked = new TaskbarDock.ShellIntegrationInterface.JumpList.JumplistOverrideCallback(JumplistOverrideActionCallback);
            // If the jump list can't be shown, every override value written above is deleted and
            // the callback cleared, so a later jump list of the same group is not altered.
            if (!t.TriggerJumplist())
            {
                RenvaVex.Common.RegistryUtils.DeleteValueCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_ModelID_ToReplace");
                RenvaVex.Common.RegistryUtils.DeleteValueCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_ModelID_Replacement");
                RenvaVex.Common.RegistryUtils.DeleteValueCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_LinkPath_ToReplace");
                RenvaVex.Common.RegistryUtils.DeleteValueCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_LinkPath_Replacement");
                RenvaVex.Common.RegistryUtils.DeleteValueCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_Name_ToReplace");
                RenvaVex.Common.RegistryUtils.DeleteValueCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_Name_Replacement");
                RenvaVex.Common.RegistryUtils.DeleteValueCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumplistOverride_NumberOfWindowsOpen");
                RenvaVex.Common.RegistryUtils.DeleteValueCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumplistOverride_NotifyWindow");
                RenvaVex.Common.RegistryUtils.DeleteValueCU(TaskbarDock.Constants.Registry.AppIntegrationData, "JumpListOverride_CanBePrimary");

                TaskbarDock.ShellIntegrationInterface.JumpList.JumplistOverrideItemClicked = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles the action codes the jump-list override reports back. 1 removes this icon, 2
        /// closes its windows, 3 makes it primary, 4 explains the primary icon, and 5 or any other
        /// code does nothing.
        /// </summary>
        void JumplistOverrideActionCallback(IntPtr Action, IntPtr Param)
        {
            switch ((int)Action)
            {
                case 1:
                    bool AllowUnpin = true;

                    bool isPrimary = false;
                    string name = new System.IO.FileInfo(_IconPath).Name;
                    if (new System.IO.FileInfo(_IconPath).Extension != "") name = name.Replace(new System.IO.FileInfo(_IconPath).Extension, "");
                    if (name.ToLower() == this.ParentTitle.ToLower()) isPrimary = true;

                    // The primary icon can't be removed from the jump list; a message explains how
                    // to move the primary role first.
                    if (isPrimary)
                    {
                        AllowUnpin = false;
                        System.Windows.Forms.MessageBox.Show("This icon is this Bin's primary icon.\n\nTo remove this icon, right click another icon in the Bin and choose \"Make primary icon of Bin\", then try removing this icon again.", "Bins - Unpin primary icon", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    }

                    if (AllowUnpin)
                    {
                        // Removal goes through DeleteFile, then the taskbar is activated now and
                        // again 250 ms later.
                        this.DeleteFile();
                        TaskbarDock.ShellIntegrationInterface.Taskbar.Activate();

                        System.Windows.Forms.Timer DelayActivateTaskbar = new System.Windows.Forms.Timer();
                        DelayActivateTaskbar.Interval = 250;
                        DelayActivateTaskbar.Tick += (object Sender, EventArgs e1) =>
                        {
                            DelayActivateTaskbar.Stop();
                            TaskbarDock.ShellIntegrationInterface.Taskbar.Activate();
                        };
                        DelayActivateTaskbar.Start();
                    }
                    break;
                case 2:
                    this.CloseWindows();
                    break;
                case 3:
                    MakePrimaryIcon();
                    break;

                case 4:
                    System.Windows.Forms.MessageBox.Show("Clicking on this Bin's taskbar icon when no programs are running in it will cause this program to open. Right clicking the Bin's taskbar icon will show this program's JumpList.\n\nTo change the primary icon, right click another icon and choose \"Make primary icon of Bin\".", "Bins - Primary icon", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    break;
                case 5:
                    break;
            }
        }

        /// <summary>
        /// Pins the shortcut with painting hidden, shows the new button's jump list, and unpins it
        /// again whatever the outcome. If no pinned button can be found, the custom menu is shown
        /// instead through the UI dispatcher, since the callback runs on a background thread.
        /// </summary>
        void DoJumpListOldCrappy()
        {
            this.PinAndIdentify((TaskbarDock.ShellIntegrationInterface.TaskbarItem JumpListItem) =>
            {
                try
                {
                    // Raised first and lowered in the finally block, so Running stays set and
                    // pending unpins wait until this jump list is gone, even if something throws.
                    IconViewItem.JumpListDisplaying++;

                    bool IconIsRunning = ((IFolderIcon)this).Running;
                    // While the program is running, shortcut binning for this path is suspended
                    // around the jump list and resumed afterwards, each step wrapped in paint
                    // blocks.
                    if (IconIsRunning)
                    {
                        TaskbarDock.ShellIntegrationInterface.SendCommunication(TaskbarDock.RequestMessages.Taskbar.SetBlockPainting,
                            (IntPtr)0, (IntPtr)BlockPaintTime_Long);

                        TaskbarDock.AppIntegrationInterface.SuspendShortcutBinning(_IconPath);

                        TaskbarDock.ShellIntegrationInterface.SendCommunication(TaskbarDock.RequestMessages.Taskbar.SetBlockPainting,
                            (IntPtr)0, (IntPtr)BlockPaintTime_Long);

                        TaskbarDock.ShellIntegrationInterface.SendCommunication(TaskbarDock.RequestMessages.Taskbar.SetBlockPainting,
                            (IntPtr)0, (IntPtr)BlockPaintTime_Long);
                    }

                    TaskbarDock.ShellIntegrationInterface.SendCommunication(TaskbarDock.RequestMessages.Taskbar.SetBlockPainting,
                        (IntPtr)0, (IntPtr)BlockPaintTime_Long);

                    // The jump list is triggered on the newly pinned button, not on the group's
                    // entry.
                    JumpListItem.TriggerJumplist();

                    TaskbarDock.ShellIntegrationInterface.SendCommunication(TaskbarDock.RequestMessages.Taskbar.SetBlockPainting,
                        (IntPtr)0, (IntPtr)BlockPaintTime_Long);


                    System.Threading.Thread.Sleep(50);



                    IntPtr JumpListHwnd = TaskbarDock.ShellIntegrationInterface.JumpList.Handle;
                    DateTime sTime = DateTime.Now;
                    // Waits up to 4 seconds, checking every 10 ms, for the jump list window to
                    // appear.
                    while ((DateTime.Now - sTime).TotalMilliseconds < 4000)
                    {
                        if (RenvaVex.Common.Win32.IsWindowVisible(JumpListHwnd))
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(10);
                    }

                    if (RenvaVex.Common.Win32.IsWindowVisible(JumpListHwnd))
                    {
                        // Once visible, paint blocks are resent every 25 ms until three readings
                        // in a row find the window hidden. Visible, hidden, hidden, visible resets
                        // the count, and three hidden readings in a row end the loop after about
                        // 75 ms.
                        int checks = 0;
                        while (checks < 3)
                        {
                            if (!RenvaVex.Common.Win32.IsWindowVisible(JumpListHwnd))
                                checks++;
                            else
                                checks = 0;

                            TaskbarDock.ShellIntegrationInterface.SendCommunication(TaskbarDock.RequestMessages.Taskbar.SetBlockPainting,
                                (IntPtr)0, (IntPtr)BlockPaintTime_Long);
                            System.Threading.Thread.Sleep(25);
                        }
                    }


                    if (IconIsRunning)
                    {
                        TaskbarDock.ShellIntegrationInterface.SendCommunication(TaskbarDock.RequestMessages.Taskbar.SetBlockPainting,
                            (IntPtr)0, (IntPtr)BlockPaintTime_Long);
                        System.Threading.Thread.Sleep(25);

                        TaskbarDock.ShellIntegrationInterface.SendCommunication(TaskbarDock.RequestMessages.Taskbar.SetBlockPainting,
                            (IntPtr)0, (IntPtr)BlockPaintTime_Long);

                        TaskbarDock.AppIntegrationInterface.ResumeShortcutBinning(_IconPath);

                        TaskbarDock.ShellIntegrationInterface.SendCommunication(TaskbarDock.RequestMessages.Taskbar.SetBlockPainting,
                            (IntPtr)0, (IntPtr)BlockPaintTime_Long);
                    }
                } finally
                {
                    IconViewItem.JumpListDisplaying--;
                }
            },
            () =>
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    this.DoContextMenu();
                }));
            }, true, true, true);
        }
        /// <summary>
        /// Moves the group's primary role to this icon. The current pinned link and group folder
        /// are checked first. Then this shortcut is pinned and, once its new entry is found, the
        /// group's files are copied into the new entry's folder, the old files are deleted 1.5 s
        /// later, and the old pinned link is unpinned. A failed pin is undone and the failure
        /// message shown; a successful pin is kept.
        /// </summary>
        void MakePrimaryIcon()
        {
            TaskbarDock.API.FlyoutServices.Wrappers.CloseAllFlyouts();

            if (!Settings.Tips.ChangePrimaryIconWarning)
            {
                // The notice about the icon moving to the end of the taskbar shows only the first
                // time; the flag is set before the message so it isn't repeated.
                Settings.Tips.ChangePrimaryIconWarning = true;
                System.Windows.Forms.MessageBox.Show("Please note, that due to limitations outside of Bins' control the new icon will be moved to the end of the taskbar.", "Bins - Primary icon", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }

            System.Threading.Thread.Sleep(100);

            System.Action FailureMessageAction = () =>
            {
                System.Windows.Forms.MessageBox.Show("Bins was unable to automatically change the primary icon.\n\nPlease change the icon manually by pinning the new primary icon to the taskbar, and then moving each icon into the new Bin.", "Bins", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            };

            string PreviousPinnedLink, PreviousBinFolder;
            {
                // Without the parent taskbar entry, or its pinned link file or folder, nothing is
                // pinned and the failure message is shown.
                TaskbarDock.ShellIntegrationInterface.TaskbarItem ti = TaskbarDock.ShellIntegrationInterface.TaskbarList.FindItem(ParentTitle);
                if (ti == null)
                {
                    FailureMessageAction();
                    return;
                }
                PreviousPinnedLink = ti.PinnedLinkPath;

                try
                {
                    if (!System.IO.File.Exists(PreviousPinnedLink))
                    {
                        FailureMessageAction();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    TaskbarDock.Error.Log("Problem changing primary icon [original pinned link]", ex);
                    FailureMessageAction();
                    return;
                }

                PreviousBinFolder = ti.BinFolder;

                try
                {
                    if (!System.IO.Directory.Exists(PreviousBinFolder))
                    {
                        FailureMessageAction();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    TaskbarDock.Error.Log("Problem changing primary icon [original bin folder]", ex);
                    FailureMessageAction();
                    return;
                }
            }

            // Runs on PinAndIdentify's callback thread once the new button is identified. Painting
            // isn't hidden, and UnpinOnFailure is true, so a pin whose button never appears is
            // removed again.
            this.PinAndIdentify((TaskbarDock.ShellIntegrationInterface.TaskbarItem NewlyPinnedLink) =>
            {
                string NewBinFolder = NewlyPinnedLink.BinFolder;

                // The new entry's folder is created if needed, and any files already in it are
                // deleted one by one, each failure ignored, so only the old group's files end up
                // there.
                try
                {
                    if (!System.IO.Directory.Exists(NewBinFolder))
                        System.IO.Directory.CreateDirectory(NewBinFolder);
                }
                catch (Exception ex)
                {
                    TaskbarDock.Error.Log("Problem changing primary icon [new bin dir]", ex);
                    FailureMessageAction();
                    return;
                }

                try
                {
                    List<string> filesToDelete = new List<string>();
                    foreach (System.IO.FileInfo fi in new System.IO.DirectoryInfo(NewBinFolder).GetFiles())
                        filesToDelete.Add(fi.FullName);

                    foreach (string s in filesToDelete)
                    {
                        try
                        {
                            System.IO.File.Delete(s);
                        }
                        catch { }
                    }
                }
                catch { }

                try
                {
                    List<string> FilesInPreviousBinFolder = new List<string>();
                    foreach (System.IO.FileInfo fi in new System.IO.DirectoryInfo(PreviousBinFolder).GetFiles())
                    {
                        FilesInPreviousBinFolder.Add(fi.FullName);

                        // This icon's own file is skipped unless its name starts with the new
                        // entry's title and a dot. For example "Paint.lnk" is copied when the new
                        // title is "Paint" but skipped when it is "MS Paint".
                        if (fi.FullName.ToLower() == this._IconPath.ToLower() && !fi.Name.ToLower().StartsWith(NewlyPinnedLink.Title.ToLower() + "."))
                            continue;

                        // FolderNeedsReloading is set to the new folder before each copy and again
                        // after the bulk copy.
                        FolderDataSource.FolderNeedsReloading = NewBinFolder;
                        System.IO.File.Copy(fi.FullName, System.IO.Path.Combine(NewBinFolder, fi.Name), true);
                    }

                    FolderDataSource.FolderNeedsReloading = NewBinFolder;
                    FolderDataSource.Copy(PreviousBinFolder, NewBinFolder);

                    FolderDataSource.FolderNeedsReloading = NewBinFolder;

                    // The old group's files are deleted 1.5 s later on a separate thread, after
                    // the copies; files already gone are skipped and errors ignored.
                    new System.Threading.Thread(() =>
                    {
                        System.Threading.Thread.Sleep(1500);

                        try
                        {
                            foreach (string s in FilesInPreviousBinFolder)
                            {
                                if (System.IO.File.Exists(s))
                                    System.IO.File.Delete(s);
                            }
                        }
                        catch { }
                    }).Start();
                }
                catch (Exception ex)
                {
                    TaskbarDock.Error.Log("Problem changing primary icon [copy shortcuts]", ex);
                    FailureMessageAction();
                    return;
                }

                // Waits, in 1000 ms steps, until a second has passed since the last pin operation
                // before unpinning the old pinned link, then stamps the time again.
                while ((DateTime.Now - IconViewItem.LastPinOperationTime).TotalMilliseconds < 1000)
                    System.Threading.Thread.Sleep(BlockPaintTime_Long);

                IconViewItem.LastPinOperationTime = DateTime.Now;

                TaskbarDock.ShellIntegrationInterface.Taskbar.UnPinFromTaskbar(PreviousPinnedLink);

                IconViewItem.LastPinOperationTime = DateTime.Now;
            }, FailureMessageAction, false, true, false);
        }
    }
}
