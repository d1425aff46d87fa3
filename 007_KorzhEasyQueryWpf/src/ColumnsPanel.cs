/*
 * Shows a query's result columns as a list of rows, one per column, with an add-column link whose
 * menu lists the model's result attributes. Setting Query hooks its ColumnsChanged and
 * ModelChanged events so that any change rebuilds every row. The row type is chosen by whether the
 * column expression is an aggregate function. Columns are added from the menu or by dropping an
 * entity tree node on the grid, and only when EditMode is All. Grid row heights switch between
 * Auto and Star so the list can scroll once it fills the panel.
 */
namespace Korzh.EasyQuery.Wpf
{
    using System;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.ComponentModel;

    [TemplatePart(Name = "PART_NewRowTextBlock", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_Grid", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_ListBox", Type = typeof(ListBox))]
    public class ColumnsPanel : XPanel
    {
        static ColumnsPanel()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            //This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColumnsPanel), new FrameworkPropertyMetadata(typeof(ColumnsPanel)));
            
            QueryProperty =
                DependencyProperty.Register("Query", typeof(Query), typeof(ColumnsPanel), new FrameworkPropertyMetadata(null, QueryChanged));

           
        }

        public string AttributeElementFormat { get; set; } = "{entity} {attr}";

        private Grid _panelGrid;
        private ListBox _panelListBox;
        private TextBlock _newRowTextBlock;
        private Hyperlink _newRowHyperlink;

        /// <summary>
        /// Prevents subscribing the drop handlers twice, since Loaded can fire more than once for
        /// the same control.
        /// </summary>
        private bool _isDragDropHandlersRegistered = false;
        /// <summary>
        /// Kept in fields so the same delegate instances can be unsubscribed on Unloaded.
        /// </summary>
        private DragEventHandler _dragEnterHandler;
        private DragEventHandler _dropEventHandler;

        /// <summary>
        /// Kept so the handlers can be detached from the old query when Query changes.
        /// </summary>
        private ColumnsChangedEventHandler _columnsChangedHandler;
        
        private EventHandler _modelChangedHandler;

        private ColumnsChangedEventHandler _layoutColumnsChangedHandler;

        private ColumnsChangedEventHandler _queryColumnsChangedHandler;

        private bool _queryErrorRowAdded;

        /// <summary>
        /// Edit restriction levels from All to None; the rows' and column buttons' handlers decide
        /// which operations each level permits.
        /// </summary>
        public enum EditModeKind { All, FixedList, FixedColumns, FixedColumnsDontMove, SortingOnly, OrderOnly, None}

        EditModeKind _editMode;

        public ColumnsPanel()
        {
            EditMode = EditModeKind.All;
            // Outside the designer, a missing Query is reported by hiding the add link and adding
            // one red error row.
            Loaded += (obj, args) =>
            {
                if (!DesignerProperties.GetIsInDesignMode(this) && Query == null && !_queryErrorRowAdded)
                {
                    _queryErrorRowAdded = true;
                    IsAddRowVisible = false;
                    XRow nxr = new XRow(this);
                    XElement nxe = new XElement();
                    nxe.Text = QueryPanel.Texts.Get("errQueryNotSet");
                    nxe.Foreground = new SolidColorBrush(Colors.Red);
                    nxe.FontSize = 16;
                    nxr.Elements.Add(nxe);
                    Rows.Add(nxr);
                }
                RegisterDragDropEvents();
            };

            Unloaded += (obj, args) =>
            {
                UnregisterDragDropEvents();                
            };
        }

        private void RegisterDragDropEvents()
        {
            // Returns early while the template has not supplied the grid; each Loaded calls this
            // again.
            if (_panelGrid == null)
            {
                return;
            }

            if (!_isDragDropHandlersRegistered)
            {
                _dragEnterHandler = _dragEnterHandler ?? ((object o, DragEventArgs e) =>
                {
                    if (!(e.Data.GetData("myFormat") is EntityTreeNode))
                    {
                        e.Effects = DragDropEffects.None;
                    }
                });
                _panelGrid.DragEnter += _dragEnterHandler;

                _dropEventHandler = new DragEventHandler((object o, DragEventArgs e) =>
                {
                    // Drops are ignored unless every edit is allowed.
                    if (EditMode != EditModeKind.All) { return; }

                    // The node is read under the custom format name myFormat, so the drag source
                    // must store it under that name.
                    EntityTreeNode node = e.Data.GetData("myFormat") as EntityTreeNode;
                    if (node == null)
                    {
                        return;
                    }
                    // Dropping an entity adds one column for each direct child attribute marked
                    // UseInResult, in tree order. The adds are batched between BeginUpdate and
                    // EndUpdate, and EndUpdate sits in finally so it runs even if creating a
                    // column throws.
                    if (node.Data is Entity)
                    {
                        this.Query.Columns.BeginUpdate();
                        try
                        {
                            foreach (EntityTreeNode subNode in node.Children)
                            {
                                var attr = subNode.Data as EntityAttr;
                                if (attr != null && attr.UseInResult)
                                {
                                    var column = this.Query.CreateColumn(new ColumnDescriptor(attr.Id, null, EasyData.SortDirection.None));
                                    this.Query.Columns.Add(column);
                                }
                            }
                        }
                        finally
                        {
                            this.Query.Columns.EndUpdate();
                        }

                    }
                    else
                    {
                        var attrib = node.Data as EntityAttr;
                        if (attrib != null)
                        {
                            // An attribute not usable in results is swapped for its lookup
                            // attribute when it has one; otherwise it is added as it is.
                            if (!attrib.UseInResult && attrib.LookupAttr != null)
                                attrib = attrib.LookupAttr;
                            var column = this.Query.CreateColumn(new ColumnDescriptor(attrib.Id, null, EasyData.SortDirection.None));
                            this.Query.Columns.Add(column);
                        }
                    }
                });
                _panelGrid.Drop += _dropEventHandler;
                _isDragDropHandlersRegistered = true;
            }
        }

        private void UnregisterDragDropEvents()
        {
            // The flag is cleared first, so the next Loaded subscribes again even when the grid is
            // missing.
            _isDragDropHandlersRegistered = false;

            if (_panelGrid == null)
            {
                return;
            }

            _panelGrid.DragEnter -= _dragEnterHandler;
            _panelGrid.Drop -= _dropEventHandler;

        }

        /// <summary>
        /// Change callback for Query, which runs however the value is set, including through
        /// bindings. It refills the add-column menu and moves the stored ColumnsChanged and
        /// ModelChanged handlers from the old query to the new one. It then rebuilds the rows. A
        /// null new value only detaches the old handlers.
        /// </summary>
        private static void QueryChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var panel = o as ColumnsPanel;
            if (panel == null)
            {
                return;
            }

            //DetachOldHandlers
            var oldQuery = e.OldValue as Query;
            if (oldQuery != null)
            {
                oldQuery.ColumnsChanged -= panel._columnsChangedHandler;
                oldQuery.ModelChanged -= panel._modelChangedHandler;
                oldQuery.ColumnsChanged -= panel._layoutColumnsChangedHandler;
            }

            if (panel.Query == null)
            {
                return;
            }
            panel.RefreshMenuItems();

            panel._columnsChangedHandler = new ColumnsChangedEventHandler((obj, args) => panel.Refresh());                
            panel.Query.ColumnsChanged += panel._columnsChangedHandler;

            // A model change affects both the attribute menu and the rows, so both are rebuilt.
            panel._modelChangedHandler = new EventHandler((obj, args) => 
            { 
                panel.RefreshMenuItems();
                panel.Refresh();
            });                
            panel.Query.ModelChanged += panel._modelChangedHandler;
            if (panel._layoutColumnsChangedHandler != null)
                panel.Query.ColumnsChanged += panel._layoutColumnsChangedHandler;

            panel.Refresh();
        }

        /// <summary>
        /// Reloads the add-column menu and the rows from the current model; does nothing until the
        /// template's add link exists.
        /// </summary>
        public void UpdateModelInfo()
        {
            if (this.Query.Model == null || _newRowTextBlock == null)
            {
                return;
            }
            _newRowTextBlock.ContextMenu.Items.Clear();
            FillEntityContextMenuItems(this.Query.Model.EntityRoot, _newRowTextBlock.ContextMenu.Items);
            Refresh();
        }

        private void RefreshMenuItems()
        {
            if (_newRowTextBlock == null || Query == null || Query.Model == null)
            {
                return;
            }
            _newRowTextBlock.ContextMenu.Items.Clear();
            FillEntityContextMenuItems(this.Query.Model.EntityRoot, _newRowTextBlock.ContextMenu.Items);
        }

        /// <summary>
        /// Menu entries list result attributes only, sorted by SortEntities, and every click goes
        /// to OnAddColumnMenuItemClick.
        /// </summary>
        private EntityMenuFillerSettings GetEntityMenuFillerSettings()
        {
            var settings = EntityMenuFillerSettings
                .GetResultAttributesOnly()
                .UseSorting(this.SortEntities)
                .UseMenuItemClickHandler(OnAddColumnMenuItemClick);
            return settings;
        }

        internal void FillEntityContextMenuItems(Entity parentEntity, ItemCollection menuItems)
        {
            
            WpfUtils.FillEntityContextMenuItems(parentEntity, menuItems, GetEntityMenuFillerSettings());
        }

        /// <summary>
        /// Fills a value-item list with the same settings the add-column menu uses.
        /// </summary>
        internal void FillEntityTree(Entity parentEntity, ValueItemList items)
        {
            WpfUtils.FillEntityTree(parentEntity, items, GetEntityMenuFillerSettings());
        }

        public bool IsAddRowVisible
        {
            get { return _newRowTextBlock != null && _newRowTextBlock.Visibility == Visibility.Visible; }
            // If the template parts are missing, a layout pass is forced, which can apply the
            // template and fill them. The setter then checks again and does nothing if they are
            // still missing. Visible gives grid row 0 Auto height; hidden gives it Star.
            set 
            {
                if (_panelGrid == null || _newRowTextBlock == null)
                {
                    this.UpdateLayout();
                }
                if (_panelGrid == null || _newRowTextBlock == null)
                {
                    return;
                }
                if (value)
                {
                    _panelGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                    _newRowTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    _panelGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    _newRowTextBlock.Visibility = Visibility.Collapsed;
                }
                this.UpdateLayout();
            }
        }

        public EditModeKind EditMode
        {
            get
            {
                return _editMode;
            }
            // Setting the mode rebuilds all rows, because each row and its column button copy the
            // mode when built.
            set
            {
                _editMode = value;
                Refresh();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachToVisualTree();
        }

        /// <summary>
        /// The add-column text block gets a fresh context menu before RefreshMenuItems runs, since
        /// that call fills this menu. The hyperlink opens the menu, and the inner text block shows
        /// the localized add-column prompt in brackets.
        /// </summary>
        private void AttachToVisualTree()
        {
            _newRowTextBlock = GetTemplateChild("PART_NewRowTextBlock") as TextBlock;
            if (_newRowTextBlock != null)
            {
                _newRowTextBlock.ContextMenu = new ContextMenu();
                _newRowTextBlock.ContextMenu.MinWidth = 120;

                _newRowHyperlink = GetTemplateChild("PART_Hyperlink") as Hyperlink;
                if (_newRowHyperlink != null)
                {
                    _newRowHyperlink.Click += OnNewRowHyperlinkClick;

                    var innerTextBlock = GetTemplateChild("PART_InnerTextBlock") as TextBlock;
                    if (innerTextBlock != null)
                    {
                        innerTextBlock.Text = "[" + QueryPanel.Texts.Get("CmdClickToAddColumn") + "]";
                    }
                }

                RefreshMenuItems();
                
                _panelGrid = GetTemplateChild("PART_Grid") as Grid;
                if (_panelGrid != null)
                {
                    _panelListBox = GetTemplateChild("PART_ListBox") as ListBox;
                    if ((_panelListBox != null) && (this.Query != null))
                    {
                        // Created only when Query is already set at the time the template is
                        // applied; QueryChanged then moves it to each new query.
                        this.Query.ColumnsChanged -= _layoutColumnsChangedHandler;
                        _layoutColumnsChangedHandler = (o, e) =>
                        {
                            //After new colums was added in ListBox try to detect if its height is more than the panel
                            //and rearrange panel's rows to make ListBox scrollable
                            if (_panelListBox.DesiredSize.Height + _newRowTextBlock.ActualHeight >= _panelGrid.ActualHeight)
                            {
                                _panelGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                            }
                            else
                            {
                                _panelGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                            }
                            this.UpdateLayout();
                        };
                        this.Query.ColumnsChanged += _layoutColumnsChangedHandler;
                    }
                }
            }
        }

        /// <summary>
        /// Forces layout so sizes are current, then compares the list's height plus the add link's
        /// height with the grid's height. For example, 300 + 20 against a 310-unit grid gives 320
        /// &gt;= 310, so row 0 gets Star and row 2 Auto. With a 200-unit list, 220 &lt; 310, so row
        /// 0 gets Auto and row 2 takes the rest as Star.
        /// </summary>
        private void UpdatePanelLayout()
        {
            if (_panelListBox == null || _newRowTextBlock == null || _panelGrid == null)
            {
                return;
            }
            this.UpdateLayout();
            if (_panelListBox.DesiredSize.Height + _newRowTextBlock.ActualHeight >= _panelGrid.ActualHeight)
            {
                _panelGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                _panelGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Auto);
            }
            else
            {
                _panelGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                _panelGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Rebuilds every row from scratch and replaces Rows in one assignment. Columns with an
        /// AggrFuncExpr get an AggrColumnRow and all others a SimpleColumnRow. Does nothing while
        /// Query is null.
        /// </summary>
        private void Refresh()
        {
            if (this.Query == null)
            {
                return;
            }
            XRowList items = new XRowList();
            foreach (QueryColumn c in this.Query.Columns)
            {
                if (c.Expr is AggrFuncExpr)
                {
                            items.Add(new AggrColumnRow(c, this));
                }
                else
                {
                    items.Add(new SimpleColumnRow(c, this));
                }
            }
            this.Rows = items;
            
            UpdatePanelLayout();
        }

        private void OnAddColumnMenuItemClick(object sender, RoutedEventArgs e)
        {
            //It's essential to stop bubbling of event up the visual tree
            e.Handled = true;

            // Adding columns works only in All.
            if (this.EditMode != EditModeKind.All) { return; }

            var mi = sender as MenuItem;
            if (mi != null)
            {
                // The menu item's Tag holds the attribute id; the attribute is looked up in the
                // model and appended as a plain attribute column.
                var attrId = (string)mi.Tag;
                var attr = this.Query.Model.EntityRoot.FindAttributeById(attrId);

                var newColumnExpr = this.Query.CreateEntityAttrExpr(attr);
                var newColumn = this.Query.CreateColumn(newColumnExpr);
                this.Query.Columns.Add(newColumn);
                
                if (_panelListBox != null)
                {
                    // The cast requires the list's items source to be an XRowList; the new column
                    // is last, so its row is the last one scrolled to and selected.
                    var rows = (XRowList)_panelListBox.ItemsSource;
                    if (rows.Count > 0)
                    {
                        _panelListBox.ScrollIntoView(rows[rows.Count - 1]);
                        _panelListBox.SelectedIndex = rows.Count - 1;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the add-column menu below the link on a plain click.
        /// </summary>
        private void OnNewRowHyperlinkClick(object sender, RoutedEventArgs e)
        {
            _newRowTextBlock.ContextMenu.PlacementTarget = _newRowTextBlock;
            _newRowTextBlock.ContextMenu.Placement = PlacementMode.Bottom;
            _newRowTextBlock.ContextMenu.OpenWithCaution();
        }
  
        private XSortOrder _sortEntities;
        public XSortOrder SortEntities
        {
            get { return _sortEntities; }
            // Changing the sort order refills the add-column menu at once.
            set
            {
                _sortEntities = value;
                RefreshMenuItems();
            }
        }
        

        /// <summary>
        /// Bindings and SetValue skip this wrapper and reach only QueryChanged, so the code in this
        /// setter runs only when Query is assigned directly in code.
        /// </summary>
        public Query Query
        {
            get { return (Query)GetValue(QueryProperty); }
            set 
            {
                if (this.Query != null)
                {
                    this.Query.ColumnsChanged -= _queryColumnsChangedHandler;
                }

                SetValue(QueryProperty, value);

                if (value != null)
                {
                    _queryColumnsChangedHandler = _queryColumnsChangedHandler ?? new ColumnsChangedEventHandler((o, e) => Refresh());
                    this.Query.ColumnsChanged += _queryColumnsChangedHandler;
                    Refresh();
                }
            }
        }

        public static readonly DependencyProperty QueryProperty;
    }
}
