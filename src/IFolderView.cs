/*
 * Declares the contract for a view of icons keyed by path: adding, adding at an index, removing,
 * lookup, reordering, listing, and a calculated size with a change event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TaskbarDock;

namespace TaskbarDockUI.Controls
{
	interface IFolderView
	{
		void AddIcon(String IconPath);
		void AddIcon(String IconPath, int Index);
		void RemoveIcon(String IconPath);
		Boolean ContainsIcon(String IconPath);
		void ReorderIcon(String IconPath, int Index);
		List<String> Icons
		{
			get;
		}
		Size CalculatedSize
		{
			get;
		}

		event EventHandler CalculatedSizeChanged;
	}
}
