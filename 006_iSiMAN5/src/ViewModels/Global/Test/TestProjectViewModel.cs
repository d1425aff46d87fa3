/*
 * Test screen with a tab strip of simple view models. It starts with an A tab and a B tab and
 * selects the first. Each Test call appends another A and B pair, and errors while adding are
 * shown in the base class's error dialog.
 */
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Dialogs;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;

namespace iSiMAN5.ViewModels.Global.Test;

public class TestProjectViewModel : MainWindowContentViewModelBase
{
    #region Private members

    private ViewModelBase _activeTab;
    private ObservableCollection<ViewModelBase> _tabs;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="TestProjectViewModel"/> class.
    /// </summary>
    public TestProjectViewModel() : base(null)
    {
        Tabs = new ObservableCollection<ViewModelBase>
        {
            new TestAViewModel(),
            new TestBViewModel()
        };

        // Must follow filling Tabs, since it reads Tabs[0].
        ActiveTab = Tabs[0];
    }

    /// <summary>
    /// Gets the title of the tab.
    /// </summary>
    /// <value>The tab title.</value>
    public override string Title => "A";

    public ViewModelBase ActiveTab
    {
        get => _activeTab;
        set
        {
            if (Equals(_activeTab, value))
                return;

            _activeTab = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<ViewModelBase> Tabs
    {
        get => _tabs;
        set
        {
            if (Equals(Tabs, value))
                return;

            _tabs = value;
            OnPropertyChanged();
        }
    }

    public async void Test()
    {
        try
        {
            Tabs.Add(new TestAViewModel());
            Tabs.Add(new TestBViewModel());
        }
        catch (Exception e)
        {
            await ShowErrorDialog(e.Message);
        }
    }

    #endregion
}
