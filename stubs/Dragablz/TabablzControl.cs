// Stand-in for the package Dragablz, which is not served here (a UI suite): its tab control, as a
// plain WPF TabControl, with the header organiser the views set.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://dragablz.net/winfx/xaml/dragablz", "Dragablz")]

namespace Dragablz
{
    /// <summary>Lays out the tab headers.</summary>
    public interface IItemsOrganiser
    {
        Orientation Orientation { get; }
    }

    /// <summary>Headers in a row, one after another.</summary>
    public class HorizontalOrganiser : IItemsOrganiser
    {
        public Orientation Orientation => Orientation.Horizontal;
    }

    /// <summary>A tab control whose tabs could be dragged out; here a plain TabControl.</summary>
    public class TabablzControl : TabControl
    {
        public static readonly DependencyProperty HeaderItemsOrganiserProperty =
            DependencyProperty.Register(nameof(HeaderItemsOrganiser), typeof(IItemsOrganiser), typeof(TabablzControl),
                new PropertyMetadata(new HorizontalOrganiser(), OnHeaderItemsOrganiserChanged));

        public IItemsOrganiser HeaderItemsOrganiser
        {
            get => (IItemsOrganiser)GetValue(HeaderItemsOrganiserProperty);
            set => SetValue(HeaderItemsOrganiserProperty, value);
        }

        private static void OnHeaderItemsOrganiserChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var organiser = e.NewValue as IItemsOrganiser;
            ((TabablzControl)d).TabStripPlacement = organiser?.Orientation == Orientation.Vertical ? Dock.Left : Dock.Top;
        }
    }
}
