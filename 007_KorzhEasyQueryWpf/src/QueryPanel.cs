/*
 * Shows a query's condition tree as a flat list of indented rows. Users add simple conditions from
 * a context menu of model attributes, or by dropping entity tree nodes onto the panel grid.
 * Setting Query moves the stored ConditionsChanged and ModelChanged handlers from the old query to
 * the new one. Each change rebuilds the attribute menu and all rows from the root group down, then
 * re-sizes the grid rows so the list and the add-condition line share the space. Template parts
 * are fetched in OnApplyTemplate, and until then menu, drag-and-drop and layout code returns
 * early. ValueRequestEventArgs carries a condition plus value, text and extra data strings on a
 * routed event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Media;

using Korzh.Utils;
using EasyData;

namespace Korzh.EasyQuery.Wpf
{
    /// <summary>
    /// Control for editing Query conditions in graphical representation
    /// </summary>
    [TemplatePart(Name = "PART_NewRowTextBlock", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_Grid", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_ListBox", Type = typeof(ListBox))]
    public class QueryPanel : XPanel
    {
        /// <summary>
        /// Read by ShowNS: when true, no licence prompt timer is started for this panel.
        /// </summary>
        internal bool isInSubQuery;

        private Grid _panelGrid;
        private ListBox _panelListBox;
        private TextBlock _textBlockAddCondition;
        private Hyperlink _hyperlinkAddCondition;
        private bool _queryErrorRowAdded;

        /// <summary>
        /// Loaded once by the static constructor and used for the error row text; the public Texts
        /// property fetches the resources again on every call instead.
        /// </summary>
        private static TextStorage _texts;

        /// <summary>
        /// Set once the drop handlers are attached, so a second Loaded does not subscribe them
        /// twice; UnregisterDragDropEvents clears it.
        /// </summary>
        private bool _isDragDropHandlersRegistered;
        /// <summary>
        /// Kept in fields so the exact delegate instances can later be removed with -=; a new
        /// lambda would not match.
        /// </summary>
        private DragEventHandler _dragEnterHandler;
        private DragEventHandler _dropEventHandler;
        /// <summary>
        /// Stored so that QueryPropertyChanged can detach them from the previous Query before it
        /// attaches fresh ones to the new value.
        /// </summary>
        private ConditionsChangedEventHandler _conditionsChangedHandler;
        private EventHandler _modelChangedHandler;
        private ConditionsChangedEventHandler _layoutChangedHandler;
        private ConditionsChangedEventHandler _setterRefreshHandler;

        public static readonly DependencyProperty QueryProperty;

        /// <summary>
        /// Registers the Query dependency property with its change callback, the default style key
        /// and the date, list and subquery XElement creators, once per application domain before
        /// any panel is built.
        /// </summary>
        static QueryPanel()
        {
            _texts = TextResources.GetTexts(null);
            EqVersionInfo._productNum = 244;
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(QueryPanel), new FrameworkPropertyMetadata(typeof(QueryPanel)));
            // The callback runs for every change of the property, including bindings and SetValue
            // calls that bypass the CLR setter of Query.
            QueryProperty = DependencyProperty.Register("Query", typeof(Query), typeof(QueryPanel),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(QueryPropertyChanged)));
            XElement.Register(new DateEditXElementCreator());
            XElement.Register(new ListXElementCreator());
            XElement.Register(new SubQueryXElementCreator());
        }

        public bool EnableAggrSelectInSubQuery { get; set; }

        /// <summary>
        /// Pattern for attribute captions; SharedUtils.GetFormattedAttributeCaption substitutes
        /// {attr}, {entityName}, {entityPath} and {entity}.
        /// </summary>
        public string AttributeElementFormat { get; set; } = "{entity} {attr}";

        public QueryPanel()
        {
            ShowCheckBoxes = true;

            EditMode = EditModeKind.All;
            // Any one of these licence states schedules the prompt on each Loaded.
            if (!License.IsValid || License.IsTrial || License.IsExpired || License.IsStart)
            {
                Loaded += (o, e) => ShowNS();
            }

            // Outside the designer, a panel without a Query hides the add-condition line and shows
            // one red error row instead of conditions. Drag-and-drop is registered on every
            // Loaded, after the template has supplied PART_Grid.
            Loaded += (obj, args) => {
                if (!DesignerProperties.GetIsInDesignMode(this) && Query == null && !_queryErrorRowAdded)
                {
                    // Hiding the line also gives grid row 0 a star height, so the error row gets
                    // the free space.
                    _queryErrorRowAdded = true;
                    this.IsAddRowVisible = false;
                    XRow row = new XRow(this);
                    XElement el = new XElement();
                    el.Text = _texts.Get("errQueryNotSet");
                    el.Foreground = new SolidColorBrush(Colors.Red);
                    el.FontSize = 16;
                    row.Elements.Add(el);
                    this.Rows.Add(row);
                }
                RegisterDragDropEvents();
            };
            Unloaded += (obj, args) => {
                UnregisterDragDropEvents();
            };
        }

        /// <summary>
        /// Does nothing when the template has no PART_Grid, and leaves the flag unset so a later
        /// Loaded can try again.
        /// </summary>
        private void RegisterDragDropEvents()
        {
            if (_panelGrid == null)
                return;

            if (!_isDragDropHandlersRegistered)
            {
                _dragEnterHandler = new DragEventHandler(
                    (o, e) =>
                    {
                        // Sets Effects to None whenever the drag carries no EntityTreeNode
                        // under the "myFormat" format.
                        if (!(e.Data.GetData("myFormat") is EntityTreeNode))
                            e.Effects = DragDropEffects.None;
                    });
                _panelGrid.DragEnter += _dragEnterHandler;

                _dropEventHandler = new DragEventHandler(
                    (o, e) =>
                    {
                        // Drops are ignored without a query or when EditMode is anything but All.
                        if (Query == null || editMode != EditModeKind.All)
                            return;

                        // At first check if we are trying to DROP Entity

                        EntityTreeNode entityInfo = e.Data.GetData("myFormat") as EntityTreeNode;
                        // Data that is not an EntityTreeNode stored under that format name is
                        // ignored.
                        if (entityInfo == null)
                            return;

                        // Dropping an entity adds one condition per direct child attribute with
                        // UseInConditions; sub-entity children are skipped because their Data is
                        // not an EntityAttr. Example: an entity holding Name (usable), Photo (not
                        // usable) and an Address sub-entity gets exactly one new condition.
                        if (entityInfo.Data is Entity)
                        {
                            // EndUpdate sits in finally so it always pairs with this BeginUpdate,
                            // even if adding a condition throws.
                            Query.Root.BeginUpdate();
                            try
                            {
                                foreach (EntityTreeNode childInfo in entityInfo.Children)
                                {
                                    EntityAttr attr = childInfo.Data as EntityAttr;
                                    if ((attr != null) && attr.UseInConditions)
                                    {
                                        AddSimpleCondition(Query.Root, attr);
                                    }
                                }
                            }
                            finally
                            {
                                Query.Root.EndUpdate();
                            }
                        }
                        else
                        {
                            EntityAttr attr = entityInfo.Data as EntityAttr;
                            if (attr != null)
                            {
                                // An attribute that cannot be used in conditions is replaced by
                                // its LookupAttr when it has one.
                                if (!attr.UseInConditions && (attr.LookupAttr != null))
                                {
                                    attr = attr.LookupAttr;
                                }

                                AddSimpleCondition(Query.Root, attr);
                            }
                        }
                    });
                _panelGrid.Drop += _dropEventHandler;
                _isDragDropHandlersRegistered = true;
            }
        }

        /// <summary>
        /// The flag is cleared before the grid check, so the next Loaded registers again.
        /// </summary>
        private void UnregisterDragDropEvents()
        {
            _isDragDropHandlersRegistered = false;

            if (_panelGrid == null)
                return;

            _panelGrid.DragEnter -= _dragEnterHandler;
            _panelGrid.Drop -= _dropEventHandler;
        }

        /// <summary>
        /// Only detaches the stored handlers when the new value is null; otherwise refills the menu, moves the stored
        /// handlers to the new query and rebuilds the rows.
        /// </summary>
        private static void QueryPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            QueryPanel panel = o as QueryPanel;
            if (panel == null)
                return;

            panel.RefreshMenuItems();

            // Must run before the handler fields are overwritten below; afterwards the old
            // delegates could no longer be removed.
            if (e.OldValue is Query)
            {
                ((Query)e.OldValue).ConditionsChanged -= panel._conditionsChangedHandler;
                ((Query)e.OldValue).ModelChanged -= panel._modelChangedHandler;
                ((Query)e.OldValue).ConditionsChanged -= panel._layoutChangedHandler;
            }

            if (panel.Query == null)
                return;

            // Both handlers do the same work: rebuild the attribute menu, because a model change
            // alters the available attributes, then rebuild the rows.
            panel._conditionsChangedHandler = (obj, args) =>
            {
                panel.RefreshMenuItems();
                panel.Refresh();
            };
            panel.Query.ConditionsChanged += panel._conditionsChangedHandler;
            panel._modelChangedHandler = (obj, args) =>
            {
                panel.RefreshMenuItems();
                panel.Refresh();
            };
            panel.Query.ModelChanged += panel._modelChangedHandler;
            if (panel._layoutChangedHandler != null)
                panel.Query.ConditionsChanged += panel._layoutChangedHandler;

            panel.Refresh();
        }

        public static TextStorage Texts
        {
            get { return TextResources.GetTexts(null); }
        }

        /// <summary>
        /// Reads false until the template part exists. The setter switches grid row 0 between Auto
        /// height (line shown) and Star height (line collapsed), then forces a layout pass.
        /// </summary>
        public bool IsAddRowVisible
        {
            get { return (_textBlockAddCondition != null) && (_textBlockAddCondition.Visibility == Visibility.Visible); }
            set
            {
                // UpdateLayout can apply a pending template, which runs OnApplyTemplate and fills
                // the part fields. If they are still missing afterwards, the value is dropped.
                if ((_panelGrid == null) || (_textBlockAddCondition == null))
                {
                    this.UpdateLayout();
                }

                if ((_panelGrid == null) || (_textBlockAddCondition == null))
                {
                    return;
                }

                if (value)
                {
                    _panelGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                    _textBlockAddCondition.Visibility = Visibility.Visible;
                }
                else
                {
                    _panelGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    _textBlockAddCondition.Visibility = Visibility.Collapsed;
                }
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Runs only in a running application and not for subquery panels. Each call starts a fresh
        /// two-second timer, so the prompt appears after the window has loaded.
        /// </summary>
        private void ShowNS()
        {
            if (!DesignerProperties.GetIsInDesignMode(this) && !isInSubQuery)
            {
                var dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(TimerEventProcessor);
                dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
                dispatcherTimer.Start();
            }
        }

        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            ((DispatcherTimer)myObject).Stop();
            if (MessageBox.Show("You are using a trial version of EasyQuery for WPF!\nDo you want to get the license now?", "EasyQuery library", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                // Process.Start with an address opens it with the shell's default handler.
                System.Diagnostics.Process.Start("https://vendor.example/licensing/#wpf");
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            AttachToVisualTree();
        }

        /// <summary>
        /// The context menu is created whenever PART_NewRowTextBlock exists, even without a
        /// hyperlink. RefreshMenuItems needs only that menu, so it runs before the grid is looked
        /// up.
        /// </summary>
        private void AttachToVisualTree()
        {
            _textBlockAddCondition = GetTemplateChild("PART_NewRowTextBlock") as TextBlock;
            if (_textBlockAddCondition != null)
            {
                _textBlockAddCondition.ContextMenu = new ContextMenu();
                _textBlockAddCondition.ContextMenu.MinWidth = 120;
                _hyperlinkAddCondition = GetTemplateChild("PART_Hyperlink") as Hyperlink;
                if (_hyperlinkAddCondition != null)
                {
                    _hyperlinkAddCondition.Click += OnAddConditionClick;
                    TextBlock inner = GetTemplateChild("PART_InnerTextBlock") as TextBlock;
                    if (inner != null)
                    {
                        inner.Text = "[" + Texts.Get("CmdClickToAddCondition") + "]";
                    }
                }

                RefreshMenuItems();

                _panelGrid = this.GetTemplateChild("PART_Grid") as Grid;
                // Guard against invalid templates
                if (_panelGrid != null)
                {
                    _panelListBox = this.GetTemplateChild("PART_ListBox") as ListBox;
                    if (_panelListBox != null && Query != null)
                    {
                        this.Query.ConditionsChanged -= _layoutChangedHandler;
                        _layoutChangedHandler = (o, e) =>
                        {
                            if (_panelListBox.DesiredSize.Height + _textBlockAddCondition.ActualHeight >= _panelGrid.ActualHeight)
                            {
                                _panelGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                            }
                            else
                            {
                                _panelGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                            }

                            this.UpdateLayout();
                        };
                        this.Query.ConditionsChanged += _layoutChangedHandler;
                    }
                }
            }
        }

        /// <summary>
        /// Clears and refills the menu from the model's root entity. The template part, a Query and
        /// its Model are required.
        /// </summary>
        private void RefreshMenuItems()
        {
            if (_textBlockAddCondition == null || Query == null || Query.Model == null)
                return;

            _textBlockAddCondition.ContextMenu.Items.Clear();
            FillEntityContextMenuItems(Query.Model.EntityRoot, _textBlockAddCondition.ContextMenu.Items);
        }


        private XSortOrder sortEntities;
        public XSortOrder SortEntities
        {
            get { return sortEntities; }
            // Rebuilds the menu, so a new sort order shows at the next opening.
            set
            {
                sortEntities = value;
                RefreshMenuItems();
            }
        }

        /// <summary>
        /// Shared by the menu and the tree fill, so both offer the same condition attributes in the
        /// same order, and clicks go to OnAddConditionMenuItemClick.
        /// </summary>
        private EntityMenuFillerSettings GetEntityMenuFillerSettings()
        {
            return EntityMenuFillerSettings.GetConditionAttributesOnly().
                UseSorting(SortEntities).
                UseMenuItemClickHandler(OnAddConditionMenuItemClick);
        }

        internal void FillEntityContextMenuItems(Entity parentEntity, ItemCollection menuItems)
        {
            WpfUtils.FillEntityContextMenuItems(parentEntity, menuItems, GetEntityMenuFillerSettings());
        }

        internal void FillEntityTree(Entity parentEntity, ValueItemList items)
        {
            WpfUtils.FillEntityTree(parentEntity, items, GetEntityMenuFillerSettings());
        }

        /// <summary>
        /// Marked handled first so the click does not bubble further. Each menu item's Tag holds an
        /// attribute id.
        /// </summary>
        private void OnAddConditionMenuItemClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (editMode != EditModeKind.All)
                return;    
            
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                var attrId = (string)item.Tag;
                AddSimpleCondition(Query.Root, attrId);
                // The new condition is appended to the root group, so once rows are rebuilt it is
                // the final row; Refresh always adds the root row, so Count - 1 is never negative.
                if (_panelListBox != null)
                {
                    var dataSource = (XRowList)_panelListBox.ItemsSource;
                    _panelListBox.ScrollIntoView(dataSource[dataSource.Count - 1]);
                    _panelListBox.SelectedIndex = dataSource.Count - 1;
                }
            }
        }

        public Condition AddSimpleCondition(Condition parentGroup, string attrId)
        {
            EntityAttr attr = Query.Model.EntityRoot.FindAttributeById(attrId);

            return AddSimpleCondition(parentGroup, attr);
        }

        /// <summary>
        /// Builds a simple condition whose base expression is the attribute, and appends it to the
        /// end of parentGroup.Conditions. Virtual so subclasses can change how the condition is
        /// built.
        /// </summary>
        public virtual Condition AddSimpleCondition(Condition parentGroup, EntityAttr attr)
        {
            Condition condition = Query.CreateSimpleCondition();
            condition.BaseExpr = Query.CreateEntityAttrExpr(attr);
            parentGroup.Conditions.Add(condition);
            return condition;
        }

        private bool IsInRangeType(DataType dataType)
        {
            return DataTypeList.RangeDataTypes.Contains(dataType);
        }

        private void Init()
        {
            this.Query.ConditionsChanged += (o, e) => { Refresh(); };
        }

        /// <summary>
        /// A layout pass first makes DesiredSize and ActualHeight current. Rows 0 and 2 then swap
        /// Auto and Star: a list that does not fit takes the star space and scrolls, and a short
        /// one sizes to content while row 2 takes the rest.
        /// </summary>
        private void UpdatePanelLayout()
        {
            if (_panelListBox == null || _textBlockAddCondition == null || _panelGrid == null)
                return;

            this.UpdateLayout();

            if (_panelListBox.DesiredSize.Height + _textBlockAddCondition.ActualHeight >= _panelGrid.ActualHeight)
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
        /// Discards all rows and rebuilds them. The root group row and the top-level conditions are
        /// both at level 0, and nested ones go one level deeper per group. Example: root holding A
        /// and group G(B, C) gives root(0), A(0), G(0), B(1), C(1).
        /// </summary>
        private void Refresh()
        {
            if (Query == null)
                return;

            Rows.Clear();
            ConditionGroupRow rootRow = new ConditionGroupRow(0, Query.Root, this);
            Rows.Add(rootRow);
            foreach (Condition condition in Query.Root.Conditions)
            {
                CreateConditionRowsFromCondition(condition, 0);
            }
            UpdatePanelLayout();
        }

        /// <summary>
        /// Depth-first, pre-order: a group row is added before the rows of its children, which
        /// keeps the list in tree order.
        /// </summary>
        private void CreateConditionRowsFromCondition(Condition condition, int level)
        {
            if (!condition.IsGroup)
            {
                SimpleConditionRow simpleRow = new SimpleConditionRow(level, condition, this);
                Rows.Add(simpleRow);
            }
            else
            {
                ConditionGroupRow groupRow = new ConditionGroupRow(level, condition, this);
                this.Rows.Add(groupRow);
                foreach (Condition subCondition in condition.Conditions)
                {
                    CreateConditionRowsFromCondition(subCondition, level + 1);
                }
            }
        }

        /// <summary>
        /// Anchors the menu below the add-condition text block before opening it.
        /// </summary>
        private void OnAddConditionClick(object sender, RoutedEventArgs e)
        {
            _textBlockAddCondition.ContextMenu.PlacementTarget = _textBlockAddCondition;
            _textBlockAddCondition.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            WpfControlsExtensions.OpenWithCaution(_textBlockAddCondition.ContextMenu);
        }

        public Query Query
        {
            get { return (Query)GetValue(QueryProperty); }
            set
            {
                if (Query != null)
                {
                    Query.ConditionsChanged -= _setterRefreshHandler;
                }

                // SetValue raises QueryPropertyChanged, which rebinds the stored handlers and
                // refreshes as well.
                SetValue(QueryProperty, value);

                if (value != null)
                {
                    if (_setterRefreshHandler == null)
                        _setterRefreshHandler = (o, e) => { Refresh(); };
                    Query.ConditionsChanged += _setterRefreshHandler;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Refills the menu and rows after the model's contents change without the Query object
        /// being replaced.
        /// </summary>
        public void UpdateModelInfo()
        {
            if (Query.Model == null || _textBlockAddCondition == null)
                return;

            _textBlockAddCondition.ContextMenu.Items.Clear();
            FillEntityContextMenuItems(Query.Model.EntityRoot, _textBlockAddCondition.ContextMenu.Items);
            Refresh();
        }

        public void RefreshList(string listName)
        {
        }

        private EditModeKind editMode;

        public EditModeKind EditMode
        {
            get { return editMode; }
            set
            {
                editMode = value;
                // Rows are rebuilt so they are created under the new mode.
                Refresh();
            }
        }

        /// <summary>
        /// IsAddRowVisible may force a layout pass. EditMode and SortEntities rebuild the rows and
        /// the menu as they are assigned.
        /// </summary>
        public void CopySettingsFrom(QueryPanel source)
        {
            AttributeElementFormat = source.AttributeElementFormat;
            IsAddRowVisible = source.IsAddRowVisible;
            EditMode = source.EditMode;
            EnableAggrSelectInSubQuery = source.EnableAggrSelectInSubQuery;
            SortEntities = source.SortEntities;
        }
    }

    /// <summary>
    /// The field initializer sets data to an empty string before the constructor assigns the passed
    /// value, so a null argument leaves it null. Data can only be set through the constructor;
    /// Condition, Value and Text are writable by handlers.
    /// </summary>
    public class ValueRequestEventArgs : RoutedEventArgs
    {
        private Condition _condition;

        public ValueRequestEventArgs(Condition condition, string value, string text, string data, RoutedEvent routedEvent)
            : base(routedEvent)
        {
            _condition = condition;
            fvalue = value;
            this.text = text;
            this.data = data;
        }

        private string data = "";

        public Condition Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        string fvalue = null;

        public string Value
        {
            get { return fvalue; }
            set { fvalue = value; }
        }

        private string text = null;

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public string Data // extra value
        {
            get { return data; }
        }
    }
}
