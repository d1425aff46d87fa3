/*
 * Edits a condition value either as a single choice picked from a context menu or as several
 * choices ticked in a checkbox popup; the mode is read once, when the template is applied.
 * ParseXmlNode sets the mode and fills Items from inline child nodes or a built-in set, or defers
 * to a ListRequest routed event raised on Loaded. Both modes show the current Text as a hyperlink.
 * Choosing items writes Text and Value back. In multi-select mode Value is a comma-joined list
 * with quoted entries, which the hyperlink click parses again to pre-check the boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;

namespace Korzh.EasyQuery.Wpf
{
    /// <summary>
    /// The control template must supply a TextBlock named PART_TextBlock. Without it
    /// AttachToVisualTree builds nothing and no link is shown.
    /// </summary>
    [TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
    public class ListXElement : XElement
    {
        const string delimiter = ",";

        TextBlock textBlock;
        Hyperlink hyperlink;
        bool multiSelect;
        ListBox listBox;
        Popup popup;

        /// <summary>
        /// Holds the text of an SQL child node. When it is non-empty it becomes the list data sent
        /// with ListRequest.
        /// </summary>
        protected string _sql = "";
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(ValueItemList), typeof(ListXElement));
        public static readonly RoutedEvent ListRequestEvent = EventManager.RegisterRoutedEvent("ListRequest", RoutingStrategy.Bubble, typeof(ListRequestEventHandler), typeof(ListXElement));

        string _customListName;
        /// <summary>
        /// Starts empty rather than null, so ListRequestEventArgs.Data can trim it when the list
        /// comes from a listName attribute.
        /// </summary>
        string _customListData = "";
        /// <summary>
        /// Guards against attaching more than one Loaded handler when RequestListItems runs more
        /// than once.
        /// </summary>
        bool _listRequestHandlerWasAdded = false;

        static ListXElement()
        {
            // Lets a theme style keyed to this type supply the template that holds PART_TextBlock.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ListXElement)
                , new FrameworkPropertyMetadata(typeof(ListXElement)));
        }

        public ListXElement()
        {
            // Each instance gets its own list. Inline items, built-in sets and ListRequest
            // handlers all add to this same list.
            Items = new ValueItemList();
        }
    /// <summary>
    /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
    /// </summary>
    public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // This runs after base.OnApplyTemplate so that GetTemplateChild can see the new
            // template's parts.
            AttachToVisualTree();
        }

        void AttachToVisualTree()
        {
            textBlock = (this.GetTemplateChild("PART_TextBlock") as TextBlock);
            if (textBlock != null)
            {
                // multiSelect comes from ParseXmlNode, so that call must happen before the
                // template is applied or the single-select layout is built.
                if (multiSelect)
                {   //create multiselect popup: border-> grid-> listbox

                    popup = new Popup();

                    var grid = new Grid {MinWidth = 240d};
                    listBox = new ListBox {MinWidth = 120d, SelectionMode = SelectionMode.Multiple};

                    grid.Background = new SolidColorBrush(Colors.LightGray);
                    var border = new Border
                    {
                         BorderThickness = new Thickness(1),
                         BorderBrush = new SolidColorBrush(Color.FromArgb(255, 240, 248, 255)),
                         Child = grid
                    };

                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                    grid.RowDefinitions.Add(new RowDefinition());
                    grid.RowDefinitions.Add(new RowDefinition());

                    var button = new Button { Margin = new Thickness(50.0d, 2.0d, 50.0d, 2.0d) };
                    // Row 0 holds the Apply button and row 1 holds the list, so the button stays
                    // above the scrolling checkboxes.
                    button.SetValue(Grid.RowProperty, 0);
                    button.Click += new RoutedEventHandler((o, ev) => Apply());
                    button.Content = QueryPanel.Texts.Get("ButtonTextApply");
                    button.Background = new SolidColorBrush(Colors.LightGray);
                    grid.Children.Add(button);                             
                    
                    listBox.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
                    listBox.SetValue(Grid.RowProperty, 1);
                    listBox.KeyDown += (o, ev) => {
                        // Pressing Return in the list commits the ticked boxes, just like the
                        // Apply button.
                        if (ev.Key == System.Windows.Input.Key.Return) Apply();
                    };
                    grid.Children.Add(listBox);

                    popup.Child = border;
                    popup.Placement = PlacementMode.Relative;
                    popup.PlacementTarget = textBlock;
                    // StaysOpen false closes the popup on an outside click without applying, so
                    // unapplied ticks are lost.
                    popup.StaysOpen = false;                 

                    hyperlink = new Hyperlink();
                    hyperlink.Click += new RoutedEventHandler((o, ev) =>
                    {
                        var selectedItems = new List<string>();
                        // Quoted entries are kept whole with their doubled quotes undone, so
                        // x,"a,b",y gives x, a,b and y.
                        selectedItems = SplitValue(Value);

                        // The checkboxes are rebuilt on every click from the current Items and
                        // Value. Apply relies on each Tag holding the item value and each Content
                        // being a TextBlock.
                        listBox.ItemsSource = Items.Select(item => new CheckBox { Content = new TextBlock { Text = item.Text }, Tag = item.Value, IsChecked = selectedItems.Contains(item.Value) });
                        popup.OpenWithCaution();
                    });

                    var txt = new TextBlock();

                    var binding = new Binding("Text");
                    binding.Source = this;
                    // Binding to this element's Text makes the link caption follow every change to
                    // Text.
                    txt.SetBinding(TextBlock.TextProperty, binding);

                    var bindingForIsEnabled = new Binding("IsEnabled");
                    bindingForIsEnabled.Source = this;
                    // Binding IsEnabled keeps the link from opening the popup while the element is
                    // disabled.
                    hyperlink.SetBinding(Hyperlink.IsEnabledProperty, bindingForIsEnabled);

                    hyperlink.Inlines.Add(txt);

                    textBlock.Inlines.Add(hyperlink);
                }
                else
                {
                    var editControl = new TextBox();
                    var popup = new Popup();


                    popup.Child = editControl;
                    popup.Placement = PlacementMode.Relative;
                    popup.PlacementTarget = textBlock;
                    popup.StaysOpen = false;

                    // In single-select mode the choices live in this context menu, which
                    // RefreshContextMenuItems refills on each click.
                    textBlock.ContextMenu = new ContextMenu();
                    
                    textBlock.ContextMenu.PlacementTarget = textBlock;
                    textBlock.ContextMenu.Placement = PlacementMode.Bottom;
                    textBlock.ContextMenu.MinWidth = 120;

                    hyperlink = new Hyperlink();
                    hyperlink.Click += new RoutedEventHandler(OnHyperlinkClick);
                    var txt = new TextBlock();

                    var binding = new Binding("Text");
                    binding.Source = this;
                    txt.SetBinding(TextBlock.TextProperty, binding);

                    var bindingForIsEnabled = new Binding("IsEnabled");
                    bindingForIsEnabled.Source = this;
                    hyperlink.SetBinding(Hyperlink.IsEnabledProperty, bindingForIsEnabled);

                    hyperlink.Inlines.Add(txt);

                    textBlock.Inlines.Add(hyperlink);
                }
            }
        }

        /// <summary>
        /// Builds Value and Text from the ticked boxes in list order, then closes the popup. If
        /// nothing is ticked, both become empty strings.
        /// </summary>
        void Apply()
        {
            var sbValues = new System.Text.StringBuilder(200);
            var sbTexts = new System.Text.StringBuilder(200);
            foreach (var cb in listBox.Items.Cast<CheckBox>().Where(c => c.IsChecked == true))
            {
                var s = cb.Tag.ToString();
                // A value that contains a comma is wrapped in quotes and its own quotes are
                // doubled, so a,b is stored as "a,b". Display texts are joined without quoting.
                if (s.IndexOf(",") >= 0)
                    s = "\"" + s.Replace("\"", "\"\"") + "\"";

                if (sbValues.Length > 0)
                {
                    sbValues.Append(",");
                    sbTexts.Append(",");
                }
                sbValues.Append(s);
                sbTexts.Append(((TextBlock)cb.Content).Text);
            }

            this.Text = sbTexts.ToString();
            this.Value = sbValues.ToString();
            popup.IsOpen = false;
        }

        private static List<string> SplitValue(string value)
        {
            var result = new List<string>();
            var sb = new System.Text.StringBuilder();
            int i = 0;
            while (true)
            {
                sb.Length = 0;
                if (i < value.Length && value[i] == '"')
                {
                    i++;
                    while (i < value.Length)
                    {
                        if (value[i] == '"')
                        {
                            if (i + 1 < value.Length && value[i + 1] == '"') { sb.Append('"'); i += 2; }
                            else { i++; break; }
                        }
                        else
                            sb.Append(value[i++]);
                    }
                }
                while (i < value.Length && value[i] != ',')
                    sb.Append(value[i++]);
                result.Add(sb.ToString());
                if (i >= value.Length)
                    break;
                i++;
            }
            return result;
        }

        public ValueItemList Items
        {
            get { return ((ValueItemList)GetValue(ItemsProperty)); }
            set { SetValue(ItemsProperty, value); }
        }

        void OnHyperlinkClick(object sender, RoutedEventArgs e)
        {
            // The menu is rebuilt before every opening, so items added later by a ListRequest
            // handler still appear.
            RefreshContextMenuItems();

            textBlock.ContextMenu.OpenWithCaution();
        }

        private void RefreshContextMenuItems()
        {
            if (multiSelect)
                return;

            textBlock.ContextMenu.Items.Clear();

            AddMenuItems(textBlock.ContextMenu.Items, Items);
        }

        private void AddMenuItems(ItemCollection contextMenuItems, ValueItemList valueItems)
        {
            foreach (ValueItem valueItem in valueItems)
            {
                MenuItem menuItem = new MenuItem();
                menuItem.Tag = valueItem.Value;
                menuItem.Header = valueItem.Text;
                // An item with Children becomes a submenu with no click handler, so only leaf
                // items can be chosen; the recursion handles any depth.
                if (valueItem.Children == null)
                    menuItem.Click += new RoutedEventHandler(OnMenuItemClick);
                else
                    AddMenuItems(menuItem.Items, valueItem.Children);
                contextMenuItems.Add(menuItem);
            }
        }

        void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops the click from bubbling to parent submenu items.
            e.Handled = true;
            MenuItem menuItem = (sender as MenuItem);
            if (menuItem != null)
            {
                // Header and Tag were set from the item's Text and Value in AddMenuItems, so the
                // casts read those strings back.
                this.Text = (string)menuItem.Header;
                this.Value = (string)menuItem.Tag;
            }
        }

        /// <summary>
        /// Reads the mode, then picks exactly one list source: an SQL child first, then a listName
        /// attribute, then inline child items. The first two return early, so value and text
        /// attributes are applied only for inline lists.
        /// </summary>
        public override void ParseXmlNode(System.Xml.XmlNode node)
        {
            var attr = node.Attributes["controlType"];
            if (attr != null)
            {
                if (attr.Value == "LISTBOX")
                    multiSelect = false;
                else if (attr.Value == "MULTILIST")
                    multiSelect = true;
            }
            attr = node.Attributes["multiselect"];
            if (attr != null)
            {
                // A multiselect attribute overrides controlType. bool.Parse throws on anything
                // other than true or false.
                multiSelect = bool.Parse(attr.Value);
            }
            
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.LocalName == "SQL")
                    _sql = childNode.InnerText;
            }

            if (!string.IsNullOrEmpty(_sql))
            {
                _customListName = "SQL";
                this._customListData = _sql;
                RequestListItems();
                return;
            }
            
            attr = node.Attributes["listName"];
            if (attr != null)
            {
                _customListName = attr.Value;
                RequestListItems();
                return;
            }

            if (node.ChildNodes.Count > 0)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    // Every child node here must carry both value and text attributes; if one is
                    // missing, the indexer returns null and dereferencing it throws.
                    var value = childNode.Attributes["value"].Value;
                    var text = childNode.Attributes["text"].Value;
                    Items.Add(new ValueItem(value, text));
                }
            }
            attr = node.Attributes["value"];
            if (attr != null)
                this.Value = attr.Value;

            attr = node.Attributes["text"];
            if (attr != null)
                this.Text = attr.Value;
        }

        /// <summary>
        /// The names BooleanValues, SpecDateValues and SpecTimeValues fill Items at once with
        /// placeholder values and localized captions. Any other name is left for ListRequest
        /// handlers to fill.
        /// </summary>
        private void RequestListItems()
        {
            if (_customListName == "BooleanValues")
            {
                Items.Add(new ValueItem("${true}", QueryPanel.Texts.Get("True")));
                Items.Add(new ValueItem("${false}", QueryPanel.Texts.Get("False")));
            }
            else if (_customListName == "SpecDateValues")
            {
                Items.Add(new ValueItem("${Today}", QueryPanel.Texts.Get("Today")));
                Items.Add(new ValueItem("${Yesterday}", QueryPanel.Texts.Get("Yesterday")));
                Items.Add(new ValueItem("${Tomorrow}", QueryPanel.Texts.Get("Tomorrow")));
                Items.Add(new ValueItem("${FirstDayOfMonth}", QueryPanel.Texts.Get("FirstDayOfMonth")));
                Items.Add(new ValueItem("${FirstDayOfYear}", QueryPanel.Texts.Get("FirstDayOfYear")));
            }
            else if (_customListName == "SpecTimeValues")
            {
                Items.Add(new ValueItem("${Now}", QueryPanel.Texts.Get("Now")));
                Items.Add(new ValueItem("${HourStart}", QueryPanel.Texts.Get("HourStart")));
                Items.Add(new ValueItem("${Midnight}", QueryPanel.Texts.Get("Midnight")));
                Items.Add(new ValueItem("${Noon}", QueryPanel.Texts.Get("Noon")));
            }
            else
                AddListRequestHandlerOnLoaded();
        }

        private void AddListRequestHandlerOnLoaded()
        {
            if (!_listRequestHandlerWasAdded)
            {
                // Raising the event on Loaded, rather than during parsing, gives it a place in the
                // tree so it can bubble to handlers on ancestors.
                this.Loaded += new RoutedEventHandler(
                    (o, e) =>
                        {                            
                            // The args carry this element's own Items list, so a handler must add
                            // to that list. Assigning a new ListItems does not change Items.
                            var args = new ListRequestEventArgs(_customListName, _customListData, Items, Condition, ListRequestEvent);
                            this.RaiseEvent(args);
                        });
                _listRequestHandlerWasAdded = true;
            }
        }

        /// <summary>
        /// Passed unchanged to ListRequest handlers along with the list name and data.
        /// </summary>
        public Condition Condition { get; set; }


        public event ListRequestEventHandler ListRequest
        {
            add { AddHandler(ListRequestEvent, value); }
            remove { RemoveHandler(ListRequestEvent, value); }
        }

        public delegate void ListRequestEventHandler(Object sender, ListRequestEventArgs e);
    }




    /// <summary>
    /// Maps the XML tag name List to this element. Create is virtual so a derived creator can
    /// return a subclass.
    /// </summary>
    class ListXElementCreator : IXElementCreator
    {
        public string TagName
        {
            get { return "List"; }
        }

        public virtual XElement Create()
        {
            return new ListXElement();
        }
    }

    public class ListRequestEventArgs : RoutedEventArgs
    {
        private string listName;
        private string data;
        private ValueItemList listItems;

        public readonly Condition Condition;

        public ListRequestEventArgs(string listName, string data, ValueItemList listItems, Condition condition, RoutedEvent routedEvent) : base(routedEvent)
        {
  
            this.listName   = listName;
            this.data       = data;
            this.listItems  = listItems;

            Condition       = condition;

            // The check runs after the fields are assigned, but a null list still aborts
            // construction.
            if (listItems == null) throw new System.Exception("listItems parameter can not be null");
        }

        public string ListName
        {
            get { return listName; }
        }

        public string SQL
        {
            // Returns the data as given, while Data returns it trimmed.
            get { return data; }
        }

        public string Data
        {
            get { return data.Trim(); }
        }

        public ValueItemList ListItems
        {
            get { return listItems; }
            set { listItems = value; }
        }
    }
}
