/*
 * Shows a query's sort columns as editable rows and lets the user add more from a context menu of
 * the model's entities and attributes or by dropping entity tree nodes onto the panel. Template
 * parts are resolved in OnApplyTemplate, and the context menu is built from the query's model once
 * the parts and Query both exist. Query change events and element value changes all lead to
 * Refresh, which rebuilds every row from Query.SortedColumns and then resizes the grid rows. New
 * columns are always created in ascending order and added to Query.JustSortedColumns. Drag
 * handlers are attached on Loaded and removed on Unloaded.
 */
using EasyData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Korzh.EasyQuery.Wpf
{
    /// <summary>
    /// PART_Hyperlink and PART_InnerTextBlock are also looked up, but only inside
    /// PART_NewRowTextBlock handling, so they are used only when that part exists.
    /// </summary>
    [TemplatePart(Name = "PART_NewRowTextBlock", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_Grid", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_ListBox", Type = typeof(ListBox))]
    public class SortingPanel : XPanel
    {
        /// <summary>
        /// Changes made through the dependency property are handled in QueryPropertyChanged, which
        /// moves the panel's event handlers from the old query to the new one.
        /// </summary>
        public static readonly DependencyProperty QueryProperty = DependencyProperty.Register(
            "Query", typeof(Query), typeof(SortingPanel),
            new FrameworkPropertyMetadata(null,
                QueryPropertyChanged)
        );

        static SortingPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SortingPanel), new FrameworkPropertyMetadata(typeof(SortingPanel)));
        }

        public string AttributeElementFormat { get; set; } = "{entity} {attr}";

        Grid _grid;
        ListBox _listBox;

        TextBlock textBlockAddCondition;
        Hyperlink hyperlinkAddCondition;

        /// <summary>
        /// Keeps the Loaded handler from attaching the same drag handlers twice; it is cleared on
        /// Unloaded so a reloaded panel attaches them again.
        /// </summary>
        bool _isDragDropHandlersRegistered;
        bool _queryErrorRowAdded;
        DragEventHandler _dragEnterHandler;
        DragEventHandler _dropEventHandler;

        /// <summary>
        /// The three query handlers are kept in fields so that QueryPropertyChanged can detach
        /// exactly these delegates from the previous query.
        /// </summary>
        ColumnsChangedEventHandler _columnsChangedHandler;

        SortOrderChangedEventHandler _sortOrderChangedHandler;

        EventHandler _modelChangedHandler;

        ColumnsChangedEventHandler _layoutColumnsChangedHandler;

        ColumnsChangedEventHandler _setterColumnsChangedHandler;

        SortOrderChangedEventHandler _setterSortOrderChangedHandler;

        public SortingPanel() : base()
        {
            this.AddHandler(XElement.ValueChangedEvent, new RoutedEventHandler(OnXElementValueChanged));
            this.Loaded += (obj, args) =>
            {
                // At runtime, with no query set, the add link is hidden and a single red row shows
                // the localized "errQueryNotSet" text instead of any sort columns.
                if (!DesignerProperties.GetIsInDesignMode(this) && this.Query == null && !_queryErrorRowAdded)
                {
                    _queryErrorRowAdded = true;
                    IsAddRowVisible = false;
                    var row = new XRow(this);
                    var label = new XElement();
                    label.Text = QueryPanel.Texts.Get("errQueryNotSet");
                    label.Foreground = new SolidColorBrush(Colors.Red);
                    label.FontSize = 16;
                    row.Elements.Add(label);
                    this.Rows.Add(row);
                }
                RegisterDragDropEvents();
            };

            this.Unloaded += (obj, args) =>
            {
                UnregisterDragDropEvents();
            };
        }

        /// <summary>
        /// Rebuilds the add menu from the current model and then the rows. Query must be non-null
        /// because Query.Model is read before any check; with no model or no template part it does
        /// nothing.
        /// </summary>
        public void UpdateModelInfo()
        {
            if (Query.Model != null && textBlockAddCondition != null)
            {
                textBlockAddCondition.ContextMenu.Items.Clear();
                FillEntityContextMenuItems(Query.Model.EntityRoot, textBlockAddCondition.ContextMenu.Items);
                Refresh();
            }
        }

        private void RegisterDragDropEvents()
        {
            // Before the template is applied there is no grid, so nothing is attached and the flag
            // stays false; a later Loaded can try again.
            if (_grid == null)
                return;

            if (!_isDragDropHandlersRegistered)
            {
                _dragEnterHandler = (o, e) =>
                {
                    // A drag that carries no data in the "myFormat" format is marked with no drop effect.
                    if (!e.Data.GetDataPresent("myFormat"))
                    {
                        e.Effects = DragDropEffects.None;
                    }
                };
                _grid.DragEnter += _dragEnterHandler;

                _dropEventHandler = Grid_Drop;
                _grid.Drop += _dropEventHandler;

                _isDragDropHandlersRegistered = true;
            }
        }

        private void UnregisterDragDropEvents()
        {
            // The flag is cleared even when there is no grid, so the next Loaded always re-runs
            // registration.
            _isDragDropHandlersRegistered = false;
            if (_grid == null)
                return;

            _grid.DragEnter -= _dragEnterHandler;
            _grid.Drop -= _dropEventHandler;
        }

        static void QueryPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SortingPanel panel = o as SortingPanel;
            // A null new value returns after the handlers are removed from the old query.
            if (panel == null)
                return;

            panel.RefreshMenuItems();
            if (e.OldValue is Query oldQuery)
            {
                oldQuery.ColumnsChanged -= panel._columnsChangedHandler;
                oldQuery.SortOrderChanged -= panel._sortOrderChangedHandler;
                oldQuery.ModelChanged -= panel._modelChangedHandler;
                oldQuery.ColumnsChanged -= panel._layoutColumnsChangedHandler;
            }
            if (panel.Query == null)
                return;

            // Column, model and sort-order changes all rebuild the add menu and the rows the same
            // way.
            panel._columnsChangedHandler = (obj, args) =>
            {
                panel.RefreshMenuItems();
                panel.Refresh();
            };

            panel._modelChangedHandler = (obj, args) =>
            {
                panel.RefreshMenuItems();
                panel.Refresh();
            };

            panel._sortOrderChangedHandler = (obj, args) =>
            {
                panel.RefreshMenuItems();
                panel.Refresh();
            };

            panel.Query.ColumnsChanged += panel._columnsChangedHandler;
            panel.Query.SortOrderChanged += panel._sortOrderChangedHandler;
            panel.Query.ModelChanged += panel._modelChangedHandler;
            if (panel._layoutColumnsChangedHandler != null)
                panel.Query.ColumnsChanged += panel._layoutColumnsChangedHandler;

            panel.Refresh();
        }

        /// <summary>
        /// Picks which grid row takes the leftover space. Example: a list wanting 150 plus a
        /// 20-high add link in a 160-high grid gives 170 &gt;= 160, so row 0 becomes star-sized and
        /// row 2 sizes to content; with a 200-high grid row 0 sizes to content and row 2 takes the
        /// rest.
        /// </summary>
        private void UpdatePanelLayout()
        {
            if (_listBox == null || textBlockAddCondition == null || _grid == null)
                return;

            // Forces a layout pass so DesiredSize and ActualHeight reflect the rows just rebuilt
            // by Refresh.
            this.UpdateLayout();

            if (_listBox.DesiredSize.Height + textBlockAddCondition.ActualHeight >= _grid.ActualHeight)
            {
                _grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                _grid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Auto);

            }
            else
            {
                _grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                _grid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
            }
        }

        public bool IsAddRowVisible
        {
            // Reads false whenever the add text block part has not been found.
            get => textBlockAddCondition != null && textBlockAddCondition.Visibility == Visibility.Visible;
            set
            {
                // A layout pass can apply the template, which fills the part fields through
                // OnApplyTemplate; if they are still missing the setter does nothing.
                if (_grid == null || textBlockAddCondition == null)
                {
                    this.UpdateLayout();
                }
                if (_grid == null || textBlockAddCondition == null)
                    return;

                if (value)
                {
                    _grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                    textBlockAddCondition.Visibility = Visibility.Visible;
                }
                else
                {
                    _grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    // Hidden, not Collapsed, so the add link keeps its space while row 0 becomes
                    // star-sized.
                    textBlockAddCondition.Visibility = Visibility.Hidden;
                }
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Any element value change that reaches the panel rebuilds every row from the query.
        /// </summary>
        private void OnXElementValueChanged(object sender, RoutedEventArgs e)
        {
            Refresh();
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachToVisualTree();
        }

        private void AttachToVisualTree()
        {
            this.textBlockAddCondition = GetTemplateChild("PART_NewRowTextBlock") as TextBlock;
            if (textBlockAddCondition != null)
            {
                // A fresh menu is created on every template application; its items are filled
                // later by RefreshMenuItems.
                textBlockAddCondition.ContextMenu = new ContextMenu();
                textBlockAddCondition.ContextMenu.MinWidth = 120;

                this.hyperlinkAddCondition = GetTemplateChild("PART_Hyperlink") as Hyperlink;
                if (hyperlinkAddCondition != null)
                {
                    hyperlinkAddCondition.Click += OnNewRowHyperlinkClick;
                    var query = GetTemplateChild("PART_InnerTextBlock") as TextBlock;
                    if (query != null)
                    {
                        // The inner text block shows the localized add-column command wrapped in
                        // square brackets.
                        query.Text = "[" + QueryPanel.Texts.Get("CmdClickToAddColumn") + "]";
                    }
                }

                // Runs before _grid is read, so the menu can be filled even if the template has no
                // grid.
                RefreshMenuItems();

                _grid = GetTemplateChild("PART_Grid") as Grid;
                if (_grid != null)
                {
                    _listBox = GetTemplateChild("PART_ListBox") as ListBox;
                    if (_listBox != null && Query != null)
                    {
                        // Only row 0 is resized here, using the same height comparison as
                        // UpdatePanelLayout, followed by a layout pass.
                        this.Query.ColumnsChanged -= _layoutColumnsChangedHandler;
                        _layoutColumnsChangedHandler = (object o, QueryColumnsChangeEventArgs e) =>
                        {
                            if (_listBox.DesiredSize.Height + textBlockAddCondition.ActualHeight >= _grid.ActualHeight)
                            {
                                _grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                            }
                            else
                            {
                                _grid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                            }
                            this.UpdateLayout();
                        };
                        this.Query.ColumnsChanged += _layoutColumnsChangedHandler;
                    }
                }
            }
        }
        
        /// <summary>
        /// Needs the text block, the hyperlink, Query and its Model; without any of them it does
        /// nothing.
        /// </summary>
        private void RefreshMenuItems()
        {
            if (textBlockAddCondition == null || hyperlinkAddCondition == null || Query == null || Query.Model == null)
            {
                return;
            }

            textBlockAddCondition.ContextMenu.Items.Clear();
            FillEntityContextMenuItems(Query.Model.EntityRoot, textBlockAddCondition.ContextMenu.Items);
        }

        /// <summary>
        /// Builds a ValueItem tree first and converts it to menu items, so the tree logic is shared
        /// with other internal callers of FillEntityTree.
        /// </summary>
        private void FillEntityContextMenuItems(Entity parentEntity, ItemCollection menuItems)
        {
            var items = new ValueItemList();
            FillEntityTree(parentEntity, items);
            ValueItemsToContextMenuItems(items, menuItems);
        }

        private void ValueItemsToContextMenuItems(ValueItemList items, ItemCollection menuItems)
        {
            foreach (ValueItem item in items)
            {
                MenuItem menuItem = new MenuItem();
                menuItem.Tag = item.Value;
                menuItem.Header = item.Text;
                menuItems.Add(menuItem);
                // Entity items always get a Children list, even an empty one, so they become
                // submenus without a click handler; only attribute items, which have no Children,
                // add a column when clicked.
                if (item.Children != null)
                {
                    ValueItemsToContextMenuItems(item.Children, menuItem.Items);
                }
                else
                {
                    menuItem.Click += OnNewRowMenuItemClick;
                }
            }
        }

        /// <summary>
        /// Walks the entity tree depth first, listing usable sub-entities before attributes at each
        /// level. Sub-entities are kept only when non-empty and marked for sorting; SortEntities
        /// orders entities by Name and attributes by Caption, and any other XSortOrder value keeps
        /// model order.
        /// </summary>
        internal void FillEntityTree(Entity parentEntity, ValueItemList items)
        {
            IEnumerable<Entity> entities = parentEntity.SubEntities.Where(e => !e.IsEmpty && e.UseInSorting);
            if (sortEntities == XSortOrder.Ascending)
            {
                entities = entities.OrderBy(e => e.Name);
            }
            else if (sortEntities == XSortOrder.Descending)
            {
                entities = entities.OrderByDescending(e => e.Name);
            }
            foreach (var entity in entities)
            {
                // Entity items carry the name as value, while attribute items carry the attribute
                // Id, which the menu click handler uses for lookup.
                ValueItem item = new ValueItem(entity.Name, entity.Name);
                items.Add(item);
                item.Children = new ValueItemList();
                FillEntityTree(entity, item.Children);
            }

            IEnumerable<EntityAttr> attributes = parentEntity.Attributes.Where(a => a.UseInSorting);
            if (sortEntities == XSortOrder.Ascending)
            {
                attributes = attributes.OrderBy(e => e.Caption);
            }
            else if (sortEntities == XSortOrder.Descending)
            {
                attributes = attributes.OrderByDescending(e => e.Caption);
            }
            foreach (var attr in attributes)
            {
                ValueItem item = new ValueItem(attr.Id, attr.Caption);
                items.Add(item);
            }
        }

        private void OnNewRowMenuItemClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            var mi = sender as MenuItem;
            if (mi != null)
            {
                // The tag holds the attribute Id set from ValueItem.Value in
                // ValueItemsToContextMenuItems; the attribute is searched for from the model root.
                string newEntityId = (string)mi.Tag;
                var attr = Query.Model.EntityRoot.FindAttributeById(newEntityId);
                var entityAttrExpr = Query.CreateEntityAttrExpr(attr);
                // New sort columns always start ascending; the user can switch direction
                // afterwards in the row's dropdown.
                IColumnDescriptor descriptor = new ColumnDescriptor(entityAttrExpr) { Sorting = SortDirection.Ascending };
                var newSortCol = Query.CreateColumn(ref descriptor);
                Query.JustSortedColumns.Add(newSortCol);
                if (_listBox != null)
                {
                    var list = (XRowList)_listBox.ItemsSource;
                    // Selects and scrolls to the last entry of the list bound to the ListBox; the
                    // count check covers an empty list.
                    if (list.Count > 0)
                    { 
                        _listBox.ScrollIntoView(list[list.Count - 1]);
                        _listBox.SelectedIndex = list.Count - 1;
                    }
                }
            }
        }

        /// <summary>
        /// Discards every row and rebuilds from Query.SortedColumns, so any row state not stored on
        /// the column is lost on each refresh.
        /// </summary>
        private void Refresh()
        {
            if (Query == null) return;

            Rows.Clear();
            foreach (var sortCol in Query.SortedColumns)
            {
                // Columns used only for sorting get a SimpleSortingRow; other columns get a
                // generic row with a sorting button, the caption and a direction dropdown.
                if (sortCol.IsJustSorting)
                {
                    Rows.Add(new SimpleSortingRow(sortCol, this));
                }
                else
                {
                    var xRow = new XRow(this);
                    // The tag links the row back to its column so OnValueChanged can write the
                    // chosen direction to it.
                    xRow.Tag = sortCol;
                    xRow.IsEnabled = sortCol.IsEnabled;
                    xRow.Elements.Add(new SortingButton(sortCol));
                    xRow.Elements.Add(new XElement()
                    {
                        Text = sortCol.Caption
                    });
                    var typeBox = new ListXElement();
                    // The text key comes from the enum name, e.g. Descending gives
                    // "CmdDescending", which matches the dropdown item's text; Value stores the
                    // same enum name so OnValueChanged can parse it back.
                    typeBox.Text = QueryPanel.Texts.Get("Cmd" + sortCol.Sorting.ToString());
                    typeBox.Value = sortCol.Sorting.ToString();
                    typeBox.Items.Add(new ValueItem("Ascending", QueryPanel.Texts.Get("CmdAscending")));
                    typeBox.Items.Add(new ValueItem("Descending", QueryPanel.Texts.Get("CmdDescending")));
                    xRow.Elements.Add(typeBox);

                    // This handler is attached to each generic row, separately from the
                    // panel-level handler added in the constructor.
                    xRow.AddHandler(XElement.ValueChangedEvent, new RoutedEventHandler(OnValueChanged));
                    Rows.Add(xRow);
                }
            }
            UpdatePanelLayout();
        }

        private void OnValueChanged(object sender, RoutedEventArgs e)
        {
            // Only the direction dropdown changes the column; value changes from other elements in
            // the row are ignored here.
            if (e.OriginalSource is ListXElement)
            {
                ((QueryColumn)((XRow)sender).Tag).Sorting = (SortDirection)Enum.Parse(typeof(SortDirection), ((XElement)e.OriginalSource).Value);
            }
        }

        private void OnNewRowHyperlinkClick(object sender, RoutedEventArgs e)
        {
            // Anchors the add menu directly below the add link before opening it.
            this.textBlockAddCondition.ContextMenu.PlacementTarget = this.textBlockAddCondition;
            this.textBlockAddCondition.ContextMenu.Placement = PlacementMode.Bottom;
            WpfControlsExtensions.OpenWithCaution(this.textBlockAddCondition.ContextMenu);
        }

        public Query Query
        {
            get { return (Query)GetValue(QueryProperty); }
            set
            {
                // Bindings and styles set the value through SetValue without running this setter;
                // those changes reach QueryPropertyChanged only.
                if (this.Query != null)
                {
                    this.Query.ColumnsChanged -= _setterColumnsChangedHandler;
                    this.Query.SortOrderChanged -= _setterSortOrderChangedHandler;
                }

                SetValue(QueryProperty, value);
                if (value != null)
                {
                    _setterSortOrderChangedHandler = (object o, SortOrderChangedEventArgs e) => { this.Refresh(); };
                    _setterColumnsChangedHandler = (object o, QueryColumnsChangeEventArgs e) => { this.Refresh(); };
                    this.Query.SortOrderChanged += _setterSortOrderChangedHandler;
                    this.Query.ColumnsChanged += _setterColumnsChangedHandler;
                    this.Refresh();
                }
            }
        }

        XSortOrder sortEntities;
        /// <summary>
        /// Setting this rebuilds the add menu in the new order; it has no effect until the template
        /// parts and a Query exist.
        /// </summary>
        public XSortOrder SortEntities
        {
            get => sortEntities;
            set
            {
                sortEntities = value;
                RefreshMenuItems();
            }
        }

        private void Grid_Drop(object o, DragEventArgs e)
        {
            // Reads the dragged node under the custom "myFormat" data format; any other payload is
            // ignored.
            EntityTreeNode node = e.Data.GetData("myFormat") as EntityTreeNode;
            if (node == null)
                return;

            if (node.Data is Entity)
            {
                // BeginUpdate and EndUpdate wrap all the additions from one entity, and the
                // finally block ends the update even if creating a column throws.
                Query.JustSortedColumns.BeginUpdate();
                try
                {
                    foreach (EntityTreeNode childNode in node.Children)
                    {
                        // Only direct child attributes marked UseInResult are added; nested
                        // entities under the dropped node are skipped.
                        if (childNode.Data is EntityAttr childAttr && childAttr.UseInResult)
                        {
                            IColumnDescriptor descriptor = new ColumnDescriptor(childAttr.Id, null, SortDirection.Ascending);
                            var newSimpleCol = Query.CreateColumn(ref descriptor);
                            Query.JustSortedColumns.Add(newSimpleCol);
                        }
                    }
                }
                finally
                {
                    Query.JustSortedColumns.EndUpdate();
                }
            }
            else if (node.Data is EntityAttr attr)
            {
                // An attribute not usable for sorting is replaced by its lookup attribute when it
                // has one; otherwise it is added as it is.
                if (!attr.UseInSorting && attr.LookupAttr != null)
                {
                    attr = attr.LookupAttr;
                }
                IColumnDescriptor descriptor = new ColumnDescriptor(attr.Id, null, SortDirection.Ascending);
                var newSimpleCol = Query.CreateColumn(ref descriptor);
                Query.JustSortedColumns.Add(newSimpleCol);
            }
        }

    }
}
