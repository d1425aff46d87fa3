/*
 * Test screen that toggles an image preview in its content area. Each Test call either disposes
 * the current ImagePreviewViewModel and clears the content, or creates a new preview from a fixed
 * image file. Setting ContentControl raises a change so the view swaps what it shows.
 */
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;
using iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia.Preview;
using Microsoft.Win32;
using CalroNia.Wpf.Extensions;
using System;

namespace iSiMAN5.ViewModels.Global.Test;

public class TestViewModel : MainWindowContentViewModelBase
{
    #region Private members

    private ViewModelBase _contentControl;

    #endregion
        
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="TestViewModel"/> class.
    /// </summary>
    public TestViewModel() : base(null)
    {
    }

    public override bool IsMenuVisible => true;

    public ViewModelBase ContentControl
    {
        get => _contentControl;
        set
        {
            if (Equals(_contentControl, value))
                return;

            _contentControl = value;
            OnPropertyChanged();
        }
    }

    public async void Init()
    {
    }

    public async void Test()
    {
        try
        {
            // A preview is disposed before it is dropped, and the next call builds a new one.
            if (ContentControl is ImagePreviewViewModel imagePreview)
            {
                imagePreview.Dispose();
                ContentControl = null;
            }
            else
            {
                ContentControl = new ImagePreviewViewModel
                {
                    ImageSource = "D:\\000001-dd.jpg".ToBitmapImage()
                };
            }
        }
        catch (Exception e)
        {
            // Any failure, such as loading the image, goes to an error dialog instead of escaping
            // the async void method.
            await ShowErrorDialog(e.Message);
        }
    }

    #endregion
}
