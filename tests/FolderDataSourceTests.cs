/*
 * Tests FolderDataSource against real folders on disk. Each test instance gets its own folder
 * under the temp path, MakeFolder fills subfolders of it, and Dispose deletes the whole tree
 * afterwards. Orderings are passed in as full paths built by Paths, and results are compared
 * either as full paths or, through Names, as bare file names. The tests cover: a saved order
 * surviving into a new instance, how added and deleted files merge with that order, Update raising
 * Changed, Copy carrying an order to another folder, and folder watching stopping at disposal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TaskbarDockUI.Controls;
using Xunit;

namespace TaskbarDockUI.Xtensions.Bins.Tests
{
    public class FolderDataSourceTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" format is 32 hex digits with no hyphens, so concurrent runs never share
        /// a folder. Root itself is created only when MakeFolder's CreateDirectory builds the
        /// missing parents.
        /// </summary>
        readonly string Root = Path.Combine(Path.GetTempPath(), "BinTests-" + Guid.NewGuid().ToString("N"));

        string MakeFolder(string Name, params string[] Files)
        {
            string Folder = Path.Combine(Root, Name);
            Directory.CreateDirectory(Folder);
            // Each file's content is its own name, so no file is empty.
            foreach (string File in Files)
                System.IO.File.WriteAllText(Path.Combine(Folder, File), File);
            return Folder;
        }

        static List<string> Names(IFolderDataSource DataSource)
        {
            // Keeps only file names, so the expected lists don't depend on the random Root.
            return DataSource.GetList().Select(Path.GetFileName).ToList();
        }

        static List<string> Paths(string Folder, params string[] Names)
        {
            return Names.Select(n => Path.Combine(Folder, n)).ToList();
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        [Fact]
        public void SavedOrderComesBackInANewDataSourceWithoutTheOrderFile()
        {
            string Folder = MakeFolder("Bin", "a.lnk", "b.lnk", "c.lnk");
            // The first instance is disposed before the second is built, so the second one reads
            // the order from the folder rather than from shared memory.
            using (FolderDataSource DataSource = new FolderDataSource(Folder, false))
                DataSource.SetOrdering(Paths(Folder, "c.lnk", "a.lnk", "b.lnk"));

            using (FolderDataSource DataSource = new FolderDataSource(Folder, false))
                Assert.Equal(Paths(Folder, "c.lnk", "a.lnk", "b.lnk"), DataSource.GetList());
        }

        [Fact]
        public void UnnamedFilesComeAfterTheOrderByNameAndDeletedOnesAreLeftOut()
        {
            string Folder = MakeFolder("Bin", "a.lnk", "b.lnk", "c.lnk");
            // Only c and a are given an order here; b is left out on purpose.
            using (FolderDataSource DataSource = new FolderDataSource(Folder, false))
                DataSource.SetOrdering(Paths(Folder, "c.lnk", "a.lnk"));
            File.WriteAllText(Path.Combine(Folder, "0 new.lnk"), "");
            File.Delete(Path.Combine(Folder, "a.lnk"));

            // The expected c, "0 new", b shows three things. Saved entries that still exist come
            // first, and the deleted a is dropped. The unnamed b and "0 new.lnk" follow, sorted by
            // name, and "0" sorts before "b".
            using (FolderDataSource DataSource = new FolderDataSource(Folder, false))
                Assert.Equal(new[] { "c.lnk", "0 new.lnk", "b.lnk" }, Names(DataSource));
        }

        [Fact]
        public void UpdateRaisesChangedOnlyWhenAFileWasAddedOrRemoved()
        {
            string Folder = MakeFolder("Bin", "a.lnk");
            using (FolderDataSource DataSource = new FolderDataSource(Folder, false))
            {
                int Raised = 0;
                DataSource.Changed += d => Raised++;

                // Nothing on disk has changed yet, so Update must not raise Changed; each later
                // step adds exactly one to Raised.
                DataSource.Update();
                Assert.Equal(0, Raised);

                File.WriteAllText(Path.Combine(Folder, "b.lnk"), "");
                DataSource.Update();
                Assert.Equal(1, Raised);
                Assert.Equal(new[] { "a.lnk", "b.lnk" }, Names(DataSource));

                File.Delete(Path.Combine(Folder, "a.lnk"));
                DataSource.Update();
                Assert.Equal(2, Raised);
                Assert.Equal(new[] { "b.lnk" }, Names(DataSource));
            }
        }

        [Fact]
        public void CopyGivesTheOtherFolderTheOrderOnReload()
        {
            string From = MakeFolder("From", "x.lnk", "y.lnk", "z.lnk");
            // Both folders hold the same names but get different saved orders, so the result shows
            // whose order won.
            string To = MakeFolder("To", "x.lnk", "y.lnk", "z.lnk");
            using (FolderDataSource Source = new FolderDataSource(From, false))
            using (FolderDataSource Target = new FolderDataSource(To, false))
            {
                Source.SetOrdering(Paths(From, "z.lnk", "x.lnk", "y.lnk"));
                Target.SetOrdering(Paths(To, "y.lnk", "z.lnk", "x.lnk"));

                FolderDataSource.Copy(From, To);
                // Reload makes Target reread its folder, so it ends up with From's z, x, y order
                // instead of its own in-memory y, z, x.
                Target.Reload();

                Assert.Equal(new[] { "z.lnk", "x.lnk", "y.lnk" }, Names(Target));
            }
        }

        [Fact]
        public void AWatchedFolderRaisesChangedWhenAFileIsCreatedUntilDisposed()
        {
            string Folder = MakeFolder("Bin", "a.lnk");
            using (System.Threading.ManualResetEventSlim Raised = new System.Threading.ManualResetEventSlim())
            {
                // Passing true makes the instance watch the folder. It is not in a using block
                // because it is disposed partway through the test.
                FolderDataSource DataSource = new FolderDataSource(Folder, true);
                DataSource.Changed += d => Raised.Set();

                File.WriteAllText(Path.Combine(Folder, "b.lnk"), "");
                // Changed can arrive from another thread, so the test waits on an event for up to
                // 10 seconds instead of checking right away.
                Assert.True(Raised.Wait(TimeSpan.FromSeconds(10)));

                DataSource.Dispose();
                // After Dispose the event is cleared, and a new file must not set it again within
                // one second.
                Raised.Reset();
                File.WriteAllText(Path.Combine(Folder, "c.lnk"), "");
                Assert.False(Raised.Wait(TimeSpan.FromSeconds(1)));
            }
        }
    }
}
