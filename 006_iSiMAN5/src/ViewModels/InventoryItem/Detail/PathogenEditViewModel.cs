/*
 * Backs the dialog that adds or edits a pathogen record on a tree. A constructor picks the mode,
 * and Init must run next: it sets the title, hooks a property-changed handler, loads the pick
 * lists from the project and copies the record's values in. Ok copies the values and the four
 * selections back onto the same record and closes the dialog with that record as data. The handler
 * ties each free-text field to its selection, forwards validity changes to CanOk and moves focus
 * for a new record. Quantity has no storage of its own and is parsed from QuantityString on every
 * read.
 */
#region Using
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Dto.Lookuptables;
using iSiMAN5.Data.Databases;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;
#endregion

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
  class PathogenEditViewModel : DialogViewModelBase
  {
    /// <summary>
    /// True only when the first constructor built the object; it decides the title, whether
    /// selections are restored and whether focus is moved.
    /// </summary>
    private readonly bool _new;
    /// <summary>
    /// Supplies the four pick lists in Init and is told in Ok which pathogen was used.
    /// </summary>
    private readonly ProjectDto _project;

    private TreePathogenDto _treePathogen;
    private string _quantityString;
    private ObservableCollection<PathogenDto> _pathogens;
    private PathogenDto _selectedPathogen;
    private string _pathogenText;
    private ObservableCollection<PathogenLocationDto> _locations;
    private PathogenLocationDto _selectedLocation;
    private string _locationText;
    private ObservableCollection<PathogenDirectionDto> _directions;
    private PathogenDirectionDto _selectedDirection;
    private string _directionText;
    private ObservableCollection<PathogenImpactDto> _impacts;
    private PathogenImpactDto _selectedImpact;
    private string _impactText;
    private bool _isPathogenFocused;
    private bool _isLocationFocused;

    public PathogenEditViewModel(IDatabase database, ProjectDto project) : base(database)
    {
      // A new entry starts from an empty record built with both constructor arguments null.
      TreePathogen = new TreePathogenDto(null, null);
      _new = true;
      _project = project;
    }

    public PathogenEditViewModel(IDatabase database, TreePathogenDto pathogen, ProjectDto project) : base(database)
    {
      TreePathogen = pathogen;
      _project = project;
    }

    /// <summary>
    /// In edit mode this is the instance the caller passed in, so Ok changes the caller's object in
    /// place before returning it as the result data.
    /// </summary>
    public TreePathogenDto TreePathogen
    {
      get => _treePathogen;
      private set
      {
        if (Equals(_treePathogen, value)) return;
        _treePathogen = value;
        OnPropertyChanged(nameof(TreePathogen));
      }
    }

    [MinLocalized(1)]
    public string QuantityString
    {
      get => _quantityString;
      set
      {
        if (string.Equals(_quantityString, value, StringComparison.Ordinal)) return;
        _quantityString = value;
        // Quantity is derived from this text, so its change is raised here as well.
        OnPropertyChanged(nameof(Quantity));
        OnPropertyChanged(nameof(QuantityString));
      }
    }

    [MinLocalized(1)]
    public int? Quantity
    {
      // Parsed again on each read, so text "12" gives 12.
      get => QuantityString.TryConvert<int?>();
      set
      {
        if (Quantity == value) return;
        // Writes go through the text form: setting 5 stores "5", setting null stores null, and the
        // QuantityString setter raises the change for both properties.
        QuantityString = value?.ToString();
        OnPropertyChanged(nameof(Quantity));
      }
    }

    public ObservableCollection<PathogenDto> Pathogens
    {
      get => _pathogens;
      set
      {
        if (Equals(Pathogens, value)) return;
        _pathogens = value;
        OnPropertyChanged(nameof(Pathogens));
      }
    }

    [RequiredLocalized]
    public PathogenDto SelectedPathogen
    {
      get => _selectedPathogen;
      set
      {
        if (Equals(_selectedPathogen, value)) return;
        _selectedPathogen = value;
        OnPropertyChanged(nameof(SelectedPathogen));
      }
    }

    public string PathogenText
    {
      get => _pathogenText;
      set
      {
        if (string.Equals(_pathogenText, value, StringComparison.Ordinal)) return;
        _pathogenText = value;
        OnPropertyChanged(nameof(PathogenText));
      }
    }

    public ObservableCollection<PathogenLocationDto> Locations
    {
      get => _locations;
      set
      {
        if (Equals(Locations, value)) return;
        _locations = value;
        OnPropertyChanged(nameof(Locations));
      }
    }

    [RequiredLocalized]
    public PathogenLocationDto SelectedLocation
    {
      get => _selectedLocation;
      set
      {
        if (Equals(_selectedLocation, value)) return;
        _selectedLocation = value;
        OnPropertyChanged(nameof(SelectedLocation));
      }
    }

    public string LocationText
    {
      get => _locationText;
      set
      {
        if (string.Equals(_locationText, value, StringComparison.Ordinal)) return;
        _locationText = value;
        OnPropertyChanged(nameof(LocationText));
      }
    }

    public ObservableCollection<PathogenDirectionDto> Directions
    {
      get => _directions;
      set
      {
        if (Equals(Directions, value)) return;
        _directions = value;
        OnPropertyChanged(nameof(Directions));
      }
    }

    public PathogenDirectionDto SelectedDirection
    {
      get => _selectedDirection;
      set
      {
        if (Equals(_selectedDirection, value)) return;
        _selectedDirection = value;
        OnPropertyChanged(nameof(SelectedDirection));
      }
    }

    public string DirectionText
    {
      get => _directionText;
      set
      {
        if (string.Equals(_directionText, value, StringComparison.Ordinal)) return;
        _directionText = value;
        OnPropertyChanged(nameof(DirectionText));
      }
    }

    public ObservableCollection<PathogenImpactDto> Impacts
    {
      get => _impacts;
      set
      {
        if (Equals(Impacts, value)) return;
        _impacts = value;
        OnPropertyChanged(nameof(Impacts));
      }
    }

    public PathogenImpactDto SelectedImpact
    {
      get => _selectedImpact;
      set
      {
        if (Equals(_selectedImpact, value)) return;
        _selectedImpact = value;
        OnPropertyChanged(nameof(SelectedImpact));
      }
    }

    public string ImpactText
    {
      get => _impactText;
      set
      {
        if (string.Equals(_impactText, value, StringComparison.Ordinal)) return;
        _impactText = value;
        OnPropertyChanged(nameof(ImpactText));
      }
    }

    /// <summary>
    /// This class sets it to true to move keyboard focus to the pathogen input, and the view learns
    /// of it through the change notification.
    /// </summary>
    public bool IsPathogenFocused
    {
      get => _isPathogenFocused;
      set
      {
        if (_isPathogenFocused == value) return;
        _isPathogenFocused = value;
        OnPropertyChanged(nameof(IsPathogenFocused));
      }
    }

    public bool IsLocationFocused
    {
      get => _isLocationFocused;
      set
      {
        if (_isLocationFocused == value) return;
        _isLocationFocused = value;
        OnPropertyChanged(nameof(IsLocationFocused));
      }
    }

    public void Ok()
    {
      // Nothing happens while validation fails, so Enter on an invalid form leaves the dialog
      // open.
      if (CanOk)
      {
        // MapTo copies this view model's values onto the record, and the four selections are then
        // assigned explicitly.
        this.MapTo(TreePathogen);
        TreePathogen.PathogenDto = SelectedPathogen;
        TreePathogen.PathogenLocationDto = SelectedLocation;
        TreePathogen.PathogenDirectionDto = SelectedDirection;
        TreePathogen.PathogenImpactDto = SelectedImpact;
        // The project is told about the pathogen only after validation passed and before the
        // dialog closes.
        _project.PathogenUsed(SelectedPathogen);
        Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok, Data = TreePathogen });
      }
    }

    /// <summary>
    /// Caliburn.Micro guard for Ok; the Init handler re-raises it whenever IsValid changes, so the
    /// button state follows validation.
    /// </summary>
    public bool CanOk => IsValid;

    /// <summary>
    /// Enter takes the same path as the Ok button, including the validity check.
    /// </summary>
    public void EnterPressed()
    {
      Ok();
    }

    public void Init()
    {
      if (_new)
      {
        this.Localize("AddPathogenTitle", nameof(Title));
      }
      else
      {
        this.Localize("EditPathogenTitle", nameof(Title));
      }
      // The handler is hooked before the lists and values are loaded, so the assignments below
      // already pass through it.
      PropertyChanged += (o, args) =>
      {
        if (args.PropertyName == nameof(IsValid))
        {
          OnPropertyChanged(nameof(CanOk));
        }
        else if (args.PropertyName == nameof(PathogenText))
        {
          // Text that has no selection behind it is wiped: typing with nothing selected sets the
          // text to null, which raises PathogenText again, and that second pass finds null and
          // stops.
          if (SelectedPathogen == null)
          {
            if (!String.IsNullOrEmpty(PathogenText))
            {
              PathogenText = null;
            }
          }

          if (SelectedPathogen != null)
          {
            // When a selection exists, the text is snapped back to its DisplayText; the nested
            // change then finds the two equal, so the recursion ends after one step.
            if (PathogenText != SelectedPathogen.DisplayText)
              PathogenText = SelectedPathogen.DisplayText;
          }
        }
        //zajisti, ze po vyberu patogenu se nastavi prioritne pole pro vyber umisteni
        else if (args.PropertyName == nameof(SelectedPathogen))
        {
          // Only a new record with no location yet gets the focus move; editing, or a location
          // already chosen, leaves focus alone.
          if (_new && SelectedLocation == null)
          {
            IsLocationFocused = true;
          }
        }
        else if (args.PropertyName == nameof(LocationText))
        {
          // Location, direction and impact text follow the same rule as the pathogen text.
          if (SelectedLocation == null)
          {
            if (!String.IsNullOrEmpty(LocationText))
            {
              LocationText = null;
            }
          }

          if (SelectedLocation != null)
          {
            if (LocationText != SelectedLocation.DisplayText)
              LocationText = SelectedLocation.DisplayText;
          }
        }
        else if (args.PropertyName == nameof(DirectionText))
        {
          if (SelectedDirection == null)
          {
            if (!String.IsNullOrEmpty(DirectionText))
            {
              DirectionText = null;
            }
          }

          if (SelectedDirection != null)
          {
            if (DirectionText != SelectedDirection.DisplayText)
              DirectionText = SelectedDirection.DisplayText;
          }
        }
        else if (args.PropertyName == nameof(ImpactText))
        {
          if (SelectedImpact == null)
          {
            if (!String.IsNullOrEmpty(ImpactText))
            {
              ImpactText = null;
            }
          }

          if (SelectedImpact != null)
          {
            if (ImpactText != SelectedImpact.DisplayText)
              ImpactText = SelectedImpact.DisplayText;
          }
        }
      };

      // The pathogen list comes from the project's GetFavoritePathogens and is turned into an
      // observable collection; the other three lists are used as the project returns them.
      Pathogens = _project.GetFavoritePathogens().ToObservableCollection();
      Locations = _project.GetLookuptableData<PathogenLocationDto>();
      Directions = _project.GetLookuptableData<PathogenDirectionDto>();
      Impacts = _project.GetLookuptableData<PathogenImpactDto>();
      // The record's values are copied in before the selections, so in edit mode the fields start
      // filled.
      TreePathogen.MapTo(this);
      if (!_new)
      {
        // Selections are restored only when editing; a new record leaves all four null.
        SelectedPathogen = TreePathogen.PathogenDto;
        SelectedLocation = TreePathogen.PathogenLocationDto;
        SelectedDirection = TreePathogen.PathogenDirectionDto;
        SelectedImpact = TreePathogen.PathogenImpactDto;
      }

      // Validation runs once all values are in place, so IsValid, and through the handler CanOk,
      // reflect the loaded record.
      Validate();
      if (_new)
      {
        // focus to Pathogen text box on the end of init process, otherwise, it will not work,
        // when it is set after a database fetch
        Task.Delay(100).ContinueWith((x) => IsPathogenFocused = true);
      }
    }
  }
}
