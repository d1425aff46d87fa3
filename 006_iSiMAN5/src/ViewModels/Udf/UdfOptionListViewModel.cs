/*
 * Maintains a list of field options by editing the caller's collection in place. The constructor
 * sorts the collection's default view by Value and selects its first item. New adds typed text
 * unless an equal value exists, Delete asks for confirmation first, and committed cell edits drop
 * any other option with the same value. Ok only closes, because the caller already holds every
 * change.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace iSiMAN5.ViewModels.Udf
{
  class UdfOptionListViewModel : DialogViewModelBase
  {
    private ObservableCollection<UdfOptionDto> _udfOptions;
    private ICollectionView _udfOptionsCV;
    private UdfOptionDto _selectedUdfOption;
    private string _newOption;

    public UdfOptionListViewModel(ObservableCollection<UdfOptionDto> udfOptions)
    {
      UdfOptions = udfOptions;
      // WPF shares the default view among all bindings to this same collection, so the sort added
      // below applies to them too.
      UdfOptionsCV = CollectionViewSource.GetDefaultView(UdfOptions);
      UdfOptionsCV.SortDescriptions.Add(new SortDescription(nameof(UdfOptionDto.Value), ListSortDirection.Ascending));
      UdfOptionsCV.MoveCurrentToFirst();

      // CurrentItem is null on an empty list, which leaves nothing selected and Delete disabled.
      SelectedUdfOption = UdfOptionsCV.CurrentItem as UdfOptionDto;
    }

    public ObservableCollection<UdfOptionDto> UdfOptions
    {
      get { return _udfOptions; }
      private set
      {
        if (Equals(UdfOptions, value)) return;
        _udfOptions = value;
        OnPropertyChanged(nameof(UdfOptions));
      }
    }

    public ICollectionView UdfOptionsCV
    {
      get { return _udfOptionsCV; }
      private set
      {
        if (Equals(_udfOptionsCV, value)) return;
        _udfOptionsCV = value;
        OnPropertyChanged(nameof(UdfOptionsCV));
      }
    }

    public UdfOptionDto SelectedUdfOption
    {
      get { return _selectedUdfOption; }
      set
      {
        if (Equals(_selectedUdfOption, value)) return;
        _selectedUdfOption = value;
        OnPropertyChanged(nameof(CanDelete));
        OnPropertyChanged(nameof(SelectedUdfOption));
      }
    }

    public string NewOption
    {
      get { return _newOption; }
      set
      {
        if (string.Equals(_newOption, value, System.StringComparison.Ordinal)) return;
        _newOption = value;
        OnPropertyChanged(nameof(CanNew));
        OnPropertyChanged(nameof(NewOption));
      }
    }

    public void CellEditEnding(DataGridCellEditEndingEventArgs e)
    {
      if (e.EditAction == DataGridEditAction.Commit)
      {
        // The row item is not yet updated when this event fires, so the new text is read from the
        // editing TextBox.
        string newValue = ((TextBox)e.EditingElement).Text;
        if (e.Row.Item is UdfOptionDto option)
        {
          // Blank text is reset to the option's current value, so the commit keeps the old value.
          if (string.IsNullOrWhiteSpace(newValue))
          {
            ((TextBox)e.EditingElement).Text = option.Value;
            return;
          }

          // Any other option holding the new value is removed, and the comparison is exact and
          // case-sensitive. For example, editing "Oak" to "Elm" while "Elm" exists leaves one
          // "Elm", the edited row.
          var sameOption = UdfOptions.Where(x => x != option && x.Value == newValue).FirstOrDefault();
          if (sameOption != null)
          {
            UdfOptions.Remove(sameOption);
          }
        }
      }
    }

    #region Commands
    public void Ok()
    {
      Controller.CloseDialog(new DialogResult
      {
        Type = DialogResultType.Ok
      });
    }

    public void New()
    {
      CreateNew();
    }

    public bool CanNew
    {
      get { return !string.IsNullOrWhiteSpace(NewOption); }
    }

    public void CreateNew()
    {
      if (CanNew)
      {
        // An exact match is selected instead of being added again; for example, typing an existing
        // "Ash" just selects it.
        var option = UdfOptions.Where(x => x.Value == NewOption).FirstOrDefault();
        if (option == null)
        {
          option = new UdfOptionDto(new Data.Models.UdfOption()) { Value = NewOption };
          UdfOptions.Add(option);
        }
        SelectedUdfOption = option;
        NewOption = null;
      }
    }

    public async void Delete()
    {
      if (CanDelete)
      {
        // The option is removed only on a Yes answer, and any other result leaves the list
        // unchanged.
        DialogResult result = await ShowDeleteDialog(LocalizationHelper.GetLocalized("OptionPlusValue", SelectedUdfOption.Value));
        if (result.Type == DialogResultType.Yes)
        {
          UdfOptions.Remove(SelectedUdfOption);
        }
      }
    }

    public bool CanDelete
    {
      get { return SelectedUdfOption != null; }
    }
    #endregion
  }
}
