using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace brireBex.Helpers
{
	/// <summary>
	/// Live filtered view over a BindingList. Reads come from a cached filtered copy, and writes go
	/// to the main list. The main list's change events then rebuild the copy and raise a Reset.
	/// </summary>
	public class BindingListSubSection<T> : IList<T>, INotifyCollectionChanged, IList
	{
		//------------------------------
		#region Variables

		private BindingList<T> mainList;
		private List<T> filteredList;

		private Predicate<T> predicate;

		public Predicate<T> Predicate
		{
			get
			{
				return predicate;
			}
			set
			{
				predicate = value;

				// Setting the predicate refilters at once and raises Reset, even when the value is
				// unchanged.
				FilterMainList(this);
			}

		}

		#endregion


		//------------------------------
		#region Initialization

		public BindingListSubSection(BindingList<T> list)
		{
			this.mainList = list;
			// The view is built at once and rebuilt when the main list raises a handled change or
			// Predicate is assigned.
			FilterMainList(this);
			list.ListChanged += MainListChanged;
		}

		#endregion


		//------------------------------
		#region Event Handling
		private void MainListChanged(object sender, ListChangedEventArgs e)
		{
			// ItemChanged is ignored, so an in-place edit that changes whether an item matches
			// only shows after the next structural change or predicate assignment.
			switch (e.ListChangedType)
			{
				// only filter if the event change type indicates a reset, added, removed, or reorder change
				case ListChangedType.Reset:
				case ListChangedType.ItemAdded:
				case ListChangedType.ItemDeleted:
				case ListChangedType.ItemMoved:
					break;
				default:
					return;
			}

			FilterMainList(sender);
		}

		private void FilterMainList(object sender)
		{
			if (Predicate != null)
			{
				// A null predicate shows every item.
				filteredList = mainList.Where(item => Predicate(item)).ToList();
			}
			else
			{
				filteredList = mainList.ToList();
			}

			// build event arguments
			var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

			// fire the event
			CollectionChanged?.Invoke(sender, args);
		}
		#endregion


		//------------------------------
		#region IList Implementation

		public T this[int index] { get => filteredList[index]; set => mainList[GetMainListIndex(index)] = value; }

		public int Count => filteredList.Count;

		public bool IsReadOnly => false;

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public void Add(T item)
		{
			mainList.Add(item);
		}

		public void Clear()
		{
			// Items are removed from the back. Each removal rebuilds filteredList, and the indices
			// still to visit stay valid only while it shrinks from the end.
			foreach (int filteredListIndex in Enumerable.Range(0, filteredList.Count).Reverse())
			{
				int mainListIndex = GetMainListIndex(filteredListIndex);

				mainList.RemoveAt(mainListIndex);
			}
		}

		public bool Contains(T item)
		{
			return filteredList.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			filteredList.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return filteredList.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return filteredList.GetEnumerator();
		}

		public int IndexOf(T item)
		{
			return filteredList.IndexOf(item);
		}

		public void Insert(int index, T item)
		{
			// An index at or past the view's length appends to the main list.
			if (index >= filteredList.Count)
			{
				mainList.Add(item);
				return;
			}

			int mainListIndex = GetMainListIndex(index);

			if (mainListIndex < 0)
				return;

			mainList.Insert(mainListIndex, item);
		}

		public bool Remove(T item)
		{
			return mainList.Remove(item);
		}

		public void RemoveAt(int index)
		{
			int mainListIndex = GetMainListIndex(index);

			if (mainListIndex < 0)
				return;

			mainList.RemoveAt(mainListIndex);
		}

		/// <summary>
		/// Maps a view index to the main list by occurrence among equal items. The filter keeps
		/// main-list order, so if the view is [A, B, A], index 2 is the second A and maps to the
		/// second A in the main list. Matching relies on T.Equals.
		/// </summary>
		private int GetMainListIndex(int filteredListIndex)
		{
			// An out-of-range index gives -1, and the write methods treat -1 as a no-op.
			if (filteredListIndex > filteredList.Count - 1)
				return -1;

			// retrieve the filtered result
			T result = filteredList[filteredListIndex];

			// count the filtered instances that are equal to the result, up to and including the result index
			int instanceCount = 0;
			// Counts occurrences of the target up to and including the index, so the count is at
			// least 1.
			foreach (int index in Enumerable.Range(0, filteredListIndex + 1))
			{
				if (filteredList[index].Equals(result))
					instanceCount++;
			}

			// return not found if instance count is 0
			if (instanceCount <= 0)
				return -1;

			// find the main list index for the identified instanceCount of result
			int instance = 0;
			int mainListIndex = -1;

			// The scan runs over every item, including ones the filter hides, because only
			// filtered items are equal to the target.
			foreach (var entry in mainList.Select((item, index) => new { item, index }))
			{
				if (mainList[entry.index].Equals(result))
				{
					instance++;

					if (instance == instanceCount)
					{
						mainListIndex = entry.index;
						break;
					}
				}
			}

			return mainListIndex;
		}

		#endregion


		//------------------------------
		#region IList Implementation
		public object SyncRoot => null;

		public bool IsSynchronized => false;

		object IList.this[int index] { get => filteredList[index]; set { if (value is T) mainList[GetMainListIndex(index)] = (T)value; } }

		public bool IsFixedSize => false;

		public int Add(object value)
		{
			if (value is T)
			{
				mainList.Add((T)value);
				return mainList.Count - 1; // returns main list index, which may differ from the filtered index
			}

			return -1;
		}

		public bool Contains(object value)
		{
			if (value is T)
				return filteredList.Contains((T)value);

			return false;
		}

		public int IndexOf(object value)
		{
			if (value is T)
				return filteredList.IndexOf((T)value);

			return -1;
		}

		public void Insert(int index, object value)
		{
			if (value is T)
			{
				Insert(index, (T)value);
			}
		}

		public void Remove(object value)
		{
			if (value is T)
				mainList.Remove((T)value);
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)filteredList).CopyTo(array, index);
		}
		#endregion
	}
}
