// Stand-in for the shell drag-and-drop helpers (namespaces DragDropLib and System.Windows): the
// shell's drag image and drop description are not drawn here. SetDataEx hands on to the WPF data
// object; every helper takes a null data object.
using System;
using System.Windows.Media.Imaging;

namespace DragDropLib
{
    public class DataObject
    {
    }
}

namespace System.Windows
{
    public enum DropImageType
    {
        Invalid = -1,
        None = 0,
        Copy = 1,
        Move = 2,
        Link = 4
    }

    public static class DragSourceHelper
    {
        public static void AllowDropDescription(bool Allow)
        {
        }

        public static void InvalidateDragImage(IDataObject Data)
        {
        }
    }

    public static class DropTargetHelper
    {
        public static void DragEnter(UIElement Target, IDataObject Data, Point Cursor, DragDropEffects Effect)
        {
        }

        public static void DragOver(Point Cursor, DragDropEffects Effect)
        {
        }

        public static void DragLeave()
        {
        }
    }

    public static class WpfDataObjectExtensions
    {
        public static void SetDragImage(this IDataObject Data, BitmapSource Image, Point Cursor)
        {
        }

        public static void SetDropDescription(this IDataObject Data, DropImageType Type, string Format, string Insert)
        {
        }

        public static void SetDataEx(this IDataObject Data, string Format, object Value)
        {
            if (Data != null) Data.SetData(Format, Value);
        }
    }
}
