/*
 * Shows one sorting column as a row of three elements: the sorting button, an attribute list and a
 * direction list. Changes bubbling from those elements are written back to the QueryColumn; a
 * change from the button, which has already set Column.Sorting, instead refreshes the direction
 * list to match.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EasyData;

namespace Korzh.EasyQuery.Wpf
{
    public class SimpleSortingRow: XRow
    {
        private SortingPanel _sortingPanel;

        private ListXElement _baseExprElement = new ListXElement();

        private ListXElement _sortingElement = new ListXElement();


        public static readonly DependencyProperty ColumnProperty;


        static SimpleSortingRow()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SimpleSortingRow), new FrameworkPropertyMetadata(typeof(SimpleSortingRow)));

            ColumnProperty = DependencyProperty.Register("Column", typeof(QueryColumn), typeof(SimpleSortingRow));
        }

        /// <summary>
        /// Column must be set before FillElementByEntityTree, which reads Column.Model and
        /// Column.BaseAttr.
        /// </summary>
        public SimpleSortingRow(QueryColumn column, SortingPanel panel) : base(panel)
        {
            _sortingPanel = panel;
            Column = column;
            FillElementByEntityTree();

            _sortingElement.Items.Add(new ValueItem("Ascending", QueryPanel.Texts.Get("CmdAscending")));
            _sortingElement.Items.Add(new ValueItem("Descending", QueryPanel.Texts.Get("CmdDescending")));

            // Direction text is looked up as "Cmd" plus the enum name, e.g. Ascending gives
            // CmdAscending, matching the item captions.
            _sortingElement.Text = QueryPanel.Texts.Get("Cmd" + column.Sorting.ToString()); 
            _sortingElement.Value = column.Sorting.ToString();

            this.Elements.Add(new SortingButton(column));
            this.Elements.Add(_baseExprElement);
            this.Elements.Add(_sortingElement);

            AddHandler(XElement.ValueChangedEvent, new RoutedEventHandler(OnXElementValueChanged));
        }

        public QueryColumn Column
        {
            get { return (QueryColumn)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        private void OnXElementValueChanged(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource == _baseExprElement)
            {
                Column.Expr.Value = _baseExprElement.Value;
                Column.Expr.Text = _baseExprElement.Text;
            }
            else if (e.OriginalSource == _sortingElement)
            {
                // The list holds the enum names Ascending or Descending, which Enum.Parse turns
                // back into SortDirection.
                Column.Sorting = (SortDirection)Enum.Parse(typeof(SortDirection), _sortingElement.Value);
            }
            else //Sorting button clicked
            {
                _sortingElement.Value = Column.Sorting.ToString();
                _sortingElement.Text = Column.Sorting.ToString();
                _sortingElement.Text = QueryPanel.Texts.Get("Cmd" + Column.Sorting.ToString()); 
            }
        }

        /// <summary>
        /// Fills the list with the whole entity tree and selects the column's base attribute by its
        /// id.
        /// </summary>
        private void FillElementByEntityTree()
        {
            _baseExprElement.Items.Clear();
            _sortingPanel.FillEntityTree(Column.Model.EntityRoot, _baseExprElement.Items);
            _baseExprElement.Value = Column.BaseAttr.Id;
            _baseExprElement.Text = SharedUtils.GetFormattedAttributeCaption(Column.BaseAttr, _sortingPanel.AttributeElementFormat);
        }
    }


}
