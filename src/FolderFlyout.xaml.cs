#define TRACE
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Diagnostics;

using TaskbarDock;
using TaskbarDock.Constants;
using TaskbarDock.API;
using System.IO;
using System.Linq;
using Forms = System.Windows.Forms;
using Wrappers = TaskbarDock.API.FlyoutServices.Wrappers;
using TaskbarItem = TaskbarDock.ShellIntegrationInterface.TaskbarItem;
using AeroPeek = TaskbarDock.ShellIntegrationInterface.AeroPeek;
using TB = TaskbarDock.ShellIntegrationInterface.Taskbar;


namespace TaskbarDockUI.Controls
{
    public class FolderFlyout : Window, IFlyout, IFlyoutInitalizable, IDisposable
    {
        public delegate void FlyoutInitCompleteHandler(FolderFlyout Flyout, IFlyout ExternalInterface);

        protected Canvas myviewcanvas;
        protected AnimatedCenteringWrapPanel myview;

        IFolderDataSource _DataSource;
        public IFolderDataSource DataSource
        {
            get
            {
                return _DataSource;
            }
            private set
            {
                _DataSource = value;
            }
        }

        public static FolderFlyout Create(TaskbarItem Item, string FolderPath)
        {
            return new FolderFlyout(Item, FolderPath);
        }

        public FolderFlyout(TaskbarItem Item, string FolderPath)
            : this(Item, new FolderDataSource(FolderPath, true))
        {}
        
        TaskbarItem Item;

        public Stopwatch Stat_BinOpenedStopwatch = null;
        public Stopwatch Stat_BinMouseoverStopwatch = null;
        public bool Stat_MouseOverBinOrAeropeek = false;
        public bool Stat_MouseOverBinOrAeropeekNow = false;
        public bool Stat_MouseClickBinOrAeropeek = false;
        
        public FolderFlyout(TaskbarItem Item, IFolderDataSource DataSource)
        {
            this.DataSource = DataSource;
            this.Item = Item;
            
            InitializeComponent();
            TaskbarDock.Utils.CounteractDPI(this);

            this.ShowActivated = false;
            this.Opacity = 0;
            Left = 10; Top = 10;
            this.Visibility = Visibility.Visible;
            SetupDragDrop();

            SourceInitialized += CompleteInitalization;
            myview.DragUpdatedOrdering += RecordDragUpdatedOrdering;

            Item.IsMouseoverChanged += Item_IsMouseoverChanged;
            Item.StatNotifyEvent += Item_StatNotifyEvent;


            this.IsVisibleChanged += (d, e) =>
            {
                if (this.Visibility == System.Windows.Visibility.Visible)
                {
                    TaskbarDock.Utils.QuickTimer(10,  () =>
                    {
                        TaskbarDock.ShellIntegrationInterface.Taskbar.BringToForeground();
                    });
                    TaskbarDock.Utils.QuickTimer(200,  () =>
                    {
                        TaskbarDock.ShellIntegrationInterface.Taskbar.BringToForeground();
                    });
                }
            };

            myview.AnimatedHeightChanged += UpdateRequestedSize;
            myview.AnimatedWidthChanged += UpdateRequestedSize;

            InitDragDrop();


            Item.HotkeyChordLaunched += Item_HotkeyChordLaunched;

            Forms.Timer WatchMouseLeave = new Forms.Timer();
            WatchMouseLeave.Interval = 50;
            WatchMouseLeave.Tick += (d, e) =>
            {
                try
                {
                    if (Stat_BinMouseoverStopwatch == null) { WatchMouseLeave.Stop(); return; }
                    if (IsMouseOver || IsMouseDirectlyOver) return;
                    if (Stat_MouseOverBinOrAeropeekNow) return;
                    if (Stat_BinMouseoverStopwatch != null) Stat_BinMouseoverStopwatch.Stop();
                    WatchMouseLeave.Stop();
                }
                catch (Exception ex)
                {
                    TaskbarDock.Error.Log("Problem measuring status", ex);
                }
            };
            this.PreviewMouseMove += (d, e) =>
            {
                try
                {
                    Stat_MouseOverBinOrAeropeek = true;
                    if (Stat_BinMouseoverStopwatch==null) Stat_BinMouseoverStopwatch = new Stopwatch();
                    Stat_BinMouseoverStopwatch.Start();
                    WatchMouseLeave.Start();
                }
                catch (Exception ex)
                {
                    TaskbarDock.Error.Log("Problem measuring status", ex);
                }
            };
            this.PreviewMouseDown += (d, e) =>
            {
                Stat_MouseClickBinOrAeropeek = true;
            };
            
        }

        void Item_StatNotifyEvent(int EventType, int EventSubType)
        {
            try
            {
                if (Stat_BinOpenedStopwatch == null) return;
                if (EventType == 2)
                {
                    if (EventSubType == 512)
                    {
                        if (Stat_BinMouseoverStopwatch == null) Stat_BinMouseoverStopwatch = new Stopwatch();
                        Stat_BinMouseoverStopwatch.Start();
                        Stat_MouseOverBinOrAeropeek = true;
                        Stat_MouseOverBinOrAeropeekNow = true;
                    }
                    else if (EventSubType == 675)
                    {
                        Stat_MouseOverBinOrAeropeekNow = false;
                        if (Stat_BinMouseoverStopwatch != null && !IsMouseOver && !IsMouseDirectlyOver) Stat_BinMouseoverStopwatch.Stop();
                    }
                    else if (EventSubType == 513 || EventSubType == 514)
                        Stat_MouseClickBinOrAeropeek = true;
                }
            }
            catch (Exception ex)
            {
                TaskbarDock.Error.Log("Problem measuring status", ex);
            }
        }
        public bool Stat_Reached100Opacity = false;
        void Stat_RegisterBinVisible_Start()
        {
            try
            {
                Stat_BinOpenedStopwatch = new Stopwatch();
                Stat_BinOpenedStopwatch.Start();
                Stat_BinMouseoverStopwatch = null;
                Stat_MouseOverBinOrAeropeek = false;
                Stat_MouseClickBinOrAeropeek = false;
                Stat_MouseOverBinOrAeropeekNow = false;
                Stat_Reached100Opacity = ((IFlyout)this).Opacity == 1;
            }
            catch (Exception ex)
            {
                TaskbarDock.Error.Log("Problem measuring status", ex);
            }
        }
        void Stat_RegisterBinVisible_End()
        {
            try
            {
                if (Stat_BinOpenedStopwatch == null) { Stat_BinMouseoverStopwatch = null; return; }
                uint binOpenTime = (uint)Stat_BinOpenedStopwatch.ElapsedMilliseconds;
                Stat_BinOpenedStopwatch = null;
                uint binMouseoverTime = 0;
                if (Stat_BinMouseoverStopwatch != null) binMouseoverTime = (uint)Stat_BinMouseoverStopwatch.ElapsedMilliseconds;
                Stat_BinMouseoverStopwatch = null;

                if (binOpenTime > 30000) return;
                if (binMouseoverTime > 30000) return;
                if (!Stat_Reached100Opacity) return;
                

                if (binOpenTime > 100)
                {
                    Trace.WriteLine("BinStat: " + Title + " _ " + binOpenTime + " _ " + binMouseoverTime);
                    TaskbarDock.Settings.StatusData statusData = TaskbarDock.Settings.TodaysData;
                    statusData.NBinsOpened++;
                    if (binOpenTime >= 200 || Stat_MouseClickBinOrAeropeek) statusData.NBinsOpened_OpenForMinTime++;
                    if (binMouseoverTime >= 150 || Stat_MouseClickBinOrAeropeek) statusData.NBinsOpened_HoverForMinTime++;
                    if (Stat_MouseOverBinOrAeropeek || Stat_MouseClickBinOrAeropeek) statusData.NBinsOpened_ResultMouseover++;
                    if (Stat_MouseClickBinOrAeropeek) statusData.NBinsOpened_ResultClick++;

                    statusData.TAnyBinOpen += binOpenTime;
                    if (binOpenTime >= 200 || Stat_MouseClickBinOrAeropeek) statusData.TAnyBinOpen_OpenForMinTime += Math.Max(200, binOpenTime);
                    if (binMouseoverTime >= 150 || Stat_MouseClickBinOrAeropeek) statusData.TAnyBinOpen_HoverForMinTime += Math.Max(200, binOpenTime);
                    if (Stat_MouseOverBinOrAeropeek || Stat_MouseClickBinOrAeropeek) statusData.TAnyBinOpen_ResultMouseover += binOpenTime;
                    if (Stat_MouseClickBinOrAeropeek) statusData.TAnyBinOpen_ResultClick += binOpenTime;
                    
                    if (binMouseoverTime != 0)
                    {
                        statusData.TMouseInBin += binMouseoverTime;
                        if (binMouseoverTime >= 150 || Stat_MouseClickBinOrAeropeek) statusData.TMouseInBin_HoverForMinTime += binMouseoverTime;
                        if (Stat_MouseClickBinOrAeropeek) statusData.TMouseInBin_ResultClick += binMouseoverTime;
                    }
                }
            }
            catch (Exception ex)
            {
                TaskbarDock.Error.Log("Problem measuring status", ex);
            }
        }
        


        private void InitializeComponent()
        {
            this.AllowsTransparency = true;
                this.Background = System.Windows.Media.Brushes.Transparent;

            this.Title = "";
            this.Height = 0;
            this.Width = 0;
            this.Topmost = true;
            this.WindowStyle = WindowStyle.None;
            this.ShowInTaskbar = false;

            this.ResizeMode = ResizeMode.NoResize;

            this.AllowDrop = true;

            this.WindowStartupLocation = WindowStartupLocation.Manual;

            ShowActivated = false;

            this.Focusable = true;

            myviewcanvas = new Canvas();
            this.Content = myviewcanvas;

            myview = new AnimatedCenteringWrapPanel(this);
            myview.Width = 0;
            myview.Height = 0;
            myviewcanvas.Children.Add(myview);

            this.MouseEnter += new MouseEventHandler(FolderFlyout_MouseEnter);
        }

        void FolderFlyout_MouseEnter(object sender, MouseEventArgs e)
        {
            IntPtr ThumbWindow = RenvaVex.Common.Win32.FindWindow_NoName("TaskListThumbnailWnd", IntPtr.Zero);
            RenvaVex.Common.Win32.PostMessage(ThumbWindow, 0x200, IntPtr.Zero, IntPtr.Zero);
            RenvaVex.Common.Win32.PostMessage(ThumbWindow, 0x2A3, IntPtr.Zero, IntPtr.Zero);
        }
        

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }


        void CompleteInitalization(object sender, EventArgs e)
        {
            Wrappers.FixWindowStyles(this);

            
            DataSource.Changed += DataSource_Changed;
            
                    Sync(true, false);
            
        }

        System.Windows.Forms.Timer SyncTimer = null;
        void DataSource_Changed(IFolderDataSource DataSource)
        {
            this.Dispatcher.BeginInvoke(new Action(SyncDelayed), DispatcherPriority.Normal);
            if (IsActiveUpdated != null) IsActiveUpdated(this);
        }

        void SyncDelayed()
        {
            if (SyncTimer == null)
            {
                SyncTimer = new System.Windows.Forms.Timer();
                SyncTimer.Interval = 100;
                SyncTimer.Tick += new EventHandler((d, e) =>
                {
                    if (AnyTaskbarInDragDrop && !TaskbarDock.ShellIntegrationInterface.Taskbar.Dragging) AnyTaskbarInDragDrop = false;

                    if (AnyUIInDragDrop || AnyTaskbarInDragDrop) return;
                    SyncTimer.Enabled = false;
                    Sync();
                });
            }
            if (!SyncTimer.Enabled) SyncTimer.Enabled = true;
        }

        protected virtual void Sync()
        {
            Sync(false, false);
        }

        bool NextItemAddsToFront = false;

        protected virtual void Sync(bool Force, bool ForceOrderFromDatasource)
        {
            if (AnyTaskbarInDragDrop && !TaskbarDock.ShellIntegrationInterface.Taskbar.Dragging) AnyTaskbarInDragDrop = false;

            if (AnyUIInDragDrop || AnyTaskbarInDragDrop)
            {
                if (!Force)
                {
                    SyncDelayed();
                    return;
                }
            }
            

            #if (TRACE)
            TraceLog.WriteLine("DragElement: Syncing");
            #endif

            bool Modified = true;

            List<string> Links = DataSource.GetList();


            List<UIElement> EnumeratedElements = new List<UIElement>();
            UIElement ThisChild;
            foreach (object o in myview.Children)
            {
                ThisChild = (UIElement)o;
                EnumeratedElements.Add(ThisChild);
            }
            foreach (UIElement o in EnumeratedElements)
            {
                ThisChild = o;
                IFolderIcon CurrentChildIcon = ThisChild as IFolderIcon;
                if (CurrentChildIcon == null)
                {
                    Modified = true;
                    if (myview.Children.Contains(ThisChild)) myview.Children.Remove(ThisChild);
                }
                else if (Utils.ListsContainsCaseInsensitive<string>(Links, CurrentChildIcon.IconPath))
                {
                    Utils.ListsRemoveCaseInsensitive<string>(Links, CurrentChildIcon.IconPath);
                }
                else
                {
                    Modified = true;
                    if (myview.Children.Contains(ThisChild)) myview.Children.Remove(ThisChild);
                }
            }

            foreach (string Link in Links)
            {
                if (System.IO.File.Exists(Link))
                {
                    Modified = true;
                    if (NextItemAddsToFront) AddItem(Link, 0);
                    else AddItem(Link);
                }
            }
            NextItemAddsToFront = false;


            if (ForceOrderFromDatasource)
            {
                DataSource.Reload();
                
                int LinkIndex = -1;
                foreach (string Link in DataSource.GetList())
                {
                    LinkIndex++;
                    int ElementIndex = -1;

                    EnumeratedElements.Clear();
                    foreach (object o in myview.Children)
                    {
                        ThisChild = (UIElement)o;
                        EnumeratedElements.Add(ThisChild);
                    }
                    foreach (UIElement o in EnumeratedElements)
                    {
                        ThisChild = o;
                        ElementIndex++;
                        IFolderIcon CurrentChildIcon = ThisChild as IFolderIcon;

                        if (CurrentChildIcon == null)
                        {
                        }
                        else
                        {
                            if (CurrentChildIcon.IconPath.ToLower() != Link.ToLower())
                            {
                                continue;
                            }
                            try
                            {
                                if (LinkIndex != ElementIndex)
                                {
                                    Modified = true;
                                    myview.Children.Remove(ThisChild);
                                    try
                                    {
                                        myview.Children.Insert(LinkIndex, ThisChild);
                                    }
                                    catch
                                    {
                                        myview.Children.Add(ThisChild);
                                    }
                                }
                            }
                            catch
                            {}
                        }

                    }
                }
            }

            EnumeratedElements.Clear();
            foreach (object o in myview.Children)
            {
                ThisChild = (UIElement)o;
                EnumeratedElements.Add(ThisChild);
            }
            foreach (UIElement o in EnumeratedElements)
            {
                ThisChild = o;
                if (ThisChild is IconViewItem)
                    ((IconViewItem)ThisChild).UpdatePrimaryIconStarVisibility();
            }

            if (Modified)
            {
                this.InvalidateMeasure();
                this.InvalidateArrange();
            }
        }

        void RecordDragUpdatedOrdering(object sender, EventArgs e)
        {
            SaveOrderingChanges();
        }

        void SaveOrderingChanges()
        {
            if (FolderDataSource.FolderNeedsReloading != "" && FolderDataSource.FolderNeedsReloading == DataSource.GetRootFolder()) return;

            if (myview.Children.Count == 0) return;
            List<string> NewOrdering = new List<string>();
            IFolderIcon child;
            foreach (UIElement element in myview.Children)
            {
                child = element as IFolderIcon;
                if (child == null)
                {
                    continue;
                }
                NewOrdering.Add(child.IconPath);
            }

            if (_DataSource!=null)            
                _DataSource.SetOrdering(NewOrdering);
            RenvaVex.Common.Win32.PostMessage(RenvaVex.Common.Win32.HWND_BROADCAST, TaskbarDock.NotificationMessages.PopupsAndSettings.BinnedLinkOrderChanged, IntPtr.Zero, IntPtr.Zero);
        }




        protected UIElement AddItem(string FilePath)
        {
            return AddItem(FilePath, myview.Children.Count);
        }

        protected UIElement AddItem(string FilePath, int Index)
        {
            UIElement element = myview.CreateIcon(Item.Title, FilePath);
            ((IFolderIcon)element).DragBegin += ExistingItem_DragBegin;
            myview.Children.Insert(Index, element);
            return element;
        }
        


        #region IFlyout Members

        public event FlyoutSizeChangeRequest SizeChangeRequest;
        System.Drawing.Size IFlyout.RequestedSize
        {
            get
            {
                return new System.Drawing.Size((int)Math.Round(Utils.OvercompensateDPI(myview.AnimatedWidth)), (int)Math.Round(Utils.OvercompensateDPI(myview.AnimatedHeight)));
            }
        }

        public void UpdateRequestedSize(object sender, EventArgs ea)
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (SizeChangeRequest != null)
                    {
                        SizeChangeRequest(this, ((IFlyout)this).RequestedSize);
                    }
                }));
            }
            catch
            {
                if (SizeChangeRequest != null) SizeChangeRequest(this, ((IFlyout)this).RequestedSize);
            }
        }

        IntPtr IFlyout.WindowHandle
        {
            get { return Wrappers.GetWindowHandle(this); }
        }

        System.Drawing.Rectangle IFlyout.Bounds
        {
            get
            {
                return new System.Drawing.Rectangle((int)this.Left, (int)this.Top, (int)this.Width, (int)this.Height);
            }
            set
            {
                SetBounds(value);
            }
        }

        double IFlyout.Opacity
        {
            get
            {
                return this.Opacity;
            }
            set
            {
                if (value > 0 && ((IFlyout)this).Visible)
                {
                    if (AeroPeekVisibleOnPopup_NeedsDetecting)
                    {
                        AeroPeekVisibleOnPopup = AeroPeek.Visible;
                        AeroPeekAdjustingAllowed = true;
                        AeroPeekVisibleOnPopup_NeedsDetecting = false;
                    }
                }

                
                if (value == 1) Stat_Reached100Opacity = true;
                if (value < 1)
                {
                    if (value < this.Opacity || value == 0) SetLabel(null);
                    ChangeCustomAeroPeekQuickly = false;
                    AeroPeekVisibleOnPopup_NeedsDetecting = true;

                    if (value < this.Opacity || value == 0)
                        RevertCustomAeroPeek(true);
                }
                if (value == 0)
                    ExtendedDragBounds = new System.Drawing.Rectangle();

                this.Opacity = value;
            }
        }

        bool DidInitalHide = false;

        bool IFlyout.Visible
        {
            get
            {
                return this.Visibility == System.Windows.Visibility.Visible;
            }
            set
            {
                #if (TRACE)
                TraceLog.WriteLine("VISIBLE: WPF, Set " + value);
                #endif

                bool WasVis = ((IFlyout)this).Visible;
                if (value && WasVis != false && !DidInitalHide)
                {
                    WasVis = false;
                    DidInitalHide = true;
                }

                if (value == WasVis)
                {
                    return;
                }

                if (value) Stat_RegisterBinVisible_Start();
                else Stat_RegisterBinVisible_End();

                try
                {
                    if (value)
                    {
                        this.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                catch
                { }

                if (!value)
                {
                    ChangeCustomAeroPeekQuickly = false;
                    AeroPeekVisibleOnPopup_NeedsDetecting = true;
                    RevertCustomAeroPeek(true);
                }

                if (value && ((IFlyout)this).Opacity > 0)
                {
                    if (AeroPeekVisibleOnPopup_NeedsDetecting)
                    {
                        AeroPeekVisibleOnPopup = AeroPeek.Visible;
                        AeroPeekAdjustingAllowed = true;
                        AeroPeekVisibleOnPopup_NeedsDetecting = false;
                    }
                }
                if (!value)
                    ExtendedDragBounds = new System.Drawing.Rectangle();

            }
        }

        void IFlyout.Close()
        {
            IsClosing = true;
            Close();
        }

        public static bool AnyUIInDragDrop = false;
        public static bool AnyTaskbarInDragDrop = false;
        
        public bool IsClosing = false;
        void IFlyout.Activate()
        {
            IntPtr CurrentForegound = RenvaVex.Common.Win32.GetForegroundWindow();

            if (uTimeoutPrevious == 0)
                RenvaVex.Common.Win32.SystemParametersInfo(RenvaVex.Common.Win32.SPI_GETFOREGROUNDLOCKTIMEOUT, 0, ref uTimeoutPrevious, 0);
            RenvaVex.Common.Win32.SystemParametersInfo(RenvaVex.Common.Win32.SPI_SETFOREGROUNDLOCKTIMEOUT, 0, (IntPtr)0, 0);


            RenvaVex.Common.Win32.SwitchToThisWindow(Wrappers.GetWindowHandle(this), true);
            Utils.QuickTimer(200, new Action(() =>
            {
                RenvaVex.Common.Win32.SystemParametersInfo(RenvaVex.Common.Win32.SPI_SETFOREGROUNDLOCKTIMEOUT, 0, (IntPtr)uTimeoutPrevious, 0);
            }));
            Trace.WriteLine("ACTIVATION: Activating Flyout HWND " + Wrappers.GetWindowHandle(this) + "/  Current: " + CurrentForegound);
            System.Windows.Input.Keyboard.Focus(this);
        }

        static uint uTimeoutPrevious = 0;

        void IFlyout.BringToForeground()
        {
            if (ExtendedDragDrop != null) Wrappers.BringToForeground(ExtendedDragDrop);
        }

        void IFlyoutInitalizable.PopupInitalize()
        {
            try
            {
                myview.AnimationsEnabled = false;
                bool IsRefreshed = false;
                if (FolderDataSource.FolderNeedsReloading != "" && FolderDataSource.FolderNeedsReloading == DataSource.GetRootFolder())
                {
                    _DataSource.Reload();
                    IsRefreshed = true;
                    FolderDataSource.FolderNeedsReloading = "";
                }

                
                _DataSource.Update();
                Sync(true, IsRefreshed);
                this.InvalidateArrange();
                this.UpdateLayout();
                myview.AnimationsEnabled = true;


                foreach (UIElement element in myview.Children)
                {
                    SkinImage image = element as SkinImage;
                    if (image == null)
                    {
                        continue;
                    }

                    image.MouseOver = false;
                }

                if (Item.PinnedLinkPath == "" || !System.IO.File.Exists(Item.PinnedLinkPath)) return;

                string OriginalFileName = Utils.GetLocalizedNameOfLink(Item.PinnedLinkPath);
                string CopyFolder = System.IO.Path.Combine(Directories.PinnedLinksFolders.BinnedApps, Item.Title);
                string NewFilePath = System.IO.Path.Combine(CopyFolder, OriginalFileName);
                if (!System.IO.File.Exists(NewFilePath))
                {
                    NextItemAddsToFront = true;
                    System.IO.File.Copy(Item.PinnedLinkPath, NewFilePath, true);
                    NextItemAddsToFront = true;
                    _DataSource.Update();
                }


                double w = this.Width;
                this.Width = 10;
                this.Width = w;
            }
            catch (Exception ex)
            {
                myview.AnimationsEnabled = true;
                TaskbarDock.Error.Log("Problem initializing popup", ex);
            }
        }

        void IFlyoutInitalizable.PopupUninitalize()
        {
        }

        public event IsActiveUpdatedHandler IsActiveUpdated;
        bool IFlyout.IsActive
        {
            get
            {
                if (DataSource == null) return false;
                List<string> Items = DataSource.GetList();
                if (Items.Count == 0) return false;
                if (Items.Count > 1) return true;
                else return Items[0].ToLower() != PrimaryIconPath.ToLower();
            }
        }

        string _PrimaryIconPath = null;
        public string PrimaryIconPath
        {
            get
            {
                if (_PrimaryIconPath == null)
                {
                    try
                    {
                        string FirstLinkName = "";

                        try
                        {
                            if (Item.PinnedLinkPath != "")
                                FirstLinkName = Utils.GetLocalizedNameOfLink(Item.PinnedLinkPath);
                        }
                        catch
                        { }

                        if (FirstLinkName == "")
                        {
                            FirstLinkName = Item.Title + ".website";
                            if (!System.IO.File.Exists(System.IO.Path.Combine(Directories.PinnedLinksFolders.BinnedApps, Item.Title, FirstLinkName))) FirstLinkName = Item.Title + ".lnk";
                        }

                        string RootFolder = System.IO.Path.Combine(Directories.PinnedLinksFolders.BinnedApps, Item.Title);
                        _PrimaryIconPath = System.IO.Path.Combine(RootFolder, FirstLinkName);
                    }
                    catch
                    { }
                }

                if (_PrimaryIconPath == null) _PrimaryIconPath = "";
                return _PrimaryIconPath;
            }
            set
            {
                if (value != "") _PrimaryIconPath = value;
                if (IsActiveUpdated != null)
                    IsActiveUpdated(this);
            }
        }
        #endregion

        #region DragDrop
        Window ExtendedDragDrop;

        private void SetupDragDrop()
        {
            this.DragEnter += UI_DragEnter;
            this.DragOver += UI_DragOver;
            this.DragLeave += UI_DragLeave;
            this.Drop += UI_Drop;
            this.QueryContinueDrag += UI_QueryContinueDrag;
            this.GiveFeedback += UI_GiveDragDropFeedback;

            ExtendedDragBoundsDelayedTimer = new Forms.Timer();
            ExtendedDragBoundsDelayedTimer.Interval = 200;
            ExtendedDragBoundsDelayedTimer.Tick += (d, e) =>
            {
                ExtendedDragBoundsDelayedTimer.Enabled = false;
                if (ExtendedDragBoundsDelayed != null)
                {
                    System.Drawing.Rectangle Bounds = (System.Drawing.Rectangle)ExtendedDragBoundsDelayed;
                    ExtendedDragBoundsDelayed = null;
                    ExtendedDragBoundsInternal = Bounds;
                }
            };

            ExtendedDragDrop = new DragExtender();
            ExtendedDragDrop.Topmost = true;
            ExtendedDragDrop.DragEnter += UI_DragEnter;
            ExtendedDragDrop.DragOver += UI_DragOver;
            ExtendedDragDrop.DragLeave += UI_DragLeave;
            ExtendedDragDrop.Drop += UI_Drop;
            ExtendedDragDrop.QueryContinueDrag += UI_QueryContinueDrag;
            ExtendedDragDrop.Visibility = System.Windows.Visibility.Hidden;
            ExtendedDragDrop.SourceInitialized += (d, e) =>
            {
                try
                {
                    IntPtr MyHandle = Wrappers.GetWindowHandle(this);
                    if (MyHandle != IntPtr.Zero)
                        RenvaVex.Common.Win32.SetWindowLong(Wrappers.GetWindowHandle(ExtendedDragDrop), unchecked((uint)RenvaVex.Common.Win32.GWL_HWNDPARENT), (uint)(int)MyHandle);
                }
                catch
                {
                }
            };
            this.Closed += (d, e) =>
            {
                try
                {
                    if (ExtendedDragDrop != null)
                        ExtendedDragDrop.Close();
                }
                catch
                { }
            };
            SetTaskbarBlockCloseHook(this);
            SetKeyboardHook(this);
            SetTaskbarDragDropHook(ExtendedDragDrop);
        }
        static readonly int TDM_TASKBARDRAG_DRAGENTER = RenvaVex.Common.Win32.RegisterWindowMessage("TaskbarDock::TaskbarDrag_DragEnter");
        static readonly int TDM_TASKBARDRAG_DRAGOVER = RenvaVex.Common.Win32.RegisterWindowMessage("TaskbarDock::TaskbarDrag_DragOver");
        static readonly int TDM_TASKBARDRAG_DRAGEXIT = RenvaVex.Common.Win32.RegisterWindowMessage("TaskbarDock::TaskbarDrag_DragExit");
        static readonly int TDM_TASKBARDRAG_DRAGDROP = RenvaVex.Common.Win32.RegisterWindowMessage("TaskbarDock::TaskbarDrag_DragDrop");



        private void SetTaskbarDragDropHook(Window window)
        {
            IntPtr hwnd = Wrappers.GetWindowHandle(window);
            if (hwnd != IntPtr.Zero)
            {
                HwndSource.FromHwnd(hwnd).AddHook(this.TaskbarDragDropWindowHook);
            }
            else
            {
                window.SourceInitialized += (d, e) =>
                {
                    HwndSource.FromHwnd(Wrappers.GetWindowHandle(window)).AddHook(this.TaskbarDragDropWindowHook);
                };
            }
        }

        private void SetTaskbarBlockCloseHook(Window window)
        {
            IntPtr hwnd = Wrappers.GetWindowHandle(window);
            if (hwnd != IntPtr.Zero)
            {
                HwndSource.FromHwnd(hwnd).AddHook(this.TaskbarBlockCloseWindowHook);
            }
            else
            {
                window.SourceInitialized += (d, e) =>
                {
                    HwndSource.FromHwnd(Wrappers.GetWindowHandle(window)).AddHook(this.TaskbarBlockCloseWindowHook);
                };
            }
        }

        private void SetKeyboardHook(Window window)
        {
            IntPtr hwnd = Wrappers.GetWindowHandle(window);
            if (hwnd != IntPtr.Zero)
            {
                HwndSource.FromHwnd(hwnd).AddHook(this.KeyboardWindowHook);
            }
            else
            {
                window.SourceInitialized += (d, e) =>
                {
                    HwndSource.FromHwnd(Wrappers.GetWindowHandle(window)).AddHook(this.KeyboardWindowHook);
                };
            }
        }


        IDataObject DataObjectForSimulatedDrag = null;

        IDataObject CreateDataObjectForSimulatedDrag()
        {
            IDataObject ido = null;
            try
            {
                DragSourceHelper.AllowDropDescription(true);
                if (!System.IO.Directory.Exists(Directories.TemporaryDragLinks))
                    System.IO.Directory.CreateDirectory(Directories.TemporaryDragLinks);

                object shellDataObject = TaskbarDock.NativeMethods.GetDataObject(Directories.TemporaryDragLinks);
                if (shellDataObject == null)
                {
                    shellDataObject = new DragDropLib.DataObject();
                }

                ido = new System.Windows.DataObject(shellDataObject);

                if (ido != null)
                {
                    using (System.Drawing.Bitmap BlankBmp = new System.Drawing.Bitmap(2, 2, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                        WpfDataObjectExtensions.SetDragImage(ido, Utils.ConvertBitmapToImageSource(BlankBmp), new Point(0, 0));
                }
            }
            catch
            {

            }
            return ido;
        }


        private IntPtr KeyboardWindowHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x87 /*WM_GETDLGCODE*/)
            {
                handled = true;
                return (IntPtr)4; //DLGC_WANTALLKEYS
            }
            else if (msg == 0x7B /*WM_CONTEXTMENU*/)
            {
                handled = true;
                return IntPtr.Zero;
            }
            return IntPtr.Zero;
        }



        private IntPtr TaskbarBlockCloseWindowHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == RenvaVex.Common.Win32.WM_SYSCOMMAND && (long)wParam == 0xF060 /* SC_CLOSE */)
            {
                if (!IsClosing)
                {
                    handled = true;
                    return IntPtr.Zero;
                }
                return IntPtr.Zero;
            }
            return IntPtr.Zero;
        }
        private IntPtr TaskbarDragDropWindowHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == RenvaVex.Common.Win32.WM_SYSCOMMAND && (long)wParam == 0xF060 /* SC_CLOSE */)
            {
                handled = true;
                return IntPtr.Zero;
            }
            if (msg == TDM_TASKBARDRAG_DRAGENTER)
            {
                #if (TRACE)
                TraceLog.WriteLine("TaskbarDrag: Enter");
                #endif
                
                if (TaskbarDock.Settings.LockBins)
                {
                    handled = true;
                    return (IntPtr)0;
                }
                string TaskbarDraggingItem = RenvaVex.Common.RegistryUtils.LoadCU(Registry.AppIntegrationData, Registry.IPC.TaskbarDraggingItem);

                try
                {
                    if (TaskbarDraggingItem != "" && !System.IO.File.Exists(TaskbarDraggingItem))
                    {
                        TaskbarDraggingItem = "";
                    }
                }
                catch
                {
                }

                Unified_BeginDrag(DragOrigin.Taskbar, TaskbarDraggingItem);
                
                Unified_DragEnter();



                if (CurrentDragOrigin != DragOrigin.Taskbar)
                {
                    RenvaVex.Common.Win32.SetProp(Wrappers.GetWindowHandle(this), "TaskbarDock::DropTarget_BadTarget", (IntPtr)1);
                    RenvaVex.Common.Win32.SetProp(Wrappers.GetWindowHandle(ExtendedDragDrop), "TaskbarDock::DropTarget_BadTarget", (IntPtr)1);
                }
                else
                {
                    RenvaVex.Common.Win32.RemoveProp(Wrappers.GetWindowHandle(this), "TaskbarDock::DropTarget_BadTarget");
                    RenvaVex.Common.Win32.RemoveProp(Wrappers.GetWindowHandle(ExtendedDragDrop), "TaskbarDock::DropTarget_BadTarget");
                }

                AnyTaskbarInDragDrop = true;
                TaskbarInDragDrop = true;
                if (DataObjectForSimulatedDrag == null) DataObjectForSimulatedDrag = CreateDataObjectForSimulatedDrag();
                RenvaVex.Common.Win32.Point p = new RenvaVex.Common.Win32.Point();
                RenvaVex.Common.Win32.GetCursorPos(ref p);

                if (DataObjectForSimulatedDrag != null)
                {
                    try
                    {
                        if (CurrentDragOrigin == DragOrigin.Taskbar) 
                            WpfDataObjectExtensions.SetDropDescription(DataObjectForSimulatedDrag, DropImageType.Link, "Pin to %1", Item.Title);
                        else if (CurrentDragItemIsGrouppedPinnedItem)
                            WpfDataObjectExtensions.SetDropDescription(DataObjectForSimulatedDrag, DropImageType.None, "%1 cannot be pinned within other groups", "Shortcut groups");
                        else if (TaskbarDraggingItem == "")
                        {
                            string TaskbarTitle = TaskbarDock.ShellIntegrationInterface.Taskbar.DraggingItem;
                            bool IsCPrompt = TaskbarTitle == "Command Prompt" || TaskbarTitle == "cmd" || TaskbarDock.ShellIntegrationInterface.Taskbar.DraggingItem == "cmd.exe";

                            if (IsCPrompt)
                                WpfDataObjectExtensions.SetDropDescription(DataObjectForSimulatedDrag, DropImageType.None, "\"Command Prompt\" cannot be pinned.", "");
                            else
                                WpfDataObjectExtensions.SetDropDescription(DataObjectForSimulatedDrag, DropImageType.None, "Unable to retrieve link to drag. Please try again.", "");
                        }
                        else
                            WpfDataObjectExtensions.SetDropDescription(DataObjectForSimulatedDrag, DropImageType.Move, "Already pinned to %1", Item.Title);

                        DragSourceHelper.InvalidateDragImage(DataObjectForSimulatedDrag);
                    }
                    catch
                    {
                    }
                    DropTargetHelper.DragEnter(this, DataObjectForSimulatedDrag, new System.Windows.Point(p.x - this.Left, p.y - this.Top - 1), DragDropEffects.Link);
                    DropTargetHelper.DragOver(new System.Windows.Point(p.x - this.Left, p.y - this.Top), DragDropEffects.Link);
                    DragSourceHelper.InvalidateDragImage(DataObjectForSimulatedDrag);
                    DropTargetHelper.DragOver(new System.Windows.Point(p.x - this.Left, p.y - this.Top), DragDropEffects.Link);
                    RenvaVex.Common.Win32.PostMessage(hwnd, TDM_TASKBARDRAG_DRAGOVER, IntPtr.Zero, IntPtr.Zero);
                }
                handled = true;
                return (IntPtr)1;
            }
            else if (msg == TDM_TASKBARDRAG_DRAGOVER)
            {
                RenvaVex.Common.Win32.Point p = new RenvaVex.Common.Win32.Point();
                RenvaVex.Common.Win32.GetCursorPos(ref p);

                if (DataObjectForSimulatedDrag != null)
                {

                    DragSourceHelper.InvalidateDragImage(DataObjectForSimulatedDrag);
                    DropTargetHelper.DragOver(new System.Windows.Point(p.x - this.Left, p.y - this.Top), DragDropEffects.Link);
                }



                if (CurrentDragOrigin != DragOrigin.Taskbar) return IntPtr.Zero;
                TraceLog.WriteLine("TaskbarDrag: Over");
                
                Unified_DragOver();
                                
                handled = true;                
                return (IntPtr)1;
            }
            else if (msg == TDM_TASKBARDRAG_DRAGEXIT)
            {
                RenvaVex.Common.Win32.RemoveProp(Wrappers.GetWindowHandle(this), "TaskbarDock::DropTarget_BadTarget");
                RenvaVex.Common.Win32.RemoveProp(Wrappers.GetWindowHandle(ExtendedDragDrop), "TaskbarDock::DropTarget_BadTarget");

                if (DataObjectForSimulatedDrag != null)
                {
                    DropTargetHelper.DragLeave();
                    DataObjectForSimulatedDrag = null;
                }

                if (CurrentDragOrigin != DragOrigin.Taskbar)
                {
                    AnyTaskbarInDragDrop = false;
                    TaskbarInDragDrop = false;
                    return IntPtr.Zero;
                }
                TraceLog.WriteLine("TaskbarDrag: Exit");
                Unified_DragLeave();
                Unified_EndDrag();

                AnyTaskbarInDragDrop = false;
                TaskbarInDragDrop = false;
                handled = true;
                return (IntPtr)1;
            }
            else if (msg == TDM_TASKBARDRAG_DRAGDROP)
            {
                RenvaVex.Common.Win32.RemoveProp(Wrappers.GetWindowHandle(this), "TaskbarDock::DropTarget_BadTarget");
                RenvaVex.Common.Win32.RemoveProp(Wrappers.GetWindowHandle(ExtendedDragDrop), "TaskbarDock::DropTarget_BadTarget");

                if (DataObjectForSimulatedDrag != null)
                {
                    DropTargetHelper.DragLeave();
                    DataObjectForSimulatedDrag = null;
                }

                if (CurrentDragOrigin != DragOrigin.Taskbar)
                {
                    AnyTaskbarInDragDrop = false;
                    TaskbarInDragDrop = false;
                    return IntPtr.Zero;
                }

                TraceLog.WriteLine("TaskbarDrag: Drop");
                
                
                ShellIntegrationInterface.SendCommunication(TaskbarDock.NotificationMessages.PopupsAndSettings.SetPopup, (IntPtr)Item.CommunicationToken, (IntPtr)1);

                bool Dropped = Unified_DragDrop();
                Unified_EndDrag();

                AnyTaskbarInDragDrop = false;
                TaskbarInDragDrop = false;
                handled = true;
                if (!Dropped) return (IntPtr)0;
                return (IntPtr)1;
            }
            return IntPtr.Zero;
        }




        bool AllowInternalDragDropImage = true;
        DropTargetType DropFinishedOverType = DropTargetType.None;







        enum DropTargetType
        {
            Taskbar,
            Bin,
            Ourself,
            None
        }

        bool UIInDragDrop = false;
        bool TaskbarInDragDrop = false;
        bool IsShiftDrag = false;
        public System.Drawing.Rectangle ExtendedDragBounds
        {
            get
            {
                if (ExtendedDragBoundsDelayed != null)
                    return (System.Drawing.Rectangle)ExtendedDragBoundsDelayed;
                else return ExtendedDragBoundsInternal;
            }
            set
            {
                if (!value.IsEmpty || ExtendedDragDrop.Visibility == System.Windows.Visibility.Hidden)
                {
                    ExtendedDragBoundsDelayed = null;
                    ExtendedDragBoundsInternal = value;
                    try
                    {
                        if (ExtendedDragBoundsDelayedTimer != null)
                            ExtendedDragBoundsDelayedTimer.Enabled = false;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        ExtendedDragBoundsDelayed = value;

                        try
                        {
                            if (ExtendedDragBoundsDelayedTimer != null)
                            {
                                if (!ExtendedDragBoundsDelayedTimer.Enabled)
                                    ExtendedDragBoundsDelayedTimer.Enabled = true;
                            }
                        }
                        catch
                        {
                            ExtendedDragBoundsInternal = value;
                        }
                    }
                    catch
                    { }
                }
            }
        }

        object ExtendedDragBoundsDelayed = null;
        Forms.Timer ExtendedDragBoundsDelayedTimer = null;
        public System.Drawing.Rectangle ExtendedDragBoundsInternal
        {
            get
            {
                if (ExtendedDragDrop.Visibility == System.Windows.Visibility.Hidden) return new System.Drawing.Rectangle();
                if (ExtendedDragBoundsDelayed != null)
                    return (System.Drawing.Rectangle)ExtendedDragBoundsDelayed;
                return new System.Drawing.Rectangle((int)ExtendedDragDrop.Left, (int)ExtendedDragDrop.Top, (int)ExtendedDragDrop.Width, (int)ExtendedDragDrop.Height);
            }
            set
            {
                ExtendedDragBoundsDelayed = null;
                if (value.IsEmpty && ExtendedDragDrop.Visibility != System.Windows.Visibility.Hidden) ExtendedDragDrop.Visibility = System.Windows.Visibility.Hidden;
                else if (!value.IsEmpty)
                {
                    System.Drawing.Rectangle Bounds = value;

                    if (!BoundsSpecifiedByController.IsEmpty) Bounds = System.Drawing.Rectangle.Inflate(BoundsSpecifiedByController, 4, 4);

                    ExtendedDragDrop.Left = Bounds.Left;
                    ExtendedDragDrop.Top = Bounds.Top;
                    ExtendedDragDrop.Width = Bounds.Width;
                    ExtendedDragDrop.Height = Bounds.Height;
                    if (ExtendedDragDrop.Visibility == System.Windows.Visibility.Hidden)
                    {
                        ExtendedDragDrop.Visibility = System.Windows.Visibility.Visible;
                    }

                    Wrappers.BringToForeground(ExtendedDragDrop);
                }
            }
        }
        

        int CurrentPID = 0;
        string CurrentDragItem = "";
        UIElement CurrentDragUIElement = null;
        Point CurrentDragUIElementPoint = new Point();
        DragOrigin CurrentDragOrigin = DragOrigin.None;
        bool CurrentDragItemIsPrimary = false;
        bool CurrentDragItemIsGrouppedPinnedItem = false;

        void ExistingItem_DragBegin(object sender, EventArgs e)
        {
            IFolderIcon Icon = sender as IFolderIcon;
            if (Icon == null) return;
            DoDragDrop(Icon);
        }

        void DoDragDrop(IFolderIcon Icon)
        {
            DoDragDrop(Icon, false);
        }

        void DoDragDrop(IFolderIcon Icon, bool InitalizeLibrariesOnly)
        {
            if (TaskbarDock.Settings.LockBins)
            {
                return;
            }
            try
            {
                if (Icon.IconPath == "") return;
                if (!System.IO.File.Exists(Icon.IconPath)) return;
            }
            catch
            { }

            

            if (TaskbarDock.DWM.IsCompositionEnabled)
                Wrappers.DismissAeroPeek();

            
            DropFinishedOverType = DropTargetType.None;
            Unified_BeginDrag(DragOrigin.Internal, Icon.IconPath);
            
            string ItemToDrag = Icon.IconPath;
            if (ItemToDrag.ToLower().EndsWith(".lnk"))
            {
                try
                {
                    TaskbarDock.ShellUtils.Link link = TaskbarDock.ShellUtils.LinkUtils.LoadLink(Icon.IconPath);
                    if (link != null)
                    {
                        if (link.TargetPathResolved != "" && link.TargetArguments == "" && link.TargetModelID == "" && !link.TargetPathResolved.ToLower().EndsWith(".exe"))
                            ItemToDrag = link.TargetPathResolved;
                    }
                }
                catch
                { }
            }

            DragSourceHelper.AllowDropDescription(true);
            object shellDataObject = TaskbarDock.NativeMethods.GetDataObject(ItemToDrag);
            if (shellDataObject == null)
            {
                shellDataObject = new DragDropLib.DataObject();
            }

            IDataObject ido = new System.Windows.DataObject(shellDataObject);


            #region Support common formats
            WpfDataObjectExtensions.SetDataEx(ido, System.Windows.DataFormats.Text, ItemToDrag);
            WpfDataObjectExtensions.SetDataEx(ido, System.Windows.DataFormats.UnicodeText, ItemToDrag);
            WpfDataObjectExtensions.SetDataEx(ido, "FileName", new string[] { ItemToDrag });
            WpfDataObjectExtensions.SetDataEx(ido, "FileNameW", new string[] { ItemToDrag });
            WpfDataObjectExtensions.SetDataEx(ido, System.Windows.DataFormats.FileDrop, new string[] { ItemToDrag });
            #endregion

            System.Drawing.Bitmap BitmapOfPopupDrag = null;
            const int DPI_X = 96;
            const int DPI_Y = 96;
            Size RenderSize = CurrentDragUIElement.RenderSize;
            RenderTargetBitmap renderBitmapDefaultDrag = new RenderTargetBitmap((int)RenderSize.Width, (int)RenderSize.Height, DPI_X, DPI_Y, PixelFormats.Pbgra32);
            DrawingVisual drawingVisualDefaultDrag = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisualDefaultDrag.RenderOpen())
            {
                VisualBrush visualBrush = new VisualBrush(CurrentDragUIElement);
                drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(0, 0), new Size(RenderSize.Width, RenderSize.Height)));
            }
            renderBitmapDefaultDrag.Render(drawingVisualDefaultDrag);
            BitmapOfPopupDrag = Utils.ConvertImageSourceToBitmap(renderBitmapDefaultDrag);
                        
            bool IsPrimaryIcon = false;
            try
            {
                if (Item.PinnedLinkPath != "")
                {
                    string OriginalFileName = Utils.GetLocalizedNameOfLink(Item.PinnedLinkPath);
                    string CopyFolder = System.IO.Path.Combine(Directories.PinnedLinksFolders.BinnedApps, Item.Title);
                    string NewFilePath = System.IO.Path.Combine(CopyFolder, OriginalFileName);
                    if (NewFilePath.ToLower() == Icon.IconPath.ToLower())
                        IsPrimaryIcon = true;
                }
            }
            catch
            {
            }
            if (!IsPrimaryIcon)
            {
                using (System.Drawing.Bitmap DragImage = new System.Drawing.Bitmap(10, 10, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                    WpfDataObjectExtensions.SetDragImage(ido, Utils.ConvertBitmapToImageSource(DragImage), new Point(0, 0));
            }

            System.Drawing.Rectangle DefaultDraggingBounds = System.Drawing.Rectangle.Inflate(this.BoundsSpecifiedByController, 6, 6);
            ExtendedDragBounds = DefaultDraggingBounds;


            if (BitmapOfPopupDrag != null)
            {
                AllowInternalDragDropImage = true;
                System.Threading.Thread DragImageThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(DragDropImageThreadProc));
                try
                {
                    DragImageThread.SetApartmentState(System.Threading.ApartmentState.STA);
                }
                catch { }
                DragImageThread.Start(BitmapOfPopupDrag);
                BitmapOfPopupDrag = null;
            }

            if (CurrentDragUIElement != null)
                CurrentDragUIElement.Visibility = System.Windows.Visibility.Hidden;
            
            string EndFile = new System.IO.FileInfo(Icon.IconPath).Name;
            if (!EndFile.ToLower().EndsWith(".lnk") && !EndFile.ToLower().EndsWith(".website") && !EndFile.ToLower().EndsWith(".url")) EndFile += ".lnk";
            string FileCopyLocation = System.IO.Path.Combine(Directories.PinnedLinksFolders.TaskbarPinnedApps, EndFile);
            bool IsInTaskbarAlready = System.IO.File.Exists(FileCopyLocation);

            
            RenvaVex.Common.Win32.GlobalKillAtom("TaskbarDock::DragDropSuccess");
            RenvaVex.Common.Win32.GlobalAddAtom("TaskbarDock::InBinDrag");
            
            Forms.Timer tmrDragChecker = null;

            if (IsPrimaryIcon)
            {
                CurrentDragItemIsPrimary = IsPrimaryIcon;
                if (DataObjectForSimulatedDrag == null) DataObjectForSimulatedDrag = CreateDataObjectForSimulatedDrag();
                WpfDataObjectExtensions.SetDropDescription(DataObjectForSimulatedDrag, DropImageType.Invalid, "", "");
                DragSourceHelper.InvalidateDragImage(DataObjectForSimulatedDrag);
                DropTargetHelper.DragEnter(this, DataObjectForSimulatedDrag, Utils.CounteractDPI(Mouse.GetPosition(this)), DragDropEffects.Move);
                bool InvalidateNext = true;
                tmrDragChecker = new Forms.Timer();
                tmrDragChecker.Interval = 1;
                tmrDragChecker.Tick += (d, e) =>
                {
                    Point pt = Utils.CounteractDPI(Mouse.GetPosition(this));
                    if (InvalidateNext) DragSourceHelper.InvalidateDragImage(DataObjectForSimulatedDrag);
                    if (UIInDragDrop)
                    {
                        WpfDataObjectExtensions.SetDropDescription(DataObjectForSimulatedDrag, DropImageType.Invalid, "", "");
                        DragSourceHelper.InvalidateDragImage(DataObjectForSimulatedDrag);
                        InvalidateNext = true;
                        DropTargetHelper.DragOver(Utils.CounteractDPI(Mouse.GetPosition(this)), DragDropEffects.Move);
                    }
                    else
                    {
                        WpfDataObjectExtensions.SetDropDescription(DataObjectForSimulatedDrag, DropImageType.None, "The %1 of a group cannot be removed", "primary icon");
                        DragSourceHelper.InvalidateDragImage(DataObjectForSimulatedDrag);
                        InvalidateNext = true;
                        DropTargetHelper.DragOver(Utils.CounteractDPI(Mouse.GetPosition(this)), DragDropEffects.Move);
                    }
                };
                tmrDragChecker.Start();
            }

            LastLocalDragDropObject = ido;
            WpfDataObjectExtensions.SetDropDescription(LastLocalDragDropObject, DropImageType.None, "", "");
            DragDropEffects result = DragDropEffects.None;
            try
            {
                DragDropEffects Effects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;
                if (IsPrimaryIcon)
                    Effects = DragDropEffects.None;
                result = InitalizeLibrariesOnly ? result : DragDrop.DoDragDrop(this, LastLocalDragDropObject, Effects);
            }
            catch
            {
            }
            LastLocalDragDropObject = null;

            if (IsPrimaryIcon)
                DropTargetHelper.DragLeave();

            if (tmrDragChecker != null) tmrDragChecker.Stop();
            DataObjectForSimulatedDrag = null;

            CurrentDragItemIsPrimary = false;
            
            ExtendedDragBounds = new System.Drawing.Rectangle();

            Unified_EndDrag();


            if (result != DragDropEffects.None && (DropFinishedOverType == DropTargetType.Taskbar || DropFinishedOverType == DropTargetType.Bin))
            {
                if (RenvaVex.Common.Win32.GlobalFindAtom("TaskbarDock::DragDropSuccess") != 0)
                {
                    if (!IsPrimaryIcon)
                    {
                        string IconPathToDelete = Icon.IconPath;
                        Forms.Timer DelayDelete = new Forms.Timer();
                        DelayDelete.Interval = 250;
                        if (Icon.Running && DropFinishedOverType == DropTargetType.Taskbar)
                            DelayDelete.Interval = 500;
                        DelayDelete.Tick += (d, e) =>
                        {
                            DelayDelete.Stop();
                            try
                            {
                                System.IO.File.Delete(IconPathToDelete);
                            }
                            catch
                            { }
                            SyncDelayed();
                        };
                        DelayDelete.Start();
                    }
                }
            }
            RenvaVex.Common.Win32.GlobalKillAtom("TaskbarDock::DragDropSuccess");
            RenvaVex.Common.Win32.GlobalKillAtom("TaskbarDock::InBinDrag");
            DropFinishedOverType = DropTargetType.None;

            TaskbarDock.ShellIntegrationInterface.Taskbar.Activate();
        }
        
        private void InitDragDrop()
        {
            string ItemToDrag = Directories.BinnyAppData;

            DragSourceHelper.AllowDropDescription(true);
            object ido = TaskbarDock.NativeMethods.GetDataObject(ItemToDrag);
            if (ido == null)
            {
                ido = new DragDropLib.DataObject();
            }
            IDataObject data = new System.Windows.DataObject(ido);

            #region Support common formats
            WpfDataObjectExtensions.SetDataEx(data, System.Windows.DataFormats.Text, ItemToDrag);
            WpfDataObjectExtensions.SetDataEx(data, System.Windows.DataFormats.UnicodeText, ItemToDrag);
            WpfDataObjectExtensions.SetDataEx(data, "FileName", new string[] { ItemToDrag });
            WpfDataObjectExtensions.SetDataEx(data, "FileNameW", new string[] { ItemToDrag });
            WpfDataObjectExtensions.SetDataEx(data, System.Windows.DataFormats.FileDrop, new string[] { ItemToDrag });
            #endregion

            System.Drawing.Bitmap BitmapOfPopupDrag = null;
            const int DPI_X = 96;
            const int DPI_Y = 96;
            Size RenderSize = new Size(100, 100);
            RenderTargetBitmap renderBitmapDefaultDrag = new RenderTargetBitmap((int)RenderSize.Width, (int)RenderSize.Height, DPI_X, DPI_Y, PixelFormats.Pbgra32);
            DrawingVisual drawingVisualDefaultDrag = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisualDefaultDrag.RenderOpen())
            {
                System.Windows.Media.SolidColorBrush TmpBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 100, 100, 100));
                drawingContext.DrawRectangle(TmpBrush, null, new Rect(new Point(0, 0), new Size(RenderSize.Width, RenderSize.Height)));
            }
            renderBitmapDefaultDrag.Render(drawingVisualDefaultDrag);
            BitmapOfPopupDrag = Utils.ConvertImageSourceToBitmap(renderBitmapDefaultDrag);



            using (System.Drawing.Bitmap DragImage = new System.Drawing.Bitmap(10, 10, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                WpfDataObjectExtensions.SetDragImage(data, Utils.ConvertBitmapToImageSource(DragImage), new Point(0, 0));

            RenvaVex.Common.Win32.GlobalKillAtom("TaskbarDock::DragDropSuccess");

            if (DataObjectForSimulatedDrag == null) DataObjectForSimulatedDrag = CreateDataObjectForSimulatedDrag();
            WpfDataObjectExtensions.SetDropDescription(DataObjectForSimulatedDrag, DropImageType.Invalid, "", "");
            DragSourceHelper.InvalidateDragImage(DataObjectForSimulatedDrag);
            DropTargetHelper.DragEnter(this, DataObjectForSimulatedDrag, Utils.CounteractDPI(Mouse.GetPosition(this)), DragDropEffects.Move);

            DropTargetHelper.DragOver(Utils.CounteractDPI(Mouse.GetPosition(this)), DragDropEffects.Move);
            WpfDataObjectExtensions.SetDropDescription(DataObjectForSimulatedDrag, DropImageType.Invalid, "", "");
            DragSourceHelper.InvalidateDragImage(DataObjectForSimulatedDrag);
            DropTargetHelper.DragLeave();


            RenvaVex.Common.Win32.GlobalKillAtom("TaskbarDock::DragDropSuccess");
            RenvaVex.Common.Win32.GlobalKillAtom("TaskbarDock::InBinDrag");
            DropFinishedOverType = DropTargetType.None;
        }

        public void DragDropImageThreadProc(object param)
        {
            System.Drawing.Bitmap BitmapOfPopupDrag = param as System.Drawing.Bitmap;
            if (BitmapOfPopupDrag == null) return;
            BitmapSource bmp = Utils.ConvertBitmapToImageSource(BitmapOfPopupDrag);
            BitmapOfPopupDrag.Dispose();
            BitmapOfPopupDrag = null;
            try
            {
                System.Threading.Thread.CurrentThread.SetApartmentState(System.Threading.ApartmentState.STA);
            }
            catch { }
            try
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;
            }
            catch { }


            IntPtr hwndDrag = IntPtr.Zero;
            Window DragDropWindow = new System.Windows.Window();
            DragDropWindow.AllowsTransparency = true; DragDropWindow.WindowStyle = System.Windows.WindowStyle.None;
            DragDropWindow.Background = Brushes.Transparent;
            DragDropWindow.Visibility = System.Windows.Visibility.Hidden;
            DragDropWindow.Topmost = true;
            DragDropWindow.ShowInTaskbar = false;
            DragDropWindow.ShowActivated = false;
            DragDropWindow.WindowStartupLocation = WindowStartupLocation.Manual;            
            DragDropWindow.SourceInitialized += (d, f) =>
            {
                hwndDrag = Wrappers.GetWindowHandle(DragDropWindow);
                Wrappers.SetNoActivateStyle(DragDropWindow, true);
            };
            DragDropWindow.Width = bmp.Width; DragDropWindow.Height = bmp.Height;

            System.Windows.Controls.Image DisplayImage = new System.Windows.Controls.Image();
            DisplayImage.Source = bmp;
            DragDropWindow.Content = DisplayImage;
            RenvaVex.Common.Win32.Point ptCursor = new RenvaVex.Common.Win32.Point();
            RenvaVex.Common.Win32.GetCursorPos(ref ptCursor);
            DragDropWindow.Left = Utils.CounteractDPIRound(ptCursor.x - this.CurrentDragUIElementPoint.X);
            DragDropWindow.Top = Utils.CounteractDPIRound(ptCursor.y - this.CurrentDragUIElementPoint.Y);

            Point ptLast = new System.Windows.Point(DragDropWindow.Left, DragDropWindow.Top);
            bool IsVisible = false;
            System.Windows.Threading.DispatcherTimer Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Interval = TimeSpan.FromMilliseconds(1);
            Timer.Tick += new EventHandler((d, e) =>
            {
                if (!AllowInternalDragDropImage || CurrentDragOrigin != DragOrigin.Internal)
                {
                    Dispatcher.CurrentDispatcher.InvokeShutdown();
                    Timer.Stop();
                    return;
                }
                RenvaVex.Common.Win32.GetCursorPos(ref ptCursor);
                System.Windows.Point ptNew = new System.Windows.Point(ptCursor.x - this.CurrentDragUIElementPoint.X, ptCursor.y - this.CurrentDragUIElementPoint.Y);

                if (ptLast != ptNew)
                {
                    ptLast = ptNew;
                    DragDropWindow.Left = Utils.CounteractDPIRound(ptNew.X);
                    DragDropWindow.Top = Utils.CounteractDPIRound(ptNew.Y);
                }
                bool ShouldBeVisible = !this.UIInDragDrop;
                if (ShouldBeVisible != IsVisible)
                {
                    IsVisible = ShouldBeVisible;
                    if (ShouldBeVisible) DragDropWindow.Visibility = System.Windows.Visibility.Visible;
                    else DragDropWindow.Visibility = System.Windows.Visibility.Hidden;
                }

                if (hwndDrag != IntPtr.Zero)
                {
                    IntPtr OSDragImage = RenvaVex.Common.Win32.FindWindow_NoName("SysDragImage", IntPtr.Zero);
                    if (OSDragImage == IntPtr.Zero || !RenvaVex.Common.Win32.IsWindowVisible(OSDragImage))
                        RenvaVex.Common.Win32.SetWindowPos(hwndDrag, RenvaVex.Common.Win32.HWND_TOP, 0, 0, 0, 0, 0x0613 /* SWP_NOSENDCHANGING | SWP_NOOWNERZORDER | SWP_NOACTIVATE | SWP_NOMOVE | SWP_NOSIZE */);
                    else
                    {
                        RenvaVex.Common.Win32.SetWindowPos(OSDragImage, RenvaVex.Common.Win32.HWND_TOP, 0, 0, 0, 0, 0x0413 /* SWP_NOSENDCHANGING | SWP_NOACTIVATE | SWP_NOMOVE | SWP_NOSIZE */);

                        RenvaVex.Common.Win32.SetWindowPos(hwndDrag, OSDragImage, 0, 0, 0, 0, 0x0613 /* SWP_NOSENDCHANGING | SWP_NOOWNERZORDER | SWP_NOACTIVATE | SWP_NOMOVE | SWP_NOSIZE */);
                    }
                }
            });
            Timer.Start();
            System.Windows.Threading.Dispatcher.Run();
        }

        static private IDataObject LastLocalDragDropObject = null;
        static Action EmptyDelegate = new Action(() => { });
        static bool IsInLocalDragDrop
        {
            get
            {
                return LastLocalDragDropObject != null;
            }
        }

        void UI_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
        #if (TRACE)
            TraceLog.WriteLine("UIDrag:Enter");
        #endif            
            
            if (TaskbarDock.Settings.LockBins)
            {
                e.Effects = System.Windows.DragDropEffects.None;
                e.Handled = true;
                return;
            }


            AnyUIInDragDrop = true;
            UIInDragDrop = true;
            IsShiftDrag = !IsInLocalDragDrop && (e.KeyStates & DragDropKeyStates.ShiftKey) == DragDropKeyStates.ShiftKey;

            if (!IsShiftDrag)
            {
                if (CurrentDragOrigin == DragOrigin.None)
                    Unified_BeginDrag(DragOrigin.External, DragDropUtils.GetDataObject(e.Data));
                Unified_DragEnter();
                        
            }

            UpdateDragDropDescription(e);
            if (CurrentDragOrigin != DragOrigin.None || IsShiftDrag)
            {
                if ((e.Effects & DragDropEffects.Copy) == DragDropEffects.Copy) 
                    e.Effects = DragDropEffects.Copy;
                else if ((e.Effects & DragDropEffects.Link) == DragDropEffects.Link) 
                    e.Effects = DragDropEffects.Link;
                else if ((e.Effects & DragDropEffects.Move) == DragDropEffects.Move)
                    e.Effects = DragDropEffects.Move;
            }

            if (CurrentDragOrigin != DragOrigin.Internal)
            {
                DropTargetHelper.DragEnter(this, e.Data, Utils.CounteractDPI(e.GetPosition(this)), DragDropEffects.Link);
                DropTargetHelper.DragOver(Utils.CounteractDPI(e.GetPosition(this)), DragDropEffects.Link);
            }            
            e.Handled = true;
        }

        IFolderIcon GetShiftDragOverIcon(System.Windows.DragEventArgs e)
        {
            IFolderIcon IconOver = null;
            foreach (object o in myview.Children)
            {
                UIElement Element = (UIElement)o;
                IFolderIcon CurrentChildIcon = Element as IFolderIcon;
                if (CurrentChildIcon == null)
                {
                    continue;
                }
                Point relativePoint = Utils.CounteractDPI(e.GetPosition(Element));
                if (relativePoint.X < 0 || relativePoint.Y < 0)
                {
                    continue;
                }
                if (relativePoint.X >= Element.DesiredSize.Width || relativePoint.Y >= Element.DesiredSize.Height)
                {
                    continue;
                }
                IconOver = CurrentChildIcon;
                break;
            }
            return IconOver;
        }

        void UpdateDragDropDescription(System.Windows.DragEventArgs e)
        {
            if (IsShiftDrag)
            {
                IFolderIcon IconOver = GetShiftDragOverIcon(e);
                if (IconOver != null)
                {
                    string PrimaryName = IconOver.IconPath;
                    try
                    {
                        PrimaryName = new System.IO.FileInfo(IconOver.IconPath).Name;
                        PrimaryName = PrimaryName.Replace(new System.IO.FileInfo(IconOver.IconPath).Extension, "");
                    }
                    catch { }
                    WpfDataObjectExtensions.SetDropDescription(e.Data, DropImageType.Move, "Open with %1", PrimaryName);
                }
                else
                    WpfDataObjectExtensions.SetDropDescription(e.Data, DropImageType.None, "", "");
            }
            else if (CurrentDragOrigin == DragOrigin.External)
            {
                if (
                    (e.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move && IsInLocalDragDrop)
                    WpfDataObjectExtensions.SetDropDescription(e.Data, DropImageType.Move, "Pin to %1", Item.Title);
                else if ((e.AllowedEffects & DragDropEffects.Link) == DragDropEffects.Link)
                    WpfDataObjectExtensions.SetDropDescription(e.Data, DropImageType.Link, "Pin to %1", Item.Title);
                else if ((e.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy)
                    WpfDataObjectExtensions.SetDropDescription(e.Data, DropImageType.Copy, "Pin to %1", Item.Title);
                else if ((e.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move)
                    WpfDataObjectExtensions.SetDropDescription(e.Data, DropImageType.Move, "Pin to %1", Item.Title);
                else
                    WpfDataObjectExtensions.SetDropDescription(e.Data, DropImageType.Link, "Pin to %1", Item.Title);
            }                
            else
            {
                if (DragDropUtils.GetDataObject(e.Data) == "")
                    WpfDataObjectExtensions.SetDropDescription(e.Data, DropImageType.None, "", "");
                else
                    WpfDataObjectExtensions.SetDropDescription(e.Data, DropImageType.Move, "Already pinned to %1", Item.Title);
            }
                
            DragSourceHelper.InvalidateDragImage(e.Data);
        }

        void UI_DragOver(object sender, System.Windows.DragEventArgs e)
        {
        #if (TRACE)
            TraceLog.WriteLine("UIDrag:Over");
        #endif
            
            bool NewIsShiftDrag = !IsInLocalDragDrop && (e.KeyStates & DragDropKeyStates.ShiftKey) == DragDropKeyStates.ShiftKey;            
            if (IsShiftDrag != NewIsShiftDrag)
            {
                IsShiftDrag = NewIsShiftDrag;
                if (IsShiftDrag)
                {
                    Unified_DragLeave();
                    Unified_EndDrag();
                }
                else
                {
                    if (CurrentDragOrigin == DragOrigin.None)
                        Unified_BeginDrag(DragOrigin.External, DragDropUtils.GetDataObject(e.Data));
                    Unified_DragEnter();
                }
            }
            
            if (IsShiftDrag)
            {
                UpdateDragDropDescription(e);
            }

            Unified_DragOver();
            if (CurrentDragOrigin != DragOrigin.None || IsShiftDrag)
            {
                if ((e.Effects & DragDropEffects.Copy) == DragDropEffects.Copy)
                    e.Effects = DragDropEffects.Copy;
                else if ((e.Effects & DragDropEffects.Link) == DragDropEffects.Link)
                    e.Effects = DragDropEffects.Link;
                else if ((e.Effects & DragDropEffects.Move) == DragDropEffects.Move)
                    e.Effects = DragDropEffects.Move;
            }

            if (CurrentDragOrigin != DragOrigin.Internal)
                DropTargetHelper.DragOver(Utils.CounteractDPI(e.GetPosition(this)), DragDropEffects.Link);
            
        }

        void UI_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
        #if (TRACE)
            TraceLog.WriteLine("UIDrag:Leave");
        #endif
            AnyUIInDragDrop = false;
            UIInDragDrop = false;
            IsShiftDrag = false;
            if (CurrentDragOrigin != DragOrigin.Internal)
                DropTargetHelper.DragLeave();
            WpfDataObjectExtensions.SetDropDescription(e.Data, DropImageType.Invalid, "", "");
            DragSourceHelper.InvalidateDragImage(e.Data);

            Unified_DragLeave();
            if (CurrentDragOrigin == DragOrigin.External)
                Unified_EndDrag();            
        }

        void UI_Drop(object sender, System.Windows.DragEventArgs e)
        {
        #if (TRACE)
            TraceLog.WriteLine("UIDrag:Drop");
        #endif            
            
            AnyUIInDragDrop = false;
            UIInDragDrop = false;
            if (CurrentDragOrigin == DragOrigin.Internal)
                DropFinishedOverType = DropTargetType.Ourself;
            if (CurrentDragOrigin != DragOrigin.Internal)
                DropTargetHelper.DragLeave();

            bool WasShiftDrag = IsShiftDrag;
            if (IsShiftDrag)
            {
                AeroPeekVisibleOnPopup = true;
                AeroPeekAdjustingAllowed = true;
                AeroPeekVisibleOnPopup_NeedsDetecting = false;

                IFolderIcon IconOver = GetShiftDragOverIcon(e);
                if (IconOver == null)
                    e.Effects = DragDropEffects.None;
                else
                {
                    try
                    {
                        string DragObjectFile = DragDropUtils.GetDataObject(e.Data, false);
                        if ((DragObjectFile != "" ))
                        {
                            Wrappers.DismissAeroPeek();
                            Utils.QuickTimer(250, new Action(() =>
                            {
                                uint uTimeout = 0;
                                RenvaVex.Common.Win32.SystemParametersInfo(RenvaVex.Common.Win32.SPI_GETFOREGROUNDLOCKTIMEOUT, 0, ref uTimeout, 0);
                                RenvaVex.Common.Win32.SystemParametersInfo(RenvaVex.Common.Win32.SPI_SETFOREGROUNDLOCKTIMEOUT, 0, (IntPtr)0, 0);
                                RenvaVex.Common.Win32.SwitchToThisWindow(Wrappers.GetWindowHandle(ExtendedDragDrop), true);
                                RenvaVex.Common.Win32.SwitchToThisWindow(Wrappers.GetWindowHandle(this), true);
                                RenvaVex.Common.Win32.SetForegroundWindow(Wrappers.GetWindowHandle(this));
                                Utils.QuickTimer(500, new Action(() =>
                                {
                                    ((IconViewItem)IconOver).Execute(false, "\"" + DragObjectFile + "\"");
                                    Utils.QuickTimer(2000, new Action(() =>
                                    {
                                        RenvaVex.Common.Win32.SystemParametersInfo(RenvaVex.Common.Win32.SPI_SETFOREGROUNDLOCKTIMEOUT, 0, (IntPtr)uTimeout, 0);
                                    }));
                                }));
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        TaskbarDock.Error.Log("Unable to finish open-with drop operation onto: " + IconOver.IconPath, ex);
                    }


                    if ((e.Effects & DragDropEffects.Copy) == DragDropEffects.Copy)
                        e.Effects = DragDropEffects.Copy;
                    else if ((e.Effects & DragDropEffects.Link) == DragDropEffects.Link)
                        e.Effects = DragDropEffects.Link;
                    else if ((e.Effects & DragDropEffects.Move) == DragDropEffects.Move)
                        e.Effects = DragDropEffects.Move;
                }
            }
            IsShiftDrag = false;
            if (CurrentDragOrigin == DragOrigin.Internal)
            {

                Unified_DragLeave();
                Unified_EndDrag();
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
            else
            {                                
                Unified_DragDrop();
                Unified_EndDrag();

                if (!WasShiftDrag)
                    TaskbarDock.ShellIntegrationInterface.Taskbar.Activate();
            }
        }


        DropTargetType UI_IsOverValidDropTarget()
        {
            RenvaVex.Common.Win32.Point p = new RenvaVex.Common.Win32.Point();
            RenvaVex.Common.Win32.GetCursorPos(ref p);

            IntPtr WindowHovered = RenvaVex.Common.Win32.WindowFromPoint(p);
            IntPtr RootHovered = RenvaVex.Common.Win32.GetAncestor(RenvaVex.Common.Win32.WindowFromPoint(p), 2);
            while (RenvaVex.Common.Win32.GetParent(RootHovered) != IntPtr.Zero) RootHovered = RenvaVex.Common.Win32.GetParent(RootHovered);
            while (RenvaVex.Common.Win32.GetWindowLong(RootHovered, unchecked((uint)RenvaVex.Common.Win32.GWL_HWNDPARENT)) != 0) RootHovered = (IntPtr)RenvaVex.Common.Win32.GetWindowLong(RootHovered, unchecked((uint)RenvaVex.Common.Win32.GWL_HWNDPARENT));

            IntPtr Taskbar = RenvaVex.Common.Win32.FindWindow_NoName("Shell_TrayWnd", IntPtr.Zero);
            IntPtr AeroPeek = RenvaVex.Common.Win32.FindWindow_NoName("TaskListThumbnailWnd", IntPtr.Zero);

            #if(TRACE)
            TraceLog.WriteLine("WindowFromPointRaw " + WindowHovered.ToString("X") + " " + RootHovered.ToString("X") + " " + Taskbar.ToString("X") + " " + AeroPeek.ToString("X"));
            #endif

            if (RootHovered == AeroPeek) return DropTargetType.Bin;
            else if (RootHovered == Taskbar) return DropTargetType.Taskbar;
            return DropTargetType.None;
        }

        private void UI_QueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
        {
            e.Handled = true;

            if (e.EscapePressed)
            {
                DropFinishedOverType = DropTargetType.None;
                AllowInternalDragDropImage = false;
                e.Action = DragAction.Cancel;
            }
            else if ((e.KeyStates & DragDropKeyStates.LeftMouseButton) == DragDropKeyStates.LeftMouseButton) e.Action = DragAction.Continue;
            else
            {
                AllowInternalDragDropImage = false;
                DropFinishedOverType = UI_IsOverValidDropTarget();
                if (DropFinishedOverType == DropTargetType.None)
                    e.Action = DragAction.Cancel;
                else
                    e.Action = DragAction.Drop;
            }
        }


        private void UI_GiveDragDropFeedback(object sender, System.Windows.GiveFeedbackEventArgs e)
        {
            e.UseDefaultCursors = false;
            if (CurrentDragItemIsPrimary && UIInDragDrop)
            {
                System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
            }
            else
            {
                if (UI_IsOverValidDropTarget() != DropTargetType.None)
                {
                    if (e.Effects == DragDropEffects.None)
                        System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.No);
                    else
                        System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
                }
                else
                    System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.No);
            }

            if (UI_IsOverValidDropTarget() == DropTargetType.None)
                WpfDataObjectExtensions.SetDropDescription(LastLocalDragDropObject, DropImageType.Invalid, "", "");
            DragSourceHelper.InvalidateDragImage(LastLocalDragDropObject);

            e.Handled = true;
        }


        void Unified_BeginDrag(DragOrigin Origin, string DraggingFile)
        {
            if (Origin == DragOrigin.None) return;
            if (CurrentDragOrigin != DragOrigin.None) return;
            bool FileValid = false;
            try
            {
                if (System.IO.File.Exists(DraggingFile)) FileValid = true;
            }
            catch
            { }
            if (!FileValid) return;


            List<string> Links = DataSource.GetList();

            if (Origin == DragOrigin.External || Origin == DragOrigin.Taskbar)
            {
                if (Utils.ListsContainsCaseInsensitive<string>(Links, DraggingFile)) return;
                if (Utils.ListsContainsCaseInsensitive<string>(Links, System.IO.Path.Combine(DataSource.GetRootFolder(), new System.IO.FileInfo(DraggingFile).Name))) return;
            }

            bool IsInPins = false;
            if (DraggingFile.ToLower().StartsWith(Directories.PinnedLinksFolders.TaskbarPinnedApps.ToLower()))
            {
                string AppName = DraggingFile.Substring(Directories.PinnedLinksFolders.TaskbarPinnedApps.Length);
                AppName = AppName.Trim("\\ ".ToCharArray());
                if (!AppName.Contains("\\"))
                {
                    string NoExtensionAppName = AppName;
                    if (AppName.ToLower().EndsWith(".lnk")) AppName = AppName.Substring(0, AppName.Length - ".lnk".Length);
                    if (AppName.ToLower().EndsWith(".url")) AppName = AppName.Substring(0, AppName.Length - ".url".Length);
                    if (AppName.ToLower().EndsWith(".website")) AppName = AppName.Substring(0, AppName.Length - ".website".Length);
                    var titlematch = TaskbarDock.ShellIntegrationInterface.TaskbarList.FindItem(AppName);
                    if (titlematch != null)
                    {
                        if (titlematch.BinnedLinks.Count > 0)
                        {
                            IsInPins = true;
                        }
                    }
                }
                
            }
            CurrentDragItemIsGrouppedPinnedItem = IsInPins;

            if (CurrentDragItemIsGrouppedPinnedItem) return;




            if (CurrentDragOrigin != DragOrigin.None) return;
            CurrentDragItem = DraggingFile;
            CurrentDragOrigin = Origin;
            CurrentDragUIElement = null;
            foreach (object o in myview.Children)
            {
                UIElement Element = (UIElement)o;
                IFolderIcon CurrentChildIcon = Element as IFolderIcon;
                if (CurrentChildIcon == null)
                {
                    continue;
                }
                if (Origin == DragOrigin.External || Origin == DragOrigin.Taskbar)
                {
                    if (CurrentChildIcon.IconPath != "")
                    {
                        continue;
                    }
                }
                else
                {
                    if (CurrentChildIcon.IconPath.ToLower() != CurrentDragItem.ToLower())
                    {
                        continue;
                    }
                }
                CurrentDragUIElement = Element;
                break;
            }

            
            myview.LayoutLocked = true;
            myview.AnimationsEnabled = false;
            if (Origin == DragOrigin.External || Origin == DragOrigin.Taskbar)
            {
                #if (TRACE)
                TraceLog.WriteLine("DragElement: Adding blank");
                #endif
                if (CurrentDragUIElement == null)
                {
                    CurrentDragUIElement = this.AddItem("", 0);
                    CurrentDragUIElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                }
            }
            
            
            CurrentDragUIElementPoint = new Point();
            if (CurrentDragUIElement != null)
            {
                if (Origin == DragOrigin.External || Origin == DragOrigin.Taskbar)
                    CurrentDragUIElementPoint = new Point(CurrentDragUIElement.DesiredSize.Width / 2, CurrentDragUIElement.DesiredSize.Height / 2);
                else
                    CurrentDragUIElementPoint = Mouse.GetPosition(CurrentDragUIElement);
                CurrentDragUIElementPoint.X = Math.Min(CurrentDragUIElement.DesiredSize.Width * 4 / 5, Math.Max(CurrentDragUIElement.DesiredSize.Width / 5, CurrentDragUIElementPoint.X));
                CurrentDragUIElementPoint.Y = Math.Min(CurrentDragUIElement.DesiredSize.Height * 4 / 5, Math.Max(CurrentDragUIElement.DesiredSize.Height / 5, CurrentDragUIElementPoint.Y));
            }


            myview.DraggingElement = null;
            myview.DraggingElementOffset = CurrentDragUIElementPoint;



            myview.LayoutLocked = false;
            Unified_DragEnter();
            Unified_DragOver();
            myview.InvalidateArrange();
            myview.UpdateLayout();
            myview.AnimationsEnabled = true;
            myview.InvalidateArrange();
            myview.UpdateLayout();
            Unified_DragOver();
            myview.InvalidateArrange();
            myview.UpdateLayout();
        }

        void Unified_EndDrag()
        {
            TraceLog.WriteLine("Unified_EndDrag");
            if (CurrentDragOrigin == DragOrigin.None) return;
            CurrentDragOrigin = DragOrigin.None;
            if (CurrentDragUIElement != null)
                CurrentDragUIElement.Visibility = System.Windows.Visibility.Visible;

            myview.LayoutLocked = true;
            myview.AnimationsEnabled = false;
            bool Modified = false;

            List<UIElement> EnumeratedElements = new List<UIElement>();
            UIElement ThisChild;
            foreach (object o in myview.Children)
            {
                ThisChild = (UIElement)o;
                EnumeratedElements.Add(ThisChild);
            }
            foreach (UIElement o in EnumeratedElements)
            {
                ThisChild = o;
                IFolderIcon CurrentChildIcon = ThisChild as IFolderIcon;
                if (CurrentChildIcon == null)
                {
                    continue;
                }
                if (CurrentChildIcon.IconPath != "")
                {
                    continue;
                }
                if (myview.Children.Contains(ThisChild))
                {
                    #if (TRACE)
                    TraceLog.WriteLine("DragElement: Removing blank");
                    #endif
                    
                    myview.Children.Remove(ThisChild);
                    Modified = true;
                }
            }
            myview.LayoutLocked = false;
            if (Modified)
            {
                myview.InvalidateArrange();
                myview.UpdateLayout();
            }
            myview.AnimationsEnabled = true;
            myview.DraggingElement = null;
            CurrentDragUIElement = null;
        }

        void Unified_DragEnter()
        {
            if (CurrentDragUIElement != null)
                CurrentDragUIElement.Visibility = System.Windows.Visibility.Visible;
            myview.DraggingElement = CurrentDragUIElement;
            myview.DraggingElementOffset = CurrentDragUIElementPoint;

        }

        void Unified_DragOver()
        {
            RenvaVex.Common.Win32.Point p = new RenvaVex.Common.Win32.Point();
            RenvaVex.Common.Win32.GetCursorPos(ref p);

            myview.DraggingElementDragPosition = new Point(
                p.x - Utils.OvercompensateDPIRound(this.Left + Canvas.GetLeft(myview)),
                p.y - Utils.OvercompensateDPIRound(this.Top + Canvas.GetTop(myview)));
        }
        void Unified_DragLeave()
        {
            if (CurrentDragUIElement != null)
                CurrentDragUIElement.Visibility = System.Windows.Visibility.Hidden;
        }

        bool Unified_DragDrop()
        {
            TraceLog.WriteLine("DRAGDROP: End1");
            bool Dropped = false;

            try
            {
                if (CurrentDragItem == "") return Dropped;
                if (!System.IO.File.Exists(CurrentDragItem)) return Dropped;
            }
            catch
            {
                return Dropped;
            }

            TraceLog.WriteLine("DRAGDROP: End2");
            if (CurrentDragOrigin == DragOrigin.External || CurrentDragOrigin == DragOrigin.Taskbar)
            {
                UIElement BlankSpot = null;
                foreach (object o in myview.Children)
                {
                    UIElement Element = (UIElement)o;
                    IFolderIcon CurrentChildIcon = Element as IFolderIcon;
                    if (CurrentChildIcon == null)
                    {
                        continue;
                    }
                    if (CurrentChildIcon.IconPath != "")
                    {
                        continue;
                    }
                    BlankSpot = Element;
                    break;
                }
                int BlankSpotIndex = -1;
                if (BlankSpot != null)
                    BlankSpotIndex = myview.Children.IndexOf(BlankSpot);
                if (BlankSpot != null && BlankSpotIndex >= 0)
                {
                    try
                    {
                        if (Item.PinnedLinkPath == "" || !System.IO.File.Exists(Item.PinnedLinkPath))
                        {
                            string PinnedLink = System.IO.Path.Combine(Directories.PinnedLinksFolders.TaskbarPinnedApps, Item.Title + ".lnk");
                            if (!System.IO.File.Exists(PinnedLink))
                                PinnedLink = System.IO.Path.Combine(Directories.PinnedLinksFolders.TaskbarPinnedApps, Item.Title + ".website");
                            if (!System.IO.File.Exists(PinnedLink))
                                PinnedLink = System.IO.Path.Combine(Directories.PinnedLinksFolders.TaskbarPinnedApps, Item.Title + ".url");
                            if (!System.IO.File.Exists(PinnedLink))
                            {
                                PinnedLink = System.IO.Path.Combine(Directories.PinnedLinksFolders.TaskbarPinnedApps, Item.Title + ".lnk");
                                string LinkToPin = Item.GetLink();

                                System.Threading.Thread PinThread = new System.Threading.Thread(() =>
                                    {
                                        System.Threading.Thread.Sleep(250);
                                        TaskbarDock.ShellIntegrationInterface.Taskbar.PinToTaskbar(LinkToPin);

                                        System.Threading.Thread.Sleep(500);

                                        if (!System.IO.File.Exists(PinnedLink))
                                            TaskbarDock.ShellIntegrationInterface.Taskbar.PinToTaskbar(LinkToPin);
                                    });
                                PinThread.SetApartmentState(System.Threading.ApartmentState.STA);
                                PinThread.IsBackground = true;
                                PinThread.Start();
                            }
                        }

                        string InsertedObjectFileName = new System.IO.FileInfo(CurrentDragItem).Name;
                        string InsertedObjectCopyLocation = System.IO.Path.Combine(_DataSource.GetRootFolder(), InsertedObjectFileName);
                        
                        TraceLog.WriteLine("DRAGDROP: Drop file - " + InsertedObjectFileName);
                        TraceLog.WriteLine("DRAGDROP: Drop path - " + InsertedObjectCopyLocation);

                        System.IO.File.Copy(CurrentDragItem, InsertedObjectCopyLocation, true);



                        myview.LayoutLocked = true;
                        myview.AnimationsEnabled = false;




                        if (myview.Children.Contains(BlankSpot))
                            myview.Children.Remove(BlankSpot);
                        else
                            TraceLog.WriteLine("DRAGDROP: Cold not remove blank spot");
                        if (System.IO.File.Exists(InsertedObjectCopyLocation))
                        {
                            AddItem(InsertedObjectCopyLocation, BlankSpotIndex);
                            Dropped = true;
                            RenvaVex.Common.Win32.GlobalAddAtom("TaskbarDock::DragDropSuccess");
                        }
                        if (CurrentDragOrigin == DragOrigin.Taskbar)
                        {
                            if (CurrentDragItem.ToLower().Contains(Directories.PinnedLinksFolders.WindowsPinnedLinksFolder.ToLower()))
                            {
                                string ItemToUnpin = CurrentDragItem;
                                System.Threading.Thread UnpinThread = new System.Threading.Thread(() =>
                                {
                                    System.Threading.Thread.Sleep(1500);
                                    TaskbarDock.ShellIntegrationInterface.Taskbar.UnPinFromTaskbar(ItemToUnpin);

                                    System.Threading.Thread.Sleep(500);

                                    if (System.IO.File.Exists(ItemToUnpin))
                                        TaskbarDock.ShellIntegrationInterface.Taskbar.UnPinFromTaskbar(ItemToUnpin);
                                }); UnpinThread.SetApartmentState(System.Threading.ApartmentState.STA);
                                UnpinThread.IsBackground = true;
                                UnpinThread.Start();
                            }
                        }



                        SaveOrderingChanges();
                        if (IsActiveUpdated != null) IsActiveUpdated(this);

                        myview.LayoutLocked = false;
                        myview.InvalidateArrange();
                        myview.UpdateLayout();
                        myview.AnimationsEnabled = true;
                        SyncDelayed();
                    }
                    catch (Exception ex)
                    {
                        TaskbarDock.TraceLog.WriteLine("DRAGDROP: Error during drag-drop completion: " + ex.Message);
                    }
                }
                else TraceLog.WriteLine("DRAGDROP: Did not find blank spot");
            }

            ExtendedDragBounds = new System.Drawing.Rectangle();


            TraceLog.WriteLine("DRAGDROP: End FIN - " + Dropped);
            return Dropped;
        }

        #endregion



        Point PopupCenterPoint;
        System.Drawing.Rectangle BoundsSpecifiedByController;
        void SetBounds(System.Drawing.Rectangle Bounds)
        {
            Bounds = Utils.CounteractDPI(Bounds);
            BoundsSpecifiedByController = Bounds;
            if (!ExtendedDragBounds.IsEmpty)
            {
                ExtendedDragBounds = BoundsSpecifiedByController;
                TraceLog.WriteLine("ExtendedDragBounds: Updating");
            }
            else
                TraceLog.WriteLine("ExtendedDragBounds: Invalid");

            PopupCenterPoint = new Point((Bounds.Left + Bounds.Right) / 2, (Bounds.Top + Bounds.Bottom) / 2);
            System.Drawing.Rectangle NewBounds = Bounds;
            PopupCenterPoint.X -= Bounds.Left;
            PopupCenterPoint.Y -= Bounds.Top;
            myview.CenterPoint = PopupCenterPoint.X;
            Point NewPos = new Point(NewBounds.X - Bounds.X, NewBounds.Y - Bounds.Y);

            if (Canvas.GetLeft(myview) != NewPos.X)
                Canvas.SetLeft(myview, NewPos.X);
            if (Canvas.GetTop(myview) != NewPos.Y)
                Canvas.SetTop(myview, NewPos.Y);
            if (myview.Width != Bounds.Width)
                myview.Width = Bounds.Width;
            if (myview.Height != Bounds.Height)
                myview.Height = Bounds.Height;

            if (Left != Bounds.Left)
                Left = Bounds.Left;
            if (Top != Bounds.Top)
                Top = Bounds.Top;

            if (this.Width != Bounds.Width)
                this.Width = Bounds.Width;
            if (this.Height != Bounds.Height)
                this.Height = Bounds.Height;

            this.InvalidateArrange();
            this.UpdateLayout();
        }

        public void Dispose()
        {
            if (DataSource != null)
                DataSource.Changed -= DataSource_Changed;
            if (DataSource != null)
                ((IDisposable)DataSource).Dispose();
        }


        string LastLabel = "";
        public void SetLabel(IconViewItem Item)
        {
            if (Item == null || TaskbarDock.Settings.LabelsMode == TaskbarDock.Settings.LabelsModeSetting.Off)
            {
                if (LastLabel == "") return;
                Tooltips.SetLabel(LastLabel, new System.Drawing.Rectangle(), false);
                LastLabel = "";
            }
            else
            {
                string FileName = new System.IO.FileInfo(((IFolderIcon)Item).IconPath).Name;
                if (new System.IO.FileInfo(((IFolderIcon)Item).IconPath).Extension != "")
                    FileName = FileName.Replace(new System.IO.FileInfo(((IFolderIcon)Item).IconPath).Extension, "");
                LastLabel = FileName;
                Point Pos = new Point(0, 0);
                Pos = Item.PointToScreen(Pos);
                System.Drawing.Rectangle Bounds = new System.Drawing.Rectangle((int)Pos.X, (int)Pos.Y, (int)Item.Width, (int)Item.Height);
                Bounds.Inflate(5, 5);
                Tooltips.SetLabel(FileName, Bounds, true);
            }

        }


        #region AeroPeek Tools
        public static bool AeroPeekAdjustingAllowed = false;
        public static bool AeroPeekVisibleOnPopup = false;
        public static bool AeroPeekVisibleOnPopup_NeedsDetecting = true;
        public static bool ChangeCustomAeroPeekQuickly = false;
        public static string CurrentCustomAeroPeekAppTitle = "";

        static Forms.Timer DisableCustomAeroPeekDelay = null;
        public static void ShowCustomAeroPeek(TaskbarItem Item, string LinkPath, bool IsRunning)
        {
            if (Item == null) return;
            if (!TaskbarDock.Settings.FilterAeroPeek) return;
            if (!TaskbarDock.DWM.IsCompositionEnabled && !TaskbarDock.Settings.AeroPeekAbovePopupEnabled_ConsiderDWM) return;
            if (!AeroPeekAdjustingAllowed)
            {
                RevertCustomAeroPeek();
                return;
            }

            if (LinkPath == "" || !IsRunning)
            {
                RevertCustomAeroPeek();
                return;
            }

            var hwndList = Item.RetrieveAssociatedWindowHandles(LinkPath);

            if (hwndList.Count == 0)
            {
                RevertCustomAeroPeek();
                return;
            }

            bool IsSpoofRefresh = false;
            if (!AeroPeekVisibleOnPopup)
            {
                IsSpoofRefresh = true;
            }



            if (!AeroPeek.Visible && !IsSpoofRefresh)
            {
                RevertCustomAeroPeek();
                return;
            }


            if (DisableCustomAeroPeekDelay != null && DisableCustomAeroPeekDelay.Enabled)
                DisableCustomAeroPeekDelay.Enabled = false;

            ChangeCustomAeroPeekQuickly = true;

            List<IntPtr> hwndListFlatMerged = TaskbarDock.AppIntegrationInterface.GetPinnedItemRunningWindows(Item.Title, Item.ChildWindows);
            foreach (IntPtr hwnd in hwndList)
                if (hwndListFlatMerged.Contains(hwnd)) hwndListFlatMerged.Remove(hwnd);

            CurrentCustomAeroPeekAppTitle = Item.Title;
            AeroPeek.EnableCustomAeroPeek(hwndListFlatMerged);

            if (IsSpoofRefresh)
            {
                AeroPeekVisibleOnPopup = true;
                AeroPeekAdjustingAllowed = true;
                AeroPeekVisibleOnPopup_NeedsDetecting = false;

                Utils.QuickTimer(100, new Action(() =>
                {
                    Item.TriggerAeroPeek();
                }));
            }
        }
        public static void RevertCustomAeroPeek()
        {
            RevertCustomAeroPeek(false);
        }
        public static void RevertCustomAeroPeek(bool Delay)
        {
            if (!Delay)
            {
                if (DisableCustomAeroPeekDelay != null)
                    DisableCustomAeroPeekDelay.Enabled = false;
                CurrentCustomAeroPeekAppTitle = "";
                AeroPeek.DisableCustomAeroPeek();
            }
            else
            {

                if (DisableCustomAeroPeekDelay == null)
                {
                    DisableCustomAeroPeekDelay = new Forms.Timer();
                    DisableCustomAeroPeekDelay.Interval = 400;
                    DisableCustomAeroPeekDelay.Tick += new EventHandler((d, e) =>
                    {
                        DisableCustomAeroPeekDelay.Enabled = false;

                        CurrentCustomAeroPeekAppTitle = "";
                        AeroPeek.DisableCustomAeroPeek();
                    });
                }
                if (!DisableCustomAeroPeekDelay.Enabled)
                    DisableCustomAeroPeekDelay.Enabled = true;
            }

        }


        void Item_IsMouseoverChanged(TaskbarItem Item)
        {
            if (Item.IsMouseover && Item.Title == CurrentCustomAeroPeekAppTitle)
            {
                ChangeCustomAeroPeekQuickly = false;
                RevertCustomAeroPeek();
            }
            if (Item.IsMouseover)
                ChangeCustomAeroPeekQuickly = false;
        }

        #endregion

        void Item_HotkeyChordLaunched(string TaskbarIconTitle, int BinIconIndex)
        {            
            IconViewItem Icon = null;
            if (BinIconIndex < 0) return;
            if (BinIconIndex >= myview.Children.Count) return;
            Icon = myview.Children[BinIconIndex] as IconViewItem;
            if (Icon == null) return;
                
            Wrappers.CloseAllFlyouts();
            if ((Forms.Control.ModifierKeys & Forms.Keys.Shift) == Forms.Keys.Shift)
                Icon.Execute(false);
            else
                Icon.Execute();
        }


        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Apps)
            {
                e.Handled = true;
                IconViewItem Icon;
                foreach (object o in myview.Children)
                {
                    UIElement Element = (UIElement)o;
                    Icon = Element as IconViewItem;
                    if (Icon == null)
                    {
                        continue;
                    }
                    if (!Icon.MouseOver)
                    {
                        continue;
                    }
                    Icon.DoRightClick();
                    break;
                }

                Wrappers.CloseAllFlyouts();
            }

            base.OnPreviewKeyUp(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = true;
                int Number = (int)e.Key - (int)Key.D0;
                if (Number == 0) Number = 10;
                Number--;
                UIElement Element;
                foreach (object o in myview.Children)
                {
                    Element = (UIElement)o;
                    IconViewItem Icon = Element as IconViewItem;
                    if (Icon == null)
                    {
                        continue;
                    }
                    if (Number == 0)
                    {
                        Wrappers.CloseAllFlyouts();
                        if ((Forms.Control.ModifierKeys & Forms.Keys.Shift) == Forms.Keys.Shift)
                            Icon.Execute(false);
                        else
                            Icon.Execute();
                        break;
                    }
                    Number--;
                }
            }
            if (e.Key == Key.Escape)
            {
                e.Handled = true;


                Wrappers.CloseAllFlyouts();
            }
            else if (e.Key == Key.Apps)
            {
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                e.Handled = true;
                UIElement Element;
                foreach (object o in myview.Children)
                {
                    Element = (UIElement)o;
                    IconViewItem Icon = Element as IconViewItem;
                    if (Icon == null)
                    {
                        continue;
                    }
                    if (!Icon.MouseOver)
                    {
                        continue;
                    }
                    if ((Forms.Control.ModifierKeys & Forms.Keys.Shift) == Forms.Keys.Shift)
                        Icon.Execute(false);
                    else
                        Icon.Execute();
                    break;
                }

                Wrappers.CloseAllFlyouts();
            }
            else if (e.Key == Key.Left || e.Key == Key.Right)
            {
                if (myview.Children.Count != 0)
                {
                    UIElement Element;
                    UIElement SelectionElement = null;
                    if (e.Key == Key.Right)
                    {
                        SelectionElement = myview.Children[0];
                        foreach (object o in myview.Children)
                        {
                            Element = (UIElement)o;
                            IconViewItem Icon = Element as IconViewItem;
                            if (Icon == null)
                                continue;

                            if (SelectionElement == null)
                            {
                                SelectionElement = Element;
                                break;
                            }
                            if (Icon.MouseOver)
                                SelectionElement = null;
                        }
                        if (SelectionElement == null) SelectionElement = myview.Children[0];
                    }
                    else if (e.Key == Key.Left)
                    {
                        SelectionElement = myview.Children[myview.Children.Count - 1];
                        foreach (object o in myview.Children)
                        {
                            Element = (UIElement)o;
                            IconViewItem Icon = Element as IconViewItem;
                            if (Icon == null)
                                continue;

                            if (Icon.MouseOver)
                                break;

                            SelectionElement = Element;

                        }
                    }

                    foreach (object o in myview.Children)
                    {
                        Element = (UIElement)o;
                        IconViewItem Icon = Element as IconViewItem;
                        if (Icon == null)
                            continue;
                        Icon.MouseOver = Element == SelectionElement;
                    }
                }

                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }


    }
}
