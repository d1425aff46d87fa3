/*
 * Keeps a ListBox's selected item scrolled into view. Each selection change with a non-null item
 * queues a layout pass and a scroll on the UI thread, and detaching removes the handler.
 */
using Caliburn.Micro;
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;

namespace iSiMAN5.App.Controls.Behaviors
{
    public class ScrollIntoViewForListBox : Behavior<ListBox>
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			this.AssociatedObject.SelectionChanged += this.AssociatedObject_SelectionChanged;
		}

		private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (sender is ListBox listBox && listBox.SelectedItem != null)
			{
				Execute.OnUIThread(() => 
                    {
                        try
                        {
                            // UpdateLayout runs first so that item containers exist when
                            // ScrollIntoView looks for the new item. Any exception from either
                            // call is swallowed.
                            listBox.UpdateLayout();
                            listBox.ScrollIntoView(listBox.SelectedItem);
                        }
                        catch
                        {
                        }
                    });

            }
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			this.AssociatedObject.SelectionChanged -= this.AssociatedObject_SelectionChanged;
		}

	}
}
