using System;
using System.Collections.Generic;

namespace TaskbarDockUI.Controls
{
    public delegate void FolderDataSourceChangedHandler(IFolderDataSource DataSource);

    /// <summary>
    /// The files of a bin's folder in their saved order. Changed may be raised from any thread.
    /// </summary>
    public interface IFolderDataSource
    {
        event FolderDataSourceChangedHandler Changed;

        List<string> GetList();
        string GetRootFolder();
        void SetOrdering(List<string> Ordering);
        void Reload();
        void Update();
    }
}
