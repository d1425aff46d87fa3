/*
 * Builds a checkable tree of the bound Query's model entities and attributes, then turns the
 * checked items into result columns or conditions of that Query. Setting Query, changing
 * SortEntities or a model change rebuilds the root collection through RefreshEntityTree, which
 * walks the model recursively and asks ItemAdding subscribers whether each attribute node may be
 * added. FilterByText only toggles node visibility on the tree that already exists. The template
 * buttons check or uncheck every root node, or push the checked nodes into Query.Columns or
 * Query.Root.Conditions inside a BeginUpdate/EndUpdate pair. Every rebuild creates new node
 * objects, so check, expansion and filter state start over.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using EasyData;
namespace Korzh.EasyQuery.Wpf
{
    /// <summary>
    /// Signature of ItemAdding handlers; a handler can set args.Accept to false to keep the offered
    /// node out of the tree.
    /// </summary>
    public delegate void ItemAddingEventHandler(object sender, ItemAddingEventArgs args);

    public class EntitiesPanel : XPanel
    {
        /// <summary>
        /// Backing store for Query; its change callback rebuilds the tree and subscribes to the new
        /// query's ModelChanged.
        /// </summary>
        public static readonly DependencyProperty QueryProperty =
            DependencyProperty.Register("Query", typeof(Query), typeof(EntitiesPanel), new FrameworkPropertyMetadata(null, QueryChanged));

        static EntitiesPanel()
        {
            // Makes WPF look up the default style keyed by the EntitiesPanel type, which is where
            // the PART_ elements read in OnApplyTemplate come from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EntitiesPanel), new FrameworkPropertyMetadata(typeof(EntitiesPanel)));
        }

        private static void QueryChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            EntitiesPanel queryPanel = o as EntitiesPanel;
            if (queryPanel == null)
                return;

            Query oldQuery = e.OldValue as Query;
            if (oldQuery != null)
                oldQuery.ModelChanged -= queryPanel.OnQueryModelChanged;

            // A null Query clears the tree through RefreshEntityTree and returns here.
            queryPanel.RefreshEntityTree();
            if (queryPanel.Query == null)
                return;

            // The handler is moved to each new Query value, so any later model change on
            // that query rebuilds the tree.
            queryPanel.Query.ModelChanged -= queryPanel.OnQueryModelChanged;
            queryPanel.Query.ModelChanged += queryPanel.OnQueryModelChanged;
        }

        private void OnQueryModelChanged(object sender, EventArgs args)
        {
            RefreshEntityTree();
        }

        /// <summary>
        /// Holds all root nodes, checked or not; nested nodes live in each node's Children.
        /// </summary>
        private ObservableCollection<EntityTreeNode> _checkedEntities = new ObservableCollection<EntityTreeNode>();

        private Button selectAll;

        private Button selectNone;

        private Button addColumns;

        private Button addConditions;

        private TreeView treeView;

        private XSortOrder sortEntities;

        /// <summary>
        /// Last item reported by SelectedItemChanged; it is used as the drag payload.
        /// </summary>
        private object _selectedItem;

        /// <summary>
        /// Occurs when an item is being added to the entity tree.
        /// </summary>
        public event ItemAddingEventHandler ItemAdding;

        public virtual void RefreshEntityTree()
        {
            // Nodes are recreated, so existing checks, expansion and Visibility are lost; with no
            // query or model the root stays empty.
            CheckedEntities.Clear();
            if (Query != null && Query.Model != null)
                AddEntitiesToTree(Query.Model.EntityRoot, null, CheckedEntities);
        }

        public IEnumerable<EntityTreeNode> GetExpandedNodes()
        {
            IList<EntityTreeNode> result = new List<EntityTreeNode>();
            ExtractExpandedNodes(CheckedEntities, result);
            return result;
        }

        /// <summary>
        /// Inspects only the nodes in items and does not recurse, so expanded nodes nested in
        /// Children are not collected.
        /// </summary>
        private void ExtractExpandedNodes(ObservableCollection<EntityTreeNode> items, IList<EntityTreeNode> result)
        {
            foreach (EntityTreeNode node in items)
            {
                if (node.IsExpanded)
                {
                    result.Add(node);
                }
            }
        }


        /// <summary>
        /// Called for attribute nodes only; entity nodes are kept or dropped by whether they end up
        /// with children. All subscribers share one args object whose Accept starts true, so the
        /// value left after the last handler decides.
        /// </summary>
        protected virtual bool SatisfiesTheFilter(EntityTreeNode ce)
        {
            if (ItemAdding != null)
            {
                ItemAddingEventArgs args = new ItemAddingEventArgs(ce);
                ItemAdding(this, args);

                return args.Accept;
            }

            return true;
        }

        /// <summary>
        /// Sub-entities are processed before attributes, so the lookup check below can already see
        /// attributes placed under deeper entity nodes.
        /// </summary>
        private void AddEntitiesToTree(Entity parent, EntityTreeNode parentEntityNode, IList<EntityTreeNode> processedNodes)
        {
            // Empty entities and entities not usable in result, sorting or conditions are skipped;
            // any XSortOrder other than Ascending or Descending keeps model order.
            var subEntities = parent.SubEntities.Where(ent => !ent.IsEmpty && (ent.UseInResult || ent.UseInSorting || ent.UseInConditions));

            if (sortEntities == XSortOrder.Ascending)
                subEntities = subEntities.OrderBy(e => e.Name);
            else if (sortEntities == XSortOrder.Descending)
                subEntities = subEntities.OrderByDescending(e => e.Name);


            foreach (Entity subEntity in subEntities)
            {
                EntityTreeNode entityNode = new EntityTreeNode(parentEntityNode, subEntity);
                AddEntitiesToTree(subEntity, entityNode, entityNode.Children);
                // An entity node is added only after its subtree is built and only if it got at
                // least one child, so entities whose attributes were all filtered out disappear.
                if (entityNode.Children.Count > 0)
                {
                    processedNodes.Add(entityNode);
                }
            }


            var attributes = parent.Attributes.Where(attr => attr.UseInResult || attr.UseInSorting || attr.UseInConditions);
            if (sortEntities == XSortOrder.Ascending)
                attributes = attributes.OrderBy(e => e.Caption);
            else if (sortEntities == XSortOrder.Descending)
                attributes = attributes.OrderByDescending(e => e.Caption);

            foreach (EntityAttr attribute in attributes)
            {
                EntityAttr lookupAttr = attribute.LookupAttr;
                // Skips an attribute whose lookup attribute is already present, searching the root
                // collection and the nodes built so far under the current entity, so the pair
                // appears only once.
                if (lookupAttr != null && (IsAttributeInTree(lookupAttr) || (parentEntityNode != null && IsAttributeInNodes(parentEntityNode.Children, lookupAttr))))
                {
                    continue;
                }

                EntityTreeNode node = new EntityTreeNode(parentEntityNode, attribute);

                if (SatisfiesTheFilter(node))
                {
                    processedNodes.Add(node);
                }
            }

        }


        private delegate void EmptyDelegate();

        private static void EmptyMethod()
        {
        }

        public void FilterByText(string text)
        {
            FilterNodes(CheckedEntities, text.ToLowerInvariant());
            // Synchronously invoking a no-op at Render priority returns only after the dispatcher
            // has handled the queued work at that priority and above, so the visibility changes
            // are laid out and drawn before FilterByText returns.
            this.Dispatcher.Invoke(new EmptyDelegate(EmptyMethod), DispatcherPriority.Render, new object[] { });

        }

        /// <summary>
        /// Returns true when at least one node in items stays visible. A node with a visible
        /// descendant is shown even if its own caption does not match; otherwise its caption
        /// decides. Example: with text "name", an entity Customers holding Company Name and City
        /// collapses City, shows Company Name, and so shows Customers. An entity whose caption
        /// matches while none of its children do stays visible with every child collapsed. Empty
        /// text matches every caption.
        /// </summary>
        private bool FilterNodes(ObservableCollection<EntityTreeNode> items, string text)
        {
            bool result = false;
            foreach (EntityTreeNode node in items)
            {
                if (node.Children.Count > 0 && FilterNodes(node.Children, text))
                {
                    node.Visibility = Visibility.Visible;
                    result = true;
                }
                else if (node.Caption.ToLowerInvariant().Contains(text))
                {
                    node.Visibility = Visibility.Visible;
                    result = true;
                }
                else
                {
                    node.Visibility = Visibility.Collapsed;
                }
            }
            return result;
        }

        private bool IsAttributeInTree(EntityAttr attr)
        {
            return IsAttributeInNodes(CheckedEntities, attr);
        }

        /// <summary>
        /// Depth-first search that matches by Id, comparing a node's own attribute before searching
        /// its children.
        /// </summary>
        private bool IsAttributeInNodes(IEnumerable<EntityTreeNode> nodes, EntityAttr attr)
        {
            foreach (EntityTreeNode node in nodes)
            {
                EntityAttr nodeAttr = node.Data as EntityAttr;
                if (nodeAttr != null && nodeAttr.Id == attr.Id)
                {
                    return true;
                }
                else
                {
                    if (node.Children.Count > 0 && IsAttributeInNodes(node.Children, attr))
                    {
                        return true;
                    }
                }

            }
            return false;
        }

        public XSortOrder SortEntities
        {
            get
            {
                return sortEntities;
            }
            set
            {
                // Changing the order rebuilds the whole tree, which resets checks, expansion and
                // filtering.
                sortEntities = value;
                RefreshEntityTree();
            }
        }

        public void UpdateModelInfo()
        {
            RefreshEntityTree();
        }

        /// <summary>
        /// Sets the image only when the button's content is an Image with no source, so an icon
        /// defined in the template is kept.
        /// </summary>
        private void FixDefaultImage(Button button, BitmapImage image)
        {
            Image buttonImage = button.Content as Image;
            if (buttonImage != null && buttonImage.Source == null)
            {
                buttonImage.Source = image;
            }
        }

        public override void OnApplyTemplate()
        {
            // Every PART_ element is optional: a missing one only skips its wiring. Handlers are
            // attached again each time the template is applied.
            base.OnApplyTemplate();

            treeView = GetTemplateChild("PART_TreeView") as TreeView;
            if (treeView != null)
            {
                treeView.SelectedItemChanged += (o, e) => { _selectedItem = treeView.SelectedItem; };

                treeView.MouseMove += (o, e) =>
                {
                    
                    // Any mouse move while the left button is held starts a drag of the last
                    // selected item in the "myFormat" data format; DoDragDrop blocks until the
                    // drag ends.
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        if (_selectedItem != null)
                        {
                            DataObject dragData = new DataObject("myFormat", _selectedItem);
                            DragDrop.DoDragDrop(treeView, dragData, DragDropEffects.Move);
                        }
                    }
                };
            }

            selectAll = GetTemplateChild("PART_SelectAllButton") as Button;
            if (selectAll != null)
            {
                FixDefaultImage(selectAll, ImageLoader.ImgSelectAll);
                
                selectAll.ToolTip = QueryPanel.Texts.Get("StrSelectAll");
                    
                selectAll.Click += (o, e) =>
                {
                    // Only root nodes are set here; the IsChecked setter cascades the value to
                    // every descendant.
                    foreach (EntityTreeNode ce in CheckedEntities)
                    {
                        ce.IsChecked = true;
                    }
                };
            }

            selectNone = GetTemplateChild("PART_SelectNoneButton") as Button;
            if (selectNone != null)
            {
                FixDefaultImage(selectNone, ImageLoader.ImgSelectNone);
                
                selectNone.ToolTip = QueryPanel.Texts.Get("StrSelectNone");
                
                selectNone.Click += (o, e) =>
                {
                    foreach (EntityTreeNode ce in CheckedEntities)
                    {
                        ce.IsChecked = false;
                    }
                };
            }

            addColumns = GetTemplateChild("PART_AddColumnsButton") as Button;
            if (addColumns != null)
            {
                FixDefaultImage(addColumns, ImageLoader.ImgAddColumns);
                
                addColumns.ToolTip = QueryPanel.Texts.Get("StrAddColumns");
                
                addColumns.Click += (o, e) =>
                {
                    // Groups the additions into one update; the finally block runs EndUpdate even
                    // if adding a column throws.
                    if (Query == null)
                        return;
                    Query.Columns.BeginUpdate();
                    try
                    {
                        foreach (EntityTreeNode ce in CheckedEntities)
                        {
                            AddColumns(ce);
                        }
                    }
                    finally
                    {
                        Query.Columns.EndUpdate();
                    }
                };
            }

            addConditions = GetTemplateChild("PART_AddConditionsButton") as Button;
            if (addConditions != null)
            {
                FixDefaultImage(addConditions, ImageLoader.ImgAddConditions);
                
                addConditions.ToolTip = QueryPanel.Texts.Get("StrAddConditions");
                
                addConditions.Click += (o, e) =>
                {
                    // Same batching for conditions, with EndUpdate guaranteed by finally.
                    if (Query == null)
                        return;
                    Query.Root.BeginUpdate();
                    try
                    {
                        foreach (EntityTreeNode ce in CheckedEntities)
                        {
                            AddConditions(ce);
                        }
                    }
                    finally
                    {
                        Query.Root.EndUpdate();
                    }
                };
            }
        }

        /// <summary>
        /// A checked attribute node becomes one simple condition on that attribute. For an entity
        /// node, each checked child attribute allowing conditions gets one, and checked child
        /// entities are walked only when usable in results. The expression from
        /// CreateEntityAttrExpr is cast to EqExpression, so it must be of that type.
        /// </summary>
        private void AddConditions(EntityTreeNode ce)
        {
            if (ce.Data is EntityAttr && ce.IsChecked)
            {
                Condition condition = Query.CreateSimpleCondition();
                condition.BaseExpr = Query.CreateEntityAttrExpr((EntityAttr)ce.Data);
                this.Query.Root.Conditions.Add(condition);
                return;
            }
            
            foreach (EntityTreeNode subce in ce.Children.Where(c => c.IsChecked))
            {
                Condition condition = Query.CreateSimpleCondition();
                EntityAttr attr = subce.Data as EntityAttr;
                if (attr != null && attr.UseInConditions)
                {
                    condition.BaseExpr = Query.CreateEntityAttrExpr(attr);
                    this.Query.Root.Conditions.Add(condition);
                }

                Entity ent = subce.Data as Entity;
                if (ent != null && ent.UseInResult)
                {
                    AddConditions(subce);
                }
            }
            
        }

        /// <summary>
        /// Column source: the attribute itself if UseInResult, otherwise its lookup attribute if
        /// that one is UseInResult, otherwise none. A column is added only when no column has that
        /// base attribute Id yet, so pressing the button twice adds nothing new. Checked child
        /// entities are walked only when UseInResult.
        /// </summary>
        private void AddColumns(EntityTreeNode ce)
        {
            if (ce.Data is EntityAttr && ce.IsChecked)
            {
                var attr = (EntityAttr)ce.Data;
                EntityAttr columnAttr = null;
                if (attr.UseInResult)
                {
                    columnAttr = attr;
                } else if (attr.LookupAttr != null && attr.LookupAttr.UseInResult)
                {
                    columnAttr = attr.LookupAttr;
                }
                if (columnAttr != null && Query.Columns.FindByBaseAttrId(columnAttr.Id) == null)
                {
                    IColumnDescriptor descr = new ColumnDescriptor(columnAttr.Id);
                    var column = Query.CreateColumn(ref descr);
                    Query.Columns.Add(column);
                }
                return;
            }
            foreach (EntityTreeNode child in ce.Children.Where(c => c.IsChecked))
            {
                EntityAttr attr = child.Data as EntityAttr;
                EntityAttr columnAttr = null;
                if (attr != null)
                {
                    if (attr.UseInResult)
                    {
                        columnAttr = attr;
                    }
                    else if (attr.LookupAttr != null && attr.LookupAttr.UseInResult)
                    {
                        columnAttr = attr.LookupAttr;
                    }
                    if (columnAttr != null && Query.Columns.FindByBaseAttrId(columnAttr.Id) == null)
                    {
                        IColumnDescriptor descr = new ColumnDescriptor(columnAttr.Id);
                        var column = Query.CreateColumn(ref descr);
                        Query.Columns.Add(column);
                    }
                }

                Entity ent = child.Data as Entity;
                if (ent != null && ent.UseInResult)
                {
                    AddColumns(child);
                }

            }
        }

        public ObservableCollection<EntityTreeNode> CheckedEntities
        {
            get { return _checkedEntities; }
        }

        /// <summary>
        /// Setting through this property rebuilds the tree here as well as in QueryChanged; a value
        /// set directly on QueryProperty, as a binding does, relies on QueryChanged alone.
        /// </summary>
        public Query Query
        {
            get
            {
                return (Query)GetValue(QueryProperty);
            }
            set
            {
                SetValue(QueryProperty, value);
                RefreshEntityTree();
            }
        }
    }
}
