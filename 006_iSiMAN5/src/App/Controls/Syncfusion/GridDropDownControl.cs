/*
 * Drop-down editor that hands the typed search text to the renderer whenever its text box loses
 * focus, so a missing entry can be added and selected.
 */
using Syncfusion.UI.Xaml.Grid;
using System.Windows;
using System.Windows.Controls;

namespace iSiMAN5.App.Controls.Syncfusion;

internal class GridDropDownControl : SfMultiColumnDropDownControl
{
    private readonly GridDropDownColumnRenderer _renderer;

    public GridDropDownControl(GridDropDownColumnRenderer renderer)
    {
        _renderer = renderer;
    }

    public override void OnApplyTemplate()
    {
        Editor = GetTemplateChild("PART_TextBox") as TextBox;
        if (Editor != null)
        {
            Editor.LostFocus += (s, e) =>
            {
                _renderer.AddItemIfNeeded(SearchText);
            };
        }
        base.OnApplyTemplate();
    }
}
