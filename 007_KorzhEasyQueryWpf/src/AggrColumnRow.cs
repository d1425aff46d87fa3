/*
 * Builds one editable row for a result column whose expression is an aggregate function. The row
 * reads as column button, function list, a label, base-attribute list, a second label, caption
 * editor and sort list. The constructor fills each list from the column's model and current
 * values. It then listens for the routed ValueChanged event that any of these elements raises. On
 * each change the handler checks the EditMode copied from the panel. It either writes the new
 * value into the column's expression, caption or sorting, or calls EndUpdate on the column's
 * parent and drops the edit.
 */
using EasyData;

namespace Korzh.EasyQuery.Wpf
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class AggrColumnRow : XRow
    {
        static AggrColumnRow()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            //This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AggrColumnRow), new FrameworkPropertyMetadata(typeof(AggrColumnRow)));

            // Registered without metadata, so setting Column runs no change callback; the row
            // reads the column only in its constructor and handlers.
            ColumnProperty =
            DependencyProperty.Register("Column", typeof(QueryColumn), typeof(AggrColumnRow));
            
        }

        /// <summary>
        /// Copied from the panel once in the constructor; a later mode change reaches the row only
        /// because the panel's EditMode setter rebuilds all rows.
        /// </summary>
        public ColumnsPanel.EditModeKind EditMode { get; set; }

        ListXElement sorting = new ListXElement();
        ListXElement baseExpr = new ListXElement();
        EditXElement title = new EditXElement();
        ListXElement aggrExpr = new ListXElement();
        AggrFunctionList aggrFunctions = new AggrFunctionList();
        
        public AggrColumnRow(QueryColumn column, ColumnsPanel panel) : base(panel)
        {
            EditMode = panel.EditMode;
            // Column must be set before FillElementByEntityTree, which reads its model and base
            // attribute.
            Column = column;
            // Replaces the empty list from the field initializer with the model's functions;
            // FillAggrElement below reads this field, so this line must come first.
            aggrFunctions = column.Model.AggrFunctions;
            
            // Indents the row by 12 units per Level and keeps the other margins.
            this.Margin = new Thickness(this.Margin.Left + Level * XPanel.VisualOffsetPerLevel, this.Margin.Top, this.Margin.Right, this.Margin.Bottom);

            FillElementByEntityTree();

            title.Text = column.Caption;
            title.Value = column.Caption;

            sorting.Items.Add(new ValueItem("None", QueryPanel.Texts.Get("CmdNone")));
            sorting.Items.Add(new ValueItem("Ascending", QueryPanel.Texts.Get("CmdAscending")));
            sorting.Items.Add(new ValueItem("Descending", QueryPanel.Texts.Get("CmdDescending")));

            // The text key is built from the enum name, e.g. Descending gives CmdDescending, the
            // key of the matching item above; Value keeps the bare name that the handler later
            // parses back.
            sorting.Text = QueryPanel.Texts.Get("Cmd" + column.Sorting.ToString());
            sorting.Value = column.Sorting.ToString();

            // The cast requires the column's expression to be an AggrFuncExpr; the panel builds
            // this row only for such columns.
            FillAggrElement(aggrExpr, (AggrFuncExpr)column.Expr);
            
            XElement lbl1 = new XElement() { Text = QueryPanel.Texts.Get("MsgOf") };
            XElement lbl2 = new XElement() { Text = QueryPanel.Texts.Get("MsgAs") };

            // The order in which elements are added is the order in which the row reads, left to
            // right.
            this.Elements.Add(new ColumnButton(column) { EditMode = panel.EditMode });
            this.Elements.Add(aggrExpr);
            this.Elements.Add(lbl1);
            this.Elements.Add(baseExpr);
            this.Elements.Add(lbl2);
            this.Elements.Add(title);
            this.Elements.Add(sorting);

            // Shows the current function's caption once the list has been filled.
            aggrExpr.Text = ((AggrFuncExpr)Column.Expr).Function.Caption;

            // One handler serves every child element: ValueChanged bubbles up to the row, and
            // OriginalSource tells which element changed.
            this.AddHandler(XElement.ValueChangedEvent, new RoutedEventHandler(OnXElementValueChanged));

        }

        /// <summary>
        /// Offers only the functions that fit the argument's data type. SUM and AVG need a numeric
        /// type. MIN and MAX also accept BCD, dates and times. A function with any other Id is
        /// always offered. For a Date argument, MIN and MAX are listed but SUM and AVG are not.
        /// </summary>
        internal void FillAggrElement(ListXElement entityElement, AggrFuncExpr expression)
        {
            entityElement.Items.Clear();

            var argumentType = expression.Argument.DataType;

            foreach (AggrFunction func in this.aggrFunctions)
            {
                if ((func.Id == "SUM") || (func.Id == "AVG"))
                {
                    if (TypeIsInList(argumentType, new DataType[] { DataType.Autoinc, DataType.Byte, DataType.Currency, DataType.Float, DataType.Int32, DataType.Int64, DataType.Word }))
                    {
                        entityElement.Items.Add(func.Caption, func.Id);

                    }

                }
                else if ((func.Id == "MIN") || (func.Id == "MAX"))
                {
                    if (TypeIsInList(argumentType, new DataType[] { DataType.Autoinc, DataType.BCD, DataType.Byte, DataType.Currency, DataType.Date, DataType.DateTime, DataType.Float, DataType.Int32, DataType.Int64, DataType.Time, DataType.Word }))
                    {
                        entityElement.Items.Add(func.Caption, func.Id);

                    }
                }
                else
                {
                    entityElement.Items.Add(func.Caption, func.Id);
                }

            }
        }


        /// <summary>
        /// Linear membership test; returns false for an empty list.
        /// </summary>
        public static bool TypeIsInList(DataType type, DataType[] list)
        {
            foreach (DataType dt in list)
            {
                if (dt == type) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Routes each change by its source element. A disallowed edit calls EndUpdate on the
        /// column's parent and returns, leaving the column as it was. Caption and function can
        /// change in every mode except None, OrderOnly and SortingOnly. The base attribute can
        /// change only in All or FixedList. Sorting can change in every mode except None and
        /// OrderOnly.
        /// </summary>
        void OnXElementValueChanged(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == title)
            {
                if (EditMode == ColumnsPanel.EditModeKind.None || EditMode == ColumnsPanel.EditModeKind.OrderOnly || EditMode == ColumnsPanel.EditModeKind.SortingOnly)
                {
                    this.Column.Parent.EndUpdate();
                    return;
                }
                
                Column.Caption = title.Text;
            }

            else if (e.OriginalSource == baseExpr)
            {
                if (EditMode != ColumnsPanel.EditModeKind.FixedList && EditMode != ColumnsPanel.EditModeKind.All)
                {
                    this.Column.Parent.EndUpdate();
                    return;
                }

                ((AggrFuncExpr)Column.Expr).Argument.Text = baseExpr.Text;
                ((AggrFuncExpr)Column.Expr).Argument.Value = baseExpr.Value;
                ((AggrFuncExpr)Column.Expr).Function = aggrFunctions.FindById("COUNT");
            }

            else if (e.OriginalSource == aggrExpr)
            {
                if (EditMode == ColumnsPanel.EditModeKind.None || EditMode == ColumnsPanel.EditModeKind.OrderOnly || EditMode == ColumnsPanel.EditModeKind.SortingOnly)
                {
                    this.Column.Parent.EndUpdate();
                    return;
                }

                ((AggrFuncExpr)Column.Expr).Function = aggrFunctions.FindById(aggrExpr.Value);
            }
            
            else if (e.OriginalSource == sorting)
            {
                if (EditMode != ColumnsPanel.EditModeKind.FixedList && EditMode != ColumnsPanel.EditModeKind.FixedColumnsDontMove && EditMode != ColumnsPanel.EditModeKind.All && EditMode != ColumnsPanel.EditModeKind.FixedColumns && EditMode != ColumnsPanel.EditModeKind.SortingOnly)
                {
                    this.Column.Parent.EndUpdate();
                    return;
                }

                // The value is always one of None, Ascending or Descending as set in the
                // constructor, so Enum.Parse maps it straight back.
                Column.Sorting = (EasyData.SortDirection)Enum.Parse(typeof(EasyData.SortDirection), sorting.Value);
            }
        }

        /// <summary>
        /// Lists the model's attributes as choices and selects the column's current base attribute
        /// by caption and id.
        /// </summary>
        private void FillElementByEntityTree()
        {
            baseExpr.Items.Clear();

            baseExpr.Items = SharedUtils.CreateQCValueItemsFromDataModel(Column.Model);

            baseExpr.Text = Column.BaseAttr.Caption;
            baseExpr.Value = Column.BaseAttr.Id;
        }

        public QueryColumn Column
        {
            get { return (QueryColumn)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        public static readonly DependencyProperty ColumnProperty;

    }
}
