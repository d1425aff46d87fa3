/*
 * Keeps a list box's selected items and a list in step both ways: Bind copies the list into the
 * selection, then selection changes go to the list and, when the list reports its changes, list
 * changes go to the selection. UnBind removes both links.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace iSiMAN5.App.Controls.AttachedProperties
{
	internal class ListBoxSelectedItemsBinder
	{
		private readonly ListBox _listBox;
		private readonly IList _collection;
		private bool _updating;

		public ListBoxSelectedItemsBinder(ListBox listBox, IList collection)
		{
			_listBox = listBox;
			_collection = collection;
		}

		public void Bind()
		{
			if (_collection == null)
				return;
			_listBox.SelectedItems.Clear();
			foreach (var item in _collection)
				_listBox.SelectedItems.Add(item);
			_listBox.SelectionChanged += ListBox_SelectionChanged;
			if (_collection is INotifyCollectionChanged observable)
				observable.CollectionChanged += Collection_CollectionChanged;
		}

		public void UnBind()
		{
			_listBox.SelectionChanged -= ListBox_SelectionChanged;
			if (_collection is INotifyCollectionChanged observable)
				observable.CollectionChanged -= Collection_CollectionChanged;
		}

		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_updating)
				return;
			_updating = true;
			try
			{
				foreach (var item in e.RemovedItems)
					_collection.Remove(item);
				foreach (var item in e.AddedItems)
					if (!_collection.Contains(item))
						_collection.Add(item);
			}
			finally
			{
				_updating = false;
			}
		}

		private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_updating)
				return;
			_updating = true;
			try
			{
				if (e.Action == NotifyCollectionChangedAction.Reset)
				{
					_listBox.SelectedItems.Clear();
					foreach (var item in _collection)
						_listBox.SelectedItems.Add(item);
					return;
				}
				if (e.OldItems != null)
					foreach (var item in e.OldItems)
						_listBox.SelectedItems.Remove(item);
				if (e.NewItems != null)
					foreach (var item in e.NewItems)
						if (!_listBox.SelectedItems.Contains(item))
							_listBox.SelectedItems.Add(item);
			}
			finally
			{
				_updating = false;
			}
		}
	}
}
