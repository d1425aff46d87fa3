/*
 * Shows an image in a Syncfusion SfImageEditor with a reduced toolbar. When the editor loads, the
 * open-file button in its template is hidden and the toolbar settings resource is attached. The
 * save button's visibility is bound to ShowSaveButton, and clicking it calls editor.Save(). The
 * toolbar resource sends item selections back to ToolbarSettings_ToolbarItemSelected, which
 * cancels the Save item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using iSiMAN5.App.Converters;
using Syncfusion.UI.Xaml.ImageEditor;

namespace iSiMAN5.Views.InventoryItem.Detail.Multimedia.Preview;

public partial class ImagePreviewView : UserControl
{
    public ImagePreviewView() => InitializeComponent();

    private Button? saveButtonWithHandler;

    /// <summary>
    /// Visibility of toolbar items regards to current settings.
    /// </summary>
    private void SfImageEditor_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is SfImageEditor editor)
        {
            // Change open file button visibility
            if (editor.Template.FindName("PART_OpenFolderIcon", editor) is Button buttonOpen)
            {
                buttonOpen.Visibility = Visibility.Collapsed;
                // The toolbar resource is attached only if the open button was found.
                editor.SetResourceReference(SfImageEditor.ToolbarSettingsProperty, "DefaultImageToolbar");
            }

            // Change save file button visibility
            if (editor.Template.FindName("PART_SaveIcon", editor) is Button buttonSave)
            {
                // The binding has no explicit source, so ShowSaveButton is read from the button's
                // inherited DataContext.
                var bindingOfVisibility = new Binding("ShowSaveButton")
                {
                    Converter = new BooleanToVisibilityConverter()
                };
                buttonSave.SetBinding(UIElement.VisibilityProperty, bindingOfVisibility);
                if (!ReferenceEquals(saveButtonWithHandler, buttonSave))
                {
                    buttonSave.Click += (o, a) => editor.Save();
                    saveButtonWithHandler = buttonSave;
                }
            }
        }
    }

    private void ToolbarSettings_ToolbarItemSelected(
        object? sender,
        ToolbarItemSelectedEventArgs e
    )
    {
        if (e.ToolbarItem.Name == "Save")
        {
            // Cancelling stops the editor's built-in handling of the toolbar item named Save.
            e.Cancel = true;
        }
    }
}
