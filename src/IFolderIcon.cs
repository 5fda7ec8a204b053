/*
 * Declares the drag-source kinds and the folder icon contract: an icon path, current and desired
 * pixel sizes, a settable running flag, and click, right-click and drag-start events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TaskbarDockUI.Controls
{
	public enum DragOrigin
	{
		None = 0,
		Internal = 1,
		External = 2,
		Taskbar = 3
	}
	public interface IFolderIcon
	{
		String IconPath
		{
			get;
		}

		System.Drawing.Size SizeCurrent
		{
			get;
		}

		System.Drawing.Size SizeDesired
		{
			get;
		}

		Boolean Running
		{
			get;
			set;
		}


		event EventHandler Click;
		event EventHandler RightClick;
		event EventHandler DragBegin;
	}
}
