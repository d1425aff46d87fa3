/*
 * Provides two attached behaviors for list boxes. DisableUnselectLast intercepts left clicks that
 * land on the only selected item, so the item never receives the click and cannot be deselected by
 * it. SelectedItems keeps one ListBoxSelectedItemsBinder per list box in a private attached
 * property and replaces it whenever a new list is assigned.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using CalroNia.Wpf.Tools;

namespace iSiMAN5.App.Controls.AttachedProperties
{
	public static class ListBoxAttachedProperties
	{
		public static readonly DependencyProperty DisableUnselectLast =
				DependencyProperty.RegisterAttached("DisableUnselectLast", typeof(Boolean), typeof(ListBoxAttachedProperties), new PropertyMetadata(false, new PropertyChangedCallback(DisableUnselectLastChangedCallback)));

		public static bool GetDisableUnselectLast(DependencyObject d)
		{
			return (Boolean)d.GetValue(DisableUnselectLast);
		}

		public static void SetDisableUnselectLast(DependencyObject d, Boolean value)
		{
			d.SetValue(DisableUnselectLast, value);
		}

		private static void DisableUnselectLastChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ListBox listBox)
			{
				Boolean oldValue = (Boolean)e.OldValue;
				Boolean newValue = (Boolean)e.NewValue;

				if (oldValue == newValue)
				{
					return;
				}

				// The two values differ at this point, so a false old value means the behavior is
				// being turned on.
				if (!oldValue)
				{
					listBox.PreviewMouseLeftButtonDown += ListBox_PreviewMouseLeftButtonDown;
				}
				else
				{
					listBox.PreviewMouseLeftButtonDown -= ListBox_PreviewMouseLeftButtonDown;
				}
			}
		}

		private static void ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is ListBox listBox)
			{
				// This applies only when exactly one item is selected. With none or several
				// selected, clicks pass through unchanged.
				if (listBox.SelectedItems.Count == 1)
				{
					if (listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItems[0]) is UIElement item)
					{
						Point p = e.GetPosition(item);
						// The preview event can come from anywhere in the list, so the hit test
						// checks whether the click fell inside the selected item's container.
						// Marking the event handled stops the item from acting on the click.
						HitTestResult result = VisualTreeHelper.HitTest(item, p);
						if (result != null)
						{
							e.Handled = true;
						}
					}
				}
			}
		}


		/// <summary>
		/// The property is private, so only this class can reach the binder attached to a given
		/// list box.
		/// </summary>
		private static readonly DependencyProperty SelectedItemsBinderProperty =
            DependencyProperty.RegisterAttached(
				"SelectedItemsBinder",
				typeof(ListBoxSelectedItemsBinder),
				typeof(ListBoxAttachedProperties));

		public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached(
				"SelectedItems",
				typeof(IList),
				typeof(ListBoxAttachedProperties),
				new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSelectedItemsChanged)));

		private static ListBoxSelectedItemsBinder GetSelectedItemsBinder(DependencyObject obj)
		{
			return (ListBoxSelectedItemsBinder)(obj.GetValue(SelectedItemsBinderProperty));
		}

		private static void SetSelectedItemsBinder(DependencyObject obj, ListBoxSelectedItemsBinder items)
		{
			obj.SetValue(SelectedItemsBinderProperty, items);
		}

		private static void OnSelectedItemsChanged(DependencyObject o, DependencyPropertyChangedEventArgs value)
		{
			ListBoxSelectedItemsBinder binder = GetSelectedItemsBinder(o);

			if (binder != null)
			{
				// The old binder is unbound before the new one replaces it, so only one binder at
				// a time links a list box to a list.
				binder.UnBind();
			}

			SetSelectedItemsBinder(o, new ListBoxSelectedItemsBinder((ListBox)o, (IList)(value.NewValue)));

			GetSelectedItemsBinder(o).Bind();
		}
		public static void SetSelectedItems(Selector elementName, IEnumerable value)
		{
			elementName.SetValue(SelectedItemsProperty, value);
		}
		public static IEnumerable GetSelectedItems(Selector elementName)
		{
			return (IEnumerable)elementName.GetValue(SelectedItemsProperty);
		}
	}
}
