/*
 * Drop-down grid column that renders through GridDropDownColumnRenderer. It swaps a plain display
 * binding for a multi-binding that passes the row record and the mapped value to
 * DropDownDisplayConverter. EditorMode and AddItemIfMissing drive the renderer's option filtering
 * and the adding of typed entries.
 */
using CalroNia.Wpf.Extensions;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;

namespace iSiMAN5.App.Controls.Syncfusion;

public class GridDropDownColumn : GridMultiColumnDropDownList
{
    public GridDropDownColumn()
    {
        SetCellType(nameof(GridDropDownColumnRenderer));
    }

    public EditorModes EditorMode { get; set; }

    public Func<string, IList, object?>? AddItemIfMissing { get; set; }

    protected override void SetDisplayBindingConverter()
    {
        // Only a plain Binding with no converter of its own is replaced, so a converter already
        // set on the column is kept.
        if ((DisplayBinding is Binding bindingBase) && ((Binding)DisplayBinding).Converter == null)
        {
            var binding = new MultiBinding { Converter = new DropDownDisplayConverter(this) };
            binding.Bindings.Add(new Binding());
            binding.Bindings.Add(new Binding { Path = new PropertyPath(MappingName) });
            DisplayBinding = binding;
            UseBindingValue = true;
        }
    }

    public enum EditorModes
    {
        Options,
        EnterCustom,
        AddCustom
    }
}
