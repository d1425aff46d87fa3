/*
 * Hosts the main window's tabs, with the home tab created first and reachable through a Home menu
 * button. The status bar, menu and multimedia-icon properties are forwarded from whichever tab is
 * active, so the shell binds to this one object. Changing ActiveTab re-raises all forwarded
 * properties, and a handler on the active tab relays the changes it makes later. Tabs that are
 * removed or replaced are disposed.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using iSiMAN5.ViewModels.Base;
using MahApps.Metro.IconPacks;
using iSiMAN5.App.Controls.Menu;
using iSiMAN5.App.Localization;

namespace iSiMAN5.ViewModels.Global
{
	internal class TabsViewModel : MainWindowContentViewModelBase
	{
		private readonly HomeViewModel _home = new HomeViewModel();
		private ObservableCollection<MainWindowContentViewModelBase> _tabs = new ObservableCollection<MainWindowContentViewModelBase>();
		private MainWindowContentViewModelBase _activeTab;

		public TabsViewModel() : base(null)
		{
			Tabs.Add(_home);
			base.MenuItems.Add(LocalizationHelper.Localize(new MenuItem()
			{
				AccentForeground = true,
				Icon = new PackIconMaterial() { Kind = PackIconMaterialKind.Home },
				Action = () => { ActiveTab = _home; }
			}, "Home"));

			PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == "ActiveTab" && ActiveTab != null)
				{
					// Removing before adding means a tab that becomes active again holds only one
					// subscription.
					ActiveTab.PropertyChanged -= ActiveTabPropertyChanged;
					ActiveTab.PropertyChanged += ActiveTabPropertyChanged;
				}
			};

			Tabs.CollectionChanged += (o, e) =>
			{
				// Only Remove and Replace dispose the old items; a Reset from Clear carries no
				// OldItems, so nothing is disposed here.
				if (e.Action  == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
				{
					foreach (object item in e.OldItems)
					{
						if (item is IDisposable disposable)
						{
							disposable.Dispose();
						}
					}
				}
			};
		}

		public override bool IsMenuVisible
		{
			get
			{
				return ActiveTab?.IsMenuVisible ?? false;
			}
		}

		public override string StatusBarInfo
		{
			get { return ActiveTab?.StatusBarInfo; }
		}

		public override Action StatusBarInfoClickAction
		{
			get { return ActiveTab?.StatusBarInfoClickAction; }
		}

		/// <summary>
		/// Hides the base property. Reading it inserts this view model's own items at the front of
		/// the active tab's menu. Going through them in reverse with Insert(0) keeps their order:
		/// for [Home, X], X goes in first and Home then goes in front of it. The Contains check
		/// stops repeated reads from adding duplicates.
		/// </summary>
		public new ObservableCollection<MenuItem> MenuItems
		{
			get
			{
				if (ActiveTab is not null)
				{
					foreach (MenuItem item in base.MenuItems.Reverse())
					{
						if (!ActiveTab.MenuItems.Contains(item))
						{
							ActiveTab.MenuItems.Insert(0, item);
						}
					}

					return ActiveTab.MenuItems;
				}

				return base.MenuItems;
			}
		}

		public override Action MultimediaPathIconClickAction
		{
			get { return ActiveTab?.MultimediaPathIconClickAction; }
		}

		public override bool MultimediaPathIconError
		{
			get { return ActiveTab?.MultimediaPathIconError ?? false; }
		}

		public override bool MultimediaPathIconVisible
		{
			get { return ActiveTab?.MultimediaPathIconVisible ?? false; }
		}

		public override string MultimediaPathIconToolTip
		{
			get { return ActiveTab?.MultimediaPathIconToolTip; }
		}

		public ObservableCollection<MainWindowContentViewModelBase> Tabs
		{
			get { return _tabs; }
			set
			{
				if (Equals(Tabs, value))
				{
					return;
				}

				_tabs = value;
				OnPropertyChanged("Tabs");
			}
		}

		public MainWindowContentViewModelBase ActiveTab
		{
			get { return _activeTab; }
			set
			{
				if (Equals(_activeTab, value))
				{
					return;
				}

				// Every forwarded property is re-raised so bindings read them from the new tab;
				// ActiveTab is raised last.
				_activeTab = value;
				OnPropertyChanged("IsMenuVisible");
				OnPropertyChanged("StatusBarInfo");
				OnPropertyChanged("StatusBarInfoClickAction");
				OnPropertyChanged("MenuItems");
				OnPropertyChanged("MultimediaPathIconClickAction");
				OnPropertyChanged("MultimediaPathIconError");
				OnPropertyChanged("MultimediaPathIconVisible");
				OnPropertyChanged("MultimediaPathIconToolTip");
				OnPropertyChanged("ActiveTab");
			}
		}

		private void ActiveTabPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only these four are relayed, so changes to other forwarded properties, such as
			// IsMenuVisible or MenuItems, show only when the active tab changes.
			if (e.PropertyName == "StatusBarInfo")
			{
				OnPropertyChanged("StatusBarInfo");
			}
			else if (e.PropertyName == "MultimediaPathIconVisible")
			{
				OnPropertyChanged("MultimediaPathIconVisible");
			}
			else if (e.PropertyName == "MultimediaPathIconToolTip")
			{
				OnPropertyChanged("MultimediaPathIconToolTip");
			}
			else if (e.PropertyName == "MultimediaPathIconError")
			{
				OnPropertyChanged("MultimediaPathIconError");
			}
		}
	}
}
