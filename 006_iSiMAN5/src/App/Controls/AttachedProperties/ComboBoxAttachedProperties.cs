/*
 * Gives an editable ComboBox a type-to-filter list. Turning ContainsFilterEnabled on replaces the
 * built-in text search with key and drop-down handlers that all call SetupFilter. SetupFilter
 * compares the typed text with the selected item's display text and installs a contains or
 * starts-with filter on the default view of ItemsSource. When only one item remains, it can be
 * selected automatically. A separate property puts a context menu on the inner text box once that
 * box can be found.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalroNia.Wpf.Extensions;
using iSiMAN5.App.Model.Interfaces;

namespace iSiMAN5.App.Controls.AttachedProperties
{
	public static class ComboBoxAttachedProperties
	{
		public static readonly DependencyProperty ContainsFilterEnabled =
					DependencyProperty.RegisterAttached("ContainsFilterEnabled", typeof(Boolean), typeof(ComboBoxAttachedProperties), new PropertyMetadata(false, new PropertyChangedCallback(ContainsFilterEnabledChangedCallback)));

		/// <summary>
		/// Defaults to true: when the filter leaves exactly one item, that item is selected and the
		/// drop-down closes.
		/// </summary>
		public static readonly DependencyProperty ContainsFilterAutoSelectLast =
			DependencyProperty.RegisterAttached("ContainsFilterAutoSelectLast", typeof(Boolean), typeof(ComboBoxAttachedProperties), new PropertyMetadata(true));

		/// <summary>
		/// False matches the typed text anywhere in an item's display text, and true matches it
		/// only at the start. Both ignore case.
		/// </summary>
		public static readonly DependencyProperty ContainsFilterStartsWith =
			DependencyProperty.RegisterAttached("ContainsFilterStartsWith", typeof(Boolean), typeof(ComboBoxAttachedProperties), new PropertyMetadata(false));

		public static readonly DependencyProperty InnerContextMenu =
			DependencyProperty.RegisterAttached("InnerContextMenu", typeof(ContextMenu), typeof(ComboBoxAttachedProperties), new PropertyMetadata(InnerContextMenuChangedCallback));



		public static bool GetContainsFilterEnabled(DependencyObject d)
		{
			return (Boolean)d.GetValue(ContainsFilterEnabled);
		}

		public static void SetContainsFilterEnabled(DependencyObject d, Boolean value)
		{
			d.SetValue(ContainsFilterEnabled, value);
		}

		public static bool GetContainsFilterAutoSelectLast(DependencyObject d)
		{
			return (Boolean)d.GetValue(ContainsFilterAutoSelectLast);
		}

		public static void SetContainsFilterAutoSelectLast(DependencyObject d, Boolean value)
		{
			d.SetValue(ContainsFilterAutoSelectLast, value);
		}

		public static bool GetContainsFilterStartsWith(DependencyObject d)
		{
			return (Boolean)d.GetValue(ContainsFilterStartsWith);
		}

		public static void SetContainsFilterStartsWith(DependencyObject d, Boolean value)
		{
			d.SetValue(ContainsFilterStartsWith, value);
		}

		private static void ContainsFilterEnabledChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ComboBox comboBox)
			{
				Boolean oldValue = (Boolean)e.OldValue;
				Boolean newValue = (Boolean)e.NewValue;

				if (oldValue == newValue)
				{
					return;
				}

				if (newValue)
				{
					// Built-in text search would otherwise auto-complete and select items while
					// the user types.
					comboBox.IsTextSearchEnabled = false;
					comboBox.KeyUp += ComboBox_KeyUp;
					comboBox.DropDownClosed += ComboBox_DropDownClosed;
					comboBox.DropDownOpened += ComboBox_DropDownOpened;
				}
				else
				{
					comboBox.IsTextSearchEnabled = true;
					comboBox.KeyUp -= ComboBox_KeyUp;
					comboBox.DropDownClosed -= ComboBox_DropDownClosed;
					comboBox.DropDownOpened -= ComboBox_DropDownOpened;
				}
			}
		}

		private static void ComboBox_KeyUp(object sender, KeyEventArgs e)
		{
			if (sender is ComboBox comboBox)
			{
				// Arrow, Enter, Escape, Shift and Tab keys leave the filter alone. Any other key
				// either opens the drop-down, whose Opened handler then filters, or re-filters a
				// list that is already open. Up or Down in an open list with nothing selected
				// picks the first listed item.
				if (!(e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right ||
				e.Key == Key.Return || e.Key == Key.Escape || e.Key == Key.LeftShift || e.Key == Key.RightShift ||
				e.Key == Key.Tab))
				{
					if (!comboBox.IsDropDownOpen)
						comboBox.IsDropDownOpen = true;
					else
						SetupFilter(comboBox);
				}
				else if ((e.Key == Key.Up || e.Key == Key.Down) && (comboBox.IsDropDownOpen && comboBox.SelectedIndex == -1))
					comboBox.SelectedIndex = 0;
			}
		}

		private static void ComboBox_DropDownClosed(object sender, EventArgs e)
		{
			if (sender is ComboBox comboBox)
			{
				SetupFilter(comboBox);
			}
		}

		private static void ComboBox_DropDownOpened(object sender, EventArgs e)
		{
			if (sender is ComboBox comboBox)
			{
				SetupFilter(comboBox);
			}
		}

		/// <summary>
		/// Items implementing IComboboxItem are shown and filtered by DisplayText, and other items
		/// by ToString. Null gives null.
		/// </summary>
		private static string GetDisplayText(object o)
		{
			if (o is IComboboxItem item)
			{
				return item.DisplayText;
			}
			else if (o == null)
			{
				return null;
			}
			else
			{
				return o.ToString();
			}
		}

		private static void SetupFilter(ComboBox comboBox)
		{
			if (comboBox.ItemsSource != null)
			{
				// The default view is shared by every control bound to the same collection, so the
				// filter applies to all of them.
				var itemsViewOriginal = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(comboBox.ItemsSource);
				string currentText = comboBox.Text ?? String.Empty;

				var currentTextBox = (TextBox)comboBox.Template.FindName("PART_EditableTextBox", comboBox);
				// Text equal to the selected item's text means a committed choice, so the full
				// list comes back. Empty text clears both the selection and the filter.
				if ((GetDisplayText(comboBox.SelectedItem) ?? String.Empty) == currentText)
				{
					itemsViewOriginal.Filter = null;

					if (currentTextBox != null)
						currentTextBox.CaretIndex = 0;
				}
				else if (String.IsNullOrEmpty(currentText))
				{
					comboBox.SelectedItem = null;
					itemsViewOriginal.Filter = null;

					if (currentTextBox != null)
						currentTextBox.CaretIndex = 0;
				}
				else
				{
					// When the typed text no longer matches the selection, the selection is
					// dropped and the text is written back, because clearing SelectedItem can
					// change Text. The caret moves to the end so typing can continue.
					if (GetDisplayText(comboBox.SelectedItem) != currentText)
					{
						if (currentTextBox != null)
						{
							comboBox.SelectedItem = null;
							comboBox.Text = currentText;
							currentTextBox.CaretIndex = currentText.Length;
						}
					}

					// The predicate captures the text as it is now, and each later keystroke
					// installs a new filter. For items Apple, Apricot and Banana, typing "ap"
					// leaves Apple and Apricot.
					itemsViewOriginal.Filter = new Predicate<object>((o) =>
					{
						if (GetContainsFilterStartsWith(comboBox))
						{
							if ((GetDisplayText(o) ?? String.Empty).StartsWith(currentText, StringComparison.OrdinalIgnoreCase))
								return true;
						}
						else if ((GetDisplayText(o) ?? String.Empty).Contains(currentText, StringComparison.OrdinalIgnoreCase))
							return true;
						return false;
					});

					// Count is read after the filter is set, so it includes only matching items.
					if (itemsViewOriginal.Count == 1 && GetContainsFilterAutoSelectLast(comboBox))
					{
						if (currentTextBox != null)
						{
							comboBox.SelectedItem = itemsViewOriginal.GetItemAt(0);
							comboBox.IsDropDownOpen = false;
							currentTextBox.CaretIndex = 0;
						}
					}
				}
			}
		}

		public static ContextMenu GetInnerContextMenu(DependencyObject d)
		{
			return (ContextMenu)d.GetValue(InnerContextMenu);
		}

		public static void SetInnerContextMenu(DependencyObject d, ContextMenu value)
		{
			d.SetValue(InnerContextMenu, value);
		}

		private static void InnerContextMenuChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ComboBox comboBox)
			{
				// The inner text box comes from the template, which may not be applied yet. The
				// handler therefore runs on each focus until it finds the part, then unsubscribes.
				comboBox.GotFocus += ComboBox_SetInnerContextMenu;
			}
		}

		private static void ComboBox_SetInnerContextMenu(object sender, RoutedEventArgs e)
		{
			if (sender is ComboBox comboBox)
			{
				if (comboBox.Template?.FindName("PART_EditableTextBox", comboBox) is TextBox currentTextBox)
				{
					currentTextBox.ContextMenu = GetInnerContextMenu(comboBox);
					comboBox.GotFocus -= ComboBox_SetInnerContextMenu;
				}
			}
		}
	}
}
