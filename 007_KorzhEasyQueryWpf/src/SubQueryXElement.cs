/*
 * Edits a subquery inline: a hyperlink shows the subquery's name, and clicking it opens a popup.
 * The popup holds a nested QueryPanel, a name box, and menus for choosing the single result column
 * and an optional aggregate function. The subquery is kept as JSON in the inherited Value. A
 * separate Query, created from the parent panel's query, is rebuilt from that JSON each time the
 * popup opens, so edits reach Value only when OK is pressed. ParentQueryPanel must be set before
 * the template is applied. The template parts are then wired once, and the click handlers share
 * _query, ExprType and the caption fields.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace Korzh.EasyQuery.Wpf {
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_Hyperlink", Type = typeof(Hyperlink))]
    public class SubQueryXElement : XElement {

        private Hyperlink _hyperlink;

        private Popup _popup;

        static SubQueryXElement() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SubQueryXElement), new FrameworkPropertyMetadata(typeof(SubQueryXElement)));
        }

        public QueryPanel ParentQueryPanel { get; set; }
        
        private Query _query;

        protected Query ParentQuery {
            get {
                return ParentQueryPanel == null ? null : ParentQueryPanel.Query;
            }
        }

        /// <summary>
        /// Returns false when no parent panel is set. Both the visibility of the aggregate selector
        /// and the column filter then treat the element as having aggregation disabled.
        /// </summary>
        public bool EnableAggrSelection {
            get {
                return ParentQueryPanel?.EnableAggrSelectInSubQuery ?? false;
            }
        }

        /// <summary>
        /// The data type the subquery result is compared against. It filters the column menu when
        /// aggregation is off, and it limits which aggregate functions the aggregate menu offers.
        /// </summary>
        public EasyData.DataType ExprType { get; set; }

        public override void OnApplyTemplate() {
            // Precondition: the parent panel supplies the query the subquery is created from, and
            // its settings are later copied into the nested panel.
            if (ParentQueryPanel == null) {
                throw new System.InvalidOperationException("ParentQueryPanel is not specified");
            }

            // A fresh subquery is created each time the template is applied, replacing any earlier
            // one, so every handler wired below refers to this instance.
            _query = ParentQuery.CreateSubQuery();

            base.OnApplyTemplate();

            AttachToVisualTree();
        }

        private QueryPanel _queryPanel;
        private Button buttonOK;
        private Button buttonClear;
        private Button buttonCancel;
        private TextBlock _columnSelectorCaption;
        private TextBlock _aggrSelectorCaption;
        private Hyperlink _selectAggrHyperLink;

        private void AttachToVisualTree() {
            _hyperlink = GetTemplateChild("PART_Hyperlink") as Hyperlink;
            _hyperlink.Inlines.Clear();

            _query.Clear();
            // This load uses the LoadSQL option and only serves to compute the hyperlink caption.
            // The reload on click uses the default options.
            if (!string.IsNullOrEmpty(Value)) {
                _query.LoadFromJsonString(Value, EasyData.BitOptions.LoadSQL);
            }

            var queryName = _query.Name;
            // With no stored name, the hyperlink shows the edit prompt text while the query itself
            // gets the default name. That name later fills the name box and is saved on OK.
            if (string.IsNullOrEmpty(queryName)) {
                queryName = QueryPanel.Texts.Get("SubQueryEditCaption");
                _query.Name = QueryPanel.Texts.Get("SubQueryDefaultName");
            }

            _hyperlink.Inlines.Add(queryName);

            // The name label and column selector label parts below are dereferenced without
            // checks, so the template must supply them. The name text box is captured for the open
            // and OK handlers.
            _popup = GetTemplateChild("PART_Popup") as Popup;

            (GetTemplateChild("PART_SubQueryNameLabel") as TextBlock).Text = QueryPanel.Texts.Get("SubQueryNameCaption") + ":";
            var textBoxQueryName = (GetTemplateChild("PART_TextBoxQueryName") as TextBox);

            (GetTemplateChild("PART_ColumnSelectorLabel") as TextBlock).Text = QueryPanel.Texts.Get("SubQueryColumnsCaption") + ":";

            if (GetTemplateChild("PART_ConditionsTitle") is GroupBox conditionsGroupBox) 
              conditionsGroupBox.Header = QueryPanel.Texts.Get("SubQueryConditionsCaption");

            var selectAggrTextBlock = (GetTemplateChild("PART_SelectAggrTextBlock") as TextBlock);
            if (selectAggrTextBlock != null) {

                // The aggregate selector is always wired when present, but it is hidden unless the
                // parent panel allows aggregates in subqueries.
                selectAggrTextBlock.Visibility = (EnableAggrSelection ? Visibility.Visible : Visibility.Collapsed);
                _aggrSelectorCaption = (GetTemplateChild("PART_SelectAggrInnerTextBlock") as TextBlock);

                selectAggrTextBlock.ContextMenu = new ContextMenu();
                selectAggrTextBlock.ContextMenu.MinWidth = 120.0;

                _selectAggrHyperLink = (GetTemplateChild("PART_SelectAggrHyperlink") as Hyperlink);
                if (_selectAggrHyperLink != null) {
                    // The menu opens on a left click of the hyperlink rather than a right click,
                    // placed below its text block.
                    _selectAggrHyperLink.Click += (sender, eventArgs) => {
                        selectAggrTextBlock.ContextMenu.PlacementTarget = selectAggrTextBlock;
                        selectAggrTextBlock.ContextMenu.Placement = PlacementMode.Bottom;
                        selectAggrTextBlock.ContextMenu.OpenWithCaution();
                    };
                }

            }

            var selectColumnTextBlock = (GetTemplateChild("PART_SelectColumnTextBlock") as TextBlock);
            if (selectColumnTextBlock != null) {

                _columnSelectorCaption = (GetTemplateChild("PART_SelectColumnInnerTextBlock") as TextBlock);

                selectColumnTextBlock.ContextMenu = new ContextMenu();
                selectColumnTextBlock.ContextMenu.MinWidth = 120.0;
                var _selectColumnHyperLink = (GetTemplateChild("PART_SelectColumnHyperlink") as Hyperlink);
                if (_selectColumnHyperLink != null) {
                    _selectColumnHyperLink.Click += (sender, eventArgs) => {
                        selectColumnTextBlock.ContextMenu.PlacementTarget = selectColumnTextBlock;
                        selectColumnTextBlock.ContextMenu.Placement = PlacementMode.Bottom;
                        selectColumnTextBlock.ContextMenu.OpenWithCaution();
                    };
                }
                // The column menu is built once here from the subquery model; it is not rebuilt
                // when the popup reopens.
                selectColumnTextBlock.ContextMenu.Items.Clear();

                var fillerSettings = EntityMenuFillerSettings.GetResultAttributesOnly().UseSorting(ParentQueryPanel.SortEntities).UseMenuItemClickHandler(OnSelectColumnMenuItemClick);
                // Replaces the preset attribute filter. An attribute must be usable in results
                // and, unless aggregation is enabled, must share a type group with ExprType.
                fillerSettings.AttributeFilter = (EntityAttr attr) => {
                    return attr.UseInResult && (EnableAggrSelection || Korzh.EasyQuery.Utils.HasTheSameTypeGroup(attr.DataType, ExprType));
                };

                WpfUtils.FillEntityContextMenuItems(_query.Model.EntityRoot, selectColumnTextBlock.ContextMenu.Items, fillerSettings);
            }

            _queryPanel = GetTemplateChild("PART_QueryPanel") as QueryPanel;
            if (_queryPanel == null) {
                throw new System.InvalidOperationException("Can't find QueryPanel element!");
            }

            // The nested panel edits this same _query object, so conditions added there are part
            // of what OK serializes.
            _queryPanel.Query = _query;
            _queryPanel.isInSubQuery = true;
            _queryPanel.CopySettingsFrom(ParentQueryPanel);

            buttonOK = GetTemplateChild("PART_ButtonOK") as Button;
            if (buttonOK == null) {
                throw new System.InvalidOperationException("Can't find ButtonOK element!");
            }

            // The handler that opens the popup is attached only when both the hyperlink and popup
            // parts exist.
            if (_hyperlink != null && _popup != null) {
                _hyperlink.Click += (o, e) => {
                    // Reloading from Value on every open discards any changes left over from a
                    // session closed with Cancel or Clear.
                    _query.Clear();
                    if (!string.IsNullOrEmpty(Value)) {
                        _query.LoadFromJsonString(Value);
                    }

                    textBoxQueryName.Text = _query.Name;

                    // Only the first column is shown; the menu handlers below keep the subquery to
                    // at most one column.
                    if (_query.Columns.Count > 0) {
                        var qcol = _query.Columns[0];
                        var attr = qcol.BaseAttr;
                        if (_selectAggrHyperLink != null) {
                            _selectAggrHyperLink.IsEnabled = true;
                        }
                        _columnSelectorCaption.Text = attr.GetFullCaption();
                        if (qcol.Expr is AggrFuncExpr aggrExpr) {
                            _aggrSelectorCaption.Text = aggrExpr.Function.Caption;
                        } else {
                            _aggrSelectorCaption.Text = QueryPanel.Texts.Get("SubQueryEmptyAggrText");
                        }
                    } else {
                        // With no column yet, the aggregate link is disabled, so
                        // OnSelectAggrMenuItemClick never runs without a Columns[0].
                        _selectAggrHyperLink.IsEnabled = false;
                        _columnSelectorCaption.Text = QueryPanel.Texts.Get("SubQueryEmptyColumnText");
                        _aggrSelectorCaption.Text = QueryPanel.Texts.Get("SubQueryEmptyAggrText");
                    }

                    if (selectAggrTextBlock != null) {
                        // The aggregate items are refilled on every open.
                        FillAggrItems(selectAggrTextBlock.ContextMenu);
                    }

                    _popup.OpenWithCaution();
                };
            }

            buttonOK.Content = QueryPanel.Texts.Get("ButtonTextOk");
            buttonOK.Click += (o, e) => {
                _query.Name = textBoxQueryName.Text;
                _hyperlink.Inlines.Clear();
                _hyperlink.Inlines.Add(_query.Name);

                // Assigning Value raises ValueChanged through the XElement setter, notifying
                // owners of the new JSON.
                Value = _query.SaveToJsonString();

                _popup.IsOpen = false;
            };

            buttonCancel = GetTemplateChild("PART_ButtonCancel") as Button;

            if (buttonCancel != null) {
                buttonCancel.Content = QueryPanel.Texts.Get("ButtonTextCancel");
                buttonCancel.Click += (o, e) => {
                    // Cancel only closes the popup; Value keeps its last saved JSON.
                    _popup.IsOpen = false;
                };
            }

            buttonClear = GetTemplateChild("PART_ButtonClear") as Button;
            if (buttonClear != null) {
                buttonClear.Content = QueryPanel.Texts.Get("ButtonTextClear");
                buttonClear.Click += (o, e) => {
                    // Clears only the working query; Value is untouched until OK is pressed.
                    _query.Clear();
                    if (_selectAggrHyperLink != null) {
                        _selectAggrHyperLink.IsEnabled = false;
                    }
                };
            }
        }

        private void OnSelectColumnMenuItemClick(object sender, RoutedEventArgs e) {
            // Marking the click as handled stops the routed event at this item, so it does not
            // bubble up to parent submenu items.
            e.Handled = true;
            if (sender is MenuItem menuitem) {
                // The Tag holds the attribute Id that WpfUtils.FillEntityTree stored for leaf
                // items.
                var attrId = (string)menuitem.Tag;
                var qattr = _query.Model.EntityRoot.FindAttributeById(attrId);
                var expr = _query.CreateEntityAttrExpr(qattr);
                var qcol = _query.CreateColumn(new ColumnDescriptor(expr));
                // Replacing all columns keeps the single-column rule, and any aggregate chosen
                // earlier is dropped along with the old column.
                _query.Columns.Clear();
                _query.Columns.Add(qcol);
                _columnSelectorCaption.Text = qattr.GetFullCaption();
                if (_selectAggrHyperLink != null) {
                    _selectAggrHyperLink.IsEnabled = true;
                    _aggrSelectorCaption.Text = QueryPanel.Texts.Get("SubQueryEmptyAggrText");
                }
            }
        }


        private void FillAggrItems(ContextMenu menu) {
            // The menu is rebuilt from scratch. A "__none" entry comes first, then each
            // parent-model aggregate function whose AppliedTo contains ExprType, tagged with its
            // Id.
            menu.Items.Clear();
            var menuItem = new MenuItem() {
                Tag = "__none",
                Header = QueryPanel.Texts.Get("CmdNone")
            };
            menuItem.Click += OnSelectAggrMenuItemClick;
            menu.Items.Add(menuItem);
            foreach (var aggrFunc in ParentQuery.Model.AggrFunctions) {
                if (aggrFunc.AppliedTo.Contains(ExprType)) {
                    menuItem = new MenuItem() {
                        Tag = aggrFunc.Id,
                        Header = aggrFunc.Caption
                    };
                    menuItem.Click += OnSelectAggrMenuItemClick;
                    menu.Items.Add(menuItem);
                }
            }
        }

        private void OnSelectAggrMenuItemClick(object sender, RoutedEventArgs e) {
            e.Handled = true;
            if (sender is MenuItem menuitem) {

                var model = _query.Model;
                // Relies on a column existing; the aggregate link is enabled only once a column
                // has been chosen or loaded.
                var qcol = _query.Columns[0];
                var aggrFuncId = (string)menuitem.Tag;

                // Choosing none unwraps an aggregate column back to a plain expression over its
                // BaseAttr. On a column that is already plain, it does nothing.
                if (aggrFuncId == "__none") {
                    if (qcol.Expr is AggrFuncExpr) {
                        var expr = _query.CreateEntityAttrExpr(qcol.BaseAttr);
                        var newqcol = _query.CreateColumn(new ColumnDescriptor(expr));
                        _query.Columns.Clear();
                        _query.Columns.Add(newqcol);
                        _aggrSelectorCaption.Text = QueryPanel.Texts.Get("SubQueryEmptyAggrText");
                    }

                    return;
                }
                var aggrFunc = model.AggrFunctions.FindById(aggrFuncId);

                // An existing aggregate just has its function swapped in place. A plain column is
                // wrapped in a new aggregate expression, which replaces the old column.
                if (qcol.Expr is AggrFuncExpr aggrexpr) {
                    aggrexpr.Function = model.AggrFunctions.FindById(aggrFuncId);
                    _aggrSelectorCaption.Text = aggrFunc.Caption;
                }
                else {
                    var expr = _query.CreateAggrFuncExpr(aggrFuncId, qcol.Expr);
                    var newqcol = _query.CreateColumn(new ColumnDescriptor(expr));
                    _query.Columns.Clear();
                    _query.Columns.Add(newqcol);
                    _aggrSelectorCaption.Text = aggrFunc.Caption;
                }
 
            }
        }
    }

}
