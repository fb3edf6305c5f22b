/*
 * Sorts an ObservableCollection in place through Move calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Evrovo.Xamarin.Shared.Extensions
{
	public static class Extensions
	{
		public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
		{
			var sortableList = new List<T>(collection);
			sortableList.Sort(comparison);

			// Items before i are already placed, so the search starts at i; e.g. [3,1,2]:
			// Move(1,0) gives [1,3,2], then Move(2,1) gives [1,2,3].
			for (int i = 0; i < sortableList.Count; i++)
			{
				int oldIndex = i;
				while (!EqualityComparer<T>.Default.Equals(collection[oldIndex], sortableList[i]))
					oldIndex++;
				collection.Move(oldIndex, i);
			}
		}
	}
}
