/*
 * Provides one editable row of a ColumnsPanel for a result column: an attribute button, a list of
 * model attributes for the column's expression, an "as" label, an editable caption and a
 * sort-direction list. The constructor loads these elements from the QueryColumn. Edits bubble up
 * as the routed XElement.ValueChanged event and are written back to the column only when the
 * panel's EditMode permits that kind of change.
 */
using System;
using System.Linq;
using System.Windows;
using EasyData;

namespace Korzh.EasyQuery.Wpf
{
  public class SimpleColumnRow : XRow
  {
    static SimpleColumnRow()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SimpleColumnRow), new FrameworkPropertyMetadata(typeof(SimpleColumnRow)));
      // Registered without metadata, so setting Column runs no callback.
      ColumnProperty = DependencyProperty.Register("Column", typeof(QueryColumn), typeof(SimpleColumnRow));
    }


    /// <summary>
    /// Created at field initialisation, so they exist before the constructor fills and adds them.
    /// </summary>
    ListXElement _sortingElement = new ListXElement();
    ListXElement _baseExprElement = new ListXElement();
    EditXElement _titleElement = new EditXElement();

    ColumnsPanel _columnsPanel;

    public SimpleColumnRow(QueryColumn column, ColumnsPanel panel)
      : base(panel)
    {
      _columnsPanel = panel;
      this.Column = column;
      // Must follow the two assignments above, because the fill reads both _columnsPanel and
      // Column.
      FillAttrElementWithEntityTree();

      _titleElement.Value = column.Caption;
      _titleElement.Text = column.Caption;

      // Item values are SortDirection names, which lets the handler map a choice back with
      // Enum.Parse. Texts come from keys "Cmd" plus the name, for example CmdAscending.
      _sortingElement.Items.Add(new ValueItem("None", QueryPanel.Texts.Get("CmdNone")));
      _sortingElement.Items.Add(new ValueItem("Ascending", QueryPanel.Texts.Get("CmdAscending")));
      _sortingElement.Items.Add(new ValueItem("Descending", QueryPanel.Texts.Get("CmdDescending")));
      _sortingElement.Text = QueryPanel.Texts.Get("Cmd" + column.Sorting.ToString());
      _sortingElement.Value = column.Sorting.ToString();

      XElement _asElement = new XElement();
      _asElement.Text = QueryPanel.Texts.Get("MsgAs");

      ColumnButton attrElementButton = new ColumnButton(column);
      attrElementButton.EditMode = panel.EditMode;

      this.Elements.Add(attrElementButton);
      this.Elements.Add(_baseExprElement);
      this.Elements.Add(_asElement);
      this.Elements.Add(_titleElement);
      this.Elements.Add(_sortingElement);

      // One handler on the row receives ValueChanged from every element and tells them apart by
      // OriginalSource.
      this.AddHandler(XElement.ValueChangedEvent, new RoutedEventHandler(OnXElementValueChanged));
    }

    public ColumnsPanel.EditModeKind EditMode
    {
      get { return _columnsPanel.EditMode; }
    }

    void OnXElementValueChanged(object sender, RoutedEventArgs e)
    {
      if (e.OriginalSource == _titleElement)
      {
        // Captions cannot change in None, OrderOnly and SortingOnly; EndUpdate is called on the
        // column's parent instead of writing the caption.
        if (EditMode == ColumnsPanel.EditModeKind.None || EditMode == ColumnsPanel.EditModeKind.OrderOnly || EditMode == ColumnsPanel.EditModeKind.SortingOnly)
        {
          this.Column.Parent.EndUpdate();
        }
        else
        {
          Column.Caption = _titleElement.Text;
        }
      }
      else if (e.OriginalSource == _baseExprElement)
      {
        // The expression may change only in FixedList and All.
        if ((EditMode != ColumnsPanel.EditModeKind.FixedList) && (EditMode != ColumnsPanel.EditModeKind.All))
        {
          this.Column.Parent.EndUpdate();
        }
        else
        {
          Column.Expr.Value = _baseExprElement.Value;
        }
      }
      else if (e.OriginalSource == _sortingElement)
      {
        // Sorting may change in FixedList, FixedColumnsDontMove, All, FixedColumns and
        // SortingOnly.
        if ((EditMode != ColumnsPanel.EditModeKind.FixedList)
          && (EditMode != ColumnsPanel.EditModeKind.FixedColumnsDontMove)
          && (EditMode != ColumnsPanel.EditModeKind.All)
          && (EditMode != ColumnsPanel.EditModeKind.FixedColumns)
          && (EditMode != ColumnsPanel.EditModeKind.SortingOnly)
          )
        {
          this.Column.Parent.EndUpdate();
        }
        else
        {
          // Enum.Parse throws on a value that is not a SortDirection name; the list values are
          // limited to the three names added in the constructor.
          Column.Sorting = (SortDirection)Enum.Parse(typeof(SortDirection), _sortingElement.Value);
        }
      }
    }

    void FillAttrElementWithEntityTree()
    {
      // The list shows the attribute's formatted caption under the panel's AttributeElementFormat,
      // while its value holds the attribute id used when an expression is written.
      _columnsPanel.FillEntityTree(this.Column.Model.EntityRoot, _baseExprElement.Items);
      _baseExprElement.Text = SharedUtils.GetFormattedAttributeCaption(Column.BaseAttr, _columnsPanel.AttributeElementFormat);
      _baseExprElement.Value = Column.BaseAttr.Id;
    }

    public static readonly DependencyProperty ColumnProperty;

    public QueryColumn Column
    {
      get { return (QueryColumn)GetValue(ColumnProperty); }
      set { SetValue(ColumnProperty, value); }
    }
  }
}
