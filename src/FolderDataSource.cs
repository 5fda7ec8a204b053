/*
 * Keeps a folder's file paths in a saved order. The constructor and Reload reread the order file
 * and relist the folder, and SetOrdering saves a new order and relists. Update relists with the
 * order it already has and raises Changed only when the list differs. The optional
 * FileSystemWatcher calls Update from its own threads, so Ordering and Files are only touched
 * under Lock, and GetList hands out a copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TaskbarDockUI.Controls
{
    /// <summary>
    /// Lists the files of a folder: first those named in the saved order, in that order, then the
    /// others by name. The order is kept in a plain text file in the folder, one file name a line,
    /// which is never listed.
    /// </summary>
    public class FolderDataSource : IFolderDataSource, IDisposable
    {
        public const string OrderFileName = "BinOrder.txt";

        /// <summary>
        /// The folder whose files are being moved in from another bin; its flyout reloads it
        /// before it is next shown.
        /// </summary>
        public static string FolderNeedsReloading = "";

        public event FolderDataSourceChangedHandler Changed;

        readonly string FolderPath;
        readonly object Lock = new object();
        List<string> Ordering = new List<string>();
        List<string> Files = new List<string>();
        FileSystemWatcher Watcher = null;

        public FolderDataSource(string FolderPath, bool WatchFolder)
        {
            this.FolderPath = FolderPath;
            Reload();

            // Without WatchFolder, or when the folder does not exist yet, nothing is watched, and
            // a folder made later stays unwatched.
            if (WatchFolder && Directory.Exists(FolderPath))
            {
                Watcher = new FileSystemWatcher(FolderPath);
                Watcher.Created += (d, e) => Update();
                Watcher.Deleted += (d, e) => Update();
                Watcher.Renamed += (d, e) => Update();
                Watcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Copies only the order, not the files. A missing source order file deletes the target's,
        /// so the target falls back to name order. No data source is reloaded here.
        /// </summary>
        public static void Copy(string FromFolder, string ToFolder)
        {
            string From = Path.Combine(FromFolder, OrderFileName);
            string To = Path.Combine(ToFolder, OrderFileName);
            if (File.Exists(From))
                File.Copy(From, To, true);
            else if (File.Exists(To))
                File.Delete(To);
        }

        public string GetRootFolder()
        {
            return FolderPath;
        }

        public List<string> GetList()
        {
            lock (Lock)
                return new List<string>(Files);
        }

        public void SetOrdering(List<string> Ordering)
        {
            lock (Lock)
            {
                this.Ordering = Ordering.Select(Path.GetFileName).ToList();
                File.WriteAllLines(Path.Combine(FolderPath, OrderFileName), this.Ordering);
                // Raises no Changed, unlike Update. The order file written above is left out of
                // the listing, so an Update the watcher starts for it finds no change from it.
                Files = ListFolder();
            }
        }

        public void Reload()
        {
            lock (Lock)
            {
                string OrderFile = Path.Combine(FolderPath, OrderFileName);
                Ordering = File.Exists(OrderFile) ? File.ReadAllLines(OrderFile).ToList() : new List<string>();
                Files = ListFolder();
            }
        }

        public void Update()
        {
            bool IsChanged;
            lock (Lock)
            {
                List<string> NewFiles = ListFolder();
                // SequenceEqual compares paths ordinally and in order, so a rename that changes
                // only letter case counts as a change.
                IsChanged = !NewFiles.SequenceEqual(Files);
                Files = NewFiles;
            }
            if (IsChanged && Changed != null) Changed(this);
        }

        List<string> ListFolder()
        {
            if (!Directory.Exists(FolderPath)) return new List<string>();

            List<string> Names = Directory.GetFiles(FolderPath).Select(Path.GetFileName)
                .Where(n => !n.Equals(OrderFileName, StringComparison.OrdinalIgnoreCase)).ToList();

            List<string> Ordered = new List<string>();
            foreach (string Name in Ordering)
            {
                // Order names match ignoring case, and each file is taken once. With the order
                // b.lnk, x.lnk, B.LNK and the files a.lnk, B.lnk and c.lnk, the list is B.lnk,
                // a.lnk, c.lnk. x.lnk is not found, B.LNK finds nothing left, and the rest follow
                // by name.
                string Found = Names.Find(n => n.Equals(Name, StringComparison.OrdinalIgnoreCase));
                if (Found == null) continue;
                Ordered.Add(Found);
                Names.Remove(Found);
            }
            Ordered.AddRange(Names.OrderBy(n => n, StringComparer.OrdinalIgnoreCase));
            return Ordered.Select(n => Path.Combine(FolderPath, n)).ToList();
        }

        public void Dispose()
        {
            if (Watcher != null)
            {
                Watcher.EnableRaisingEvents = false;
                Watcher.Dispose();
                Watcher = null;
            }
        }
    }
}
