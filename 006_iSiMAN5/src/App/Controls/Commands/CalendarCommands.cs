/*
 * Exposes one shared command that selects today's date in a Calendar passed as the command
 * parameter, then closes the Popup that hosts it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace iSiMAN5.App.Controls.Commands
{
	public static class CalendarCommands
	{
		public static ICommand SelectToday => _selectTodayCommand;

		private static readonly SelectTodayCommand _selectTodayCommand = new SelectTodayCommand();

		private sealed class SelectTodayCommand : ICommand
		{
			public event EventHandler CanExecuteChanged
			{
				// Tying CanExecuteChanged to RequerySuggested makes WPF re-query CanExecute on its
				// own, so a bound button is enabled once a Calendar parameter arrives.
				add { CommandManager.RequerySuggested += value; }
				remove { CommandManager.RequerySuggested -= value; }
			}

			public bool CanExecute(object parameter)
			{
				return parameter is Calendar;
			}

			public void Execute(object parameter)
			{
				if (!(parameter is Calendar calendar))
				{
					return;
				}

				DateTime now = DateTime.Today;
				calendar.SelectedDate = now;
				// Setting DisplayDate as well brings today's month into view when another month is
				// showing.
				calendar.DisplayDate = now;

				// The popup closes only when the calendar is its direct child.
				if (calendar.Parent is Popup popup)
				{
					popup.IsOpen = false;
				}
			}
		}
	}
}
