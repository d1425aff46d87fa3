/*
 * Provides the button at the head of each column row that opens a context menu of column commands.
 * Once the template supplies PART_Button, the menu is built and the button's content is bound to
 * this element's Text. A click then opens the menu below the button. Each command acts directly on
 * the QueryColumn given to the constructor and on its parent list. It does so only when EditMode,
 * which the row sets after construction, allows it; otherwise the click does nothing.
 */
namespace Korzh.EasyQuery.Wpf
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Data;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
    public class ColumnButton : XElement
    {
        static ColumnButton()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            //This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColumnButton), new FrameworkPropertyMetadata(typeof(ColumnButton)));
        }

        /// <summary>
        /// Read when a command is clicked, not when the menu is built, so every item is shown in
        /// every mode and the check happens per click.
        /// </summary>
        public ColumnsPanel.EditModeKind EditMode { get; set; }

        


        Button button;
        QueryColumn _column;
        public ColumnButton(QueryColumn column)
        {
            _column = column;
        }

        /// <summary>
        /// Template parts exist only after the template is applied, so the menu and binding are set
        /// up from here; a template without PART_Button leaves the control with no menu.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachToVisualTree();
        }

        private void AttachToVisualTree()
        {
            button = GetTemplateChild("PART_Button") as Button;
            if (button != null)
            {
                AddContextMenuItems();

                button.Click += OnButtonClick;

                // The binding makes the button show whatever Text this element holds.
                Binding bind = new Binding("Text") { Source = this };
                button.SetBinding(ContentControl.ContentProperty, bind);
            }
        }

        /// <summary>
        /// Builds the menu as delete, a sort submenu, a separator, then move up and move down.
        /// Plain columns, and those whose expression is an AggrFuncExpr, also get two checkable
        /// items that switch the column type.
        /// </summary>
        void AddContextMenuItems()
        {
            button.ContextMenu = new ContextMenu();
            button.ContextMenu.MinWidth = 120;

            var st = new Style(typeof(MenuItem));
            st.Resources.Add(SystemColors.HighlightBrushKey, new SolidColorBrush(Colors.AliceBlue));

            MenuItem s1 = new MenuItem() { Header = QueryPanel.Texts.Get("CmdGroupSort") };

            MenuItem s3 = new MenuItem() { Header = QueryPanel.Texts.Get("CmdAscending") };
            // Sort commands work in All, FixedList, FixedColumnsDontMove and SortingOnly.
            s3.Click += (o, e) => { if (this.EditMode == ColumnsPanel.EditModeKind.All || EditMode == ColumnsPanel.EditModeKind.FixedList || EditMode == ColumnsPanel.EditModeKind.FixedColumnsDontMove || EditMode == ColumnsPanel.EditModeKind.SortingOnly) { _column.Sorting = EasyData.SortDirection.Ascending; }; };
            s1.Items.Add(s3);

            MenuItem s4 = new MenuItem() { Header = QueryPanel.Texts.Get("CmdDescending") };
            s4.Click += (o, e) => { if (this.EditMode == ColumnsPanel.EditModeKind.All || EditMode == ColumnsPanel.EditModeKind.FixedList || EditMode == ColumnsPanel.EditModeKind.FixedColumnsDontMove || EditMode == ColumnsPanel.EditModeKind.SortingOnly) { _column.Sorting = EasyData.SortDirection.Descending; }; };
            s1.Items.Add(s4);

            MenuItem s2 = new MenuItem() { Header = QueryPanel.Texts.Get("CmdNone") };
            s2.Click += (o, e) => { if (this.EditMode == ColumnsPanel.EditModeKind.All || EditMode == ColumnsPanel.EditModeKind.FixedList || EditMode == ColumnsPanel.EditModeKind.FixedColumnsDontMove || EditMode == ColumnsPanel.EditModeKind.SortingOnly) { _column.Sorting = EasyData.SortDirection.None; }; };
            s1.Items.Add(s2);

            MenuItem mi = new MenuItem() { Header = QueryPanel.Texts.Get("CmdDeleteColumn") };
            // Deleting works only in All.
            mi.Click += (o, e) => { if (this.EditMode == ColumnsPanel.EditModeKind.All) { _column.Parent.Remove(_column); }};
            button.ContextMenu.Items.Add(mi);

            button.ContextMenu.Items.Add(s1);

            button.ContextMenu.Items.Add(new Separator());

            MenuItem s5 = new MenuItem() { Header = QueryPanel.Texts.Get("CmdMoveUp") };
            // Moving works in All, FixedList, FixedColumns and OrderOnly. The column's index is
            // looked up on each click and shifted by one, e.g. index 3 goes to 2 for up and to 4
            // for down.
            s5.Click += (o, e) =>
            { if (this.EditMode == ColumnsPanel.EditModeKind.All || EditMode == ColumnsPanel.EditModeKind.FixedList || EditMode == ColumnsPanel.EditModeKind.FixedColumns || EditMode == ColumnsPanel.EditModeKind.OrderOnly) { var lastIndex = _column.Parent.IndexOf(this._column); _column.Parent.Move(lastIndex, lastIndex - 1); }; };
            button.ContextMenu.Items.Add(s5);

            MenuItem s6 = new MenuItem() { Header = QueryPanel.Texts.Get("CmdMoveDown") };
            s6.Click += (o, e) => { if (this.EditMode == ColumnsPanel.EditModeKind.All || EditMode == ColumnsPanel.EditModeKind.FixedList || EditMode == ColumnsPanel.EditModeKind.FixedColumns || EditMode == ColumnsPanel.EditModeKind.OrderOnly) { var lastIndex = _column.Parent.IndexOf(this._column); _column.Parent.Move(lastIndex, lastIndex + 1); }; };
            button.ContextMenu.Items.Add(s6);

            // Aggregate columns whose expression is not an AggrFuncExpr get no type switch.
            if (!_column.IsAggregate || (_column.Expr is AggrFuncExpr))
            {

                button.ContextMenu.Items.Add(new Separator());

                MenuItem s7 = new MenuItem() { Header = QueryPanel.Texts.Get("ColTypeSimple"), IsCheckable = true };
                // Switching type replaces the column. A new column with the same base attribute
                // and sorting, and no function for a plain column, is inserted at the old index.
                // That pushes the old column down one place, and the old column is then removed,
                // so the position is kept.
                s7.Click += (o, e) => { if (this.EditMode == ColumnsPanel.EditModeKind.All || EditMode == ColumnsPanel.EditModeKind.FixedList || EditMode == ColumnsPanel.EditModeKind.FixedColumns || EditMode == ColumnsPanel.EditModeKind.FixedColumnsDontMove) { var ses = _column.ParentQuery; var newColumn = ses.CreateColumn(new ColumnDescriptor(_column.BaseAttr.Id, null, _column.Sorting)); _column.Parent.Insert(_column.Parent.IndexOf(this._column), newColumn); _column.Parent.Remove(_column); } };
                MenuItem s8 = new MenuItem() { Header = QueryPanel.Texts.Get("ColTypeAggrFunc"), IsCheckable = true };
                // The default function is SUM when the base attribute's type is in RangeDataTypes,
                // otherwise COUNT.
                s8.Click += (o, e) => { if(this.EditMode == ColumnsPanel.EditModeKind.All || EditMode == ColumnsPanel.EditModeKind.FixedList || EditMode == ColumnsPanel.EditModeKind.FixedColumns || EditMode == ColumnsPanel.EditModeKind.FixedColumnsDontMove) {  var fn = EasyData.DataTypeList.RangeDataTypes.Contains(_column.BaseAttr.DataType) ? "SUM" : "COUNT"; var ses = _column.ParentQuery; var newColumn = ses.CreateColumn(new ColumnDescriptor(_column.BaseAttr.Id, fn, _column.Sorting)); _column.Parent.Insert(_column.Parent.IndexOf(this._column), newColumn); _column.Parent.Remove(_column); }};

                // Check marks are set once from the current expression type when the menu is
                // built.
                s7.IsChecked = _column.Expr is EntityAttrExpr;
                s8.IsChecked = _column.Expr is AggrFuncExpr;
                

                button.ContextMenu.Items.Add(s7);
                button.ContextMenu.Items.Add(s8);
            }
        }

        /// <summary>
        /// Opening the menu below the button on a left click gives the same commands a right click
        /// would.
        /// </summary>
        void OnButtonClick(object sender, RoutedEventArgs e)
        {
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = PlacementMode.Bottom;
            button.ContextMenu.OpenWithCaution();
        }
    }
}
