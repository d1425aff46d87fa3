// Stand-in for the package MahApps.Metro, which is not served here (a UI suite): the window and
// hamburger menu the views use, as plain WPF controls.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls.Dialogs")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/controls", "mah")]

namespace MahApps.Metro.Controls
{
    /// <summary>The suite's styled window; here a plain Window.</summary>
    public class MetroWindow : Window
    {
    }

    public delegate void ItemClickRoutedEventHandler(object sender, ItemClickEventArgs args);

    /// <summary>Tells which menu item was clicked.</summary>
    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(object clickedObject)
        {
            ClickedItem = clickedObject;
        }

        public object ClickedItem { get; }
    }

    /// <summary>A side menu: its items and option items in two plain lists; a click raises ItemClick.</summary>
    public class HamburgerMenu : ContentControl
    {
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(HamburgerMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty OptionsItemTemplateProperty =
            DependencyProperty.Register(nameof(OptionsItemTemplate), typeof(DataTemplate), typeof(HamburgerMenu), new PropertyMetadata(null));

        public HamburgerMenu()
        {
            var options = MenuList(OptionsItemsSourceProperty, OptionsItemTemplateProperty);
            var panel = new DockPanel();
            DockPanel.SetDock(options, Dock.Bottom);
            panel.Children.Add(options);
            panel.Children.Add(MenuList(ItemsSourceProperty, ItemTemplateProperty));
            Content = panel;
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DataTemplate OptionsItemTemplate
        {
            get => (DataTemplate)GetValue(OptionsItemTemplateProperty);
            set => SetValue(OptionsItemTemplateProperty, value);
        }

        private ListBox MenuList(DependencyProperty items, DependencyProperty template)
        {
            var list = new ListBox();
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = this, Path = new PropertyPath(items) });
            list.SetBinding(ItemsControl.ItemTemplateProperty, new Binding { Source = this, Path = new PropertyPath(template) });
            // A selection stands in for a click. The item is deselected at once, and the resulting
            // null pass returns early, so clicking the same item again raises ItemClick again and
            // no item stays selected, unlike MahApps.Metro's HamburgerMenu.
            list.SelectionChanged += (o, e) =>
            {
                if (list.SelectedItem == null)
                    return;
                var args = new ItemClickEventArgs(list.SelectedItem) { RoutedEvent = ItemClickEvent };
                list.SelectedItem = null;
                RaiseEvent(args);
            };
            return list;
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(HamburgerMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty OptionsItemsSourceProperty =
            DependencyProperty.Register(nameof(OptionsItemsSource), typeof(IEnumerable), typeof(HamburgerMenu), new PropertyMetadata(null));

        /// <summary>
        /// Nothing here reads IsPaneOpen, so both lists always show in full. In MahApps.Metro this
        /// property opens and closes the menu pane.
        /// </summary>
        public static readonly DependencyProperty IsPaneOpenProperty =
            DependencyProperty.Register(nameof(IsPaneOpen), typeof(bool), typeof(HamburgerMenu), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly RoutedEvent ItemClickEvent =
            EventManager.RegisterRoutedEvent(nameof(ItemClick), RoutingStrategy.Direct, typeof(ItemClickRoutedEventHandler), typeof(HamburgerMenu));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public IEnumerable OptionsItemsSource
        {
            get => (IEnumerable)GetValue(OptionsItemsSourceProperty);
            set => SetValue(OptionsItemsSourceProperty, value);
        }

        public bool IsPaneOpen
        {
            get => (bool)GetValue(IsPaneOpenProperty);
            set => SetValue(IsPaneOpenProperty, value);
        }

        public event ItemClickRoutedEventHandler ItemClick
        {
            add => AddHandler(ItemClickEvent, value);
            remove => RemoveHandler(ItemClickEvent, value);
        }
    }
}
