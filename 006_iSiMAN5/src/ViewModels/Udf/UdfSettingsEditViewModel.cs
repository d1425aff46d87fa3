/*
 * Edits one user-defined field setting in a dialog, either a fresh one or an existing DTO. A
 * constructor picks the DTO, and then Init must run: it sets the title, forwards IsValid changes
 * to CanOk, fills the mode choices and maps the DTO onto the bindable properties. Ok maps those
 * properties back into the same DTO and closes the dialog with it as data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;
using iSiMAN5.App.Model.Dto;
using static iSiMAN5.Data.Models.UdfSettings;

namespace iSiMAN5.ViewModels.Udf
{
  class UdfSettingsEditViewModel<TDto, TModel> : DialogViewModelBase where TDto : UdfSettingsDto<TModel> where TModel : UdfSettings
  {
    private readonly bool _new;
    private TDto _udfSettings;
    private string _name;
    private UdfSettingsModes _mode;
    private Dictionary<UdfSettingsModes, string> _modes;
    private bool _forTree;
    private bool _forTreeGroup;
    private bool _forShrub;
    private bool _forShrubGroup;

    public UdfSettingsEditViewModel(IDatabase database)
      : base(database)
    {
      _new = true;
      // Builds an empty TModel and wraps it in a new TDto. TModel needs a parameterless
      // constructor and TDto needs a public one taking a single TModel, or this throws at run
      // time, because no generic constraint enforces them.
      UdfSettings = (TDto)Activator.CreateInstance(typeof(TDto), new object[] { Activator.CreateInstance<TModel>() });
    }

    public UdfSettingsEditViewModel(IDatabase database, TDto udfSettings)
      : base(database)
    {
      // _new stays false here, so Init shows the edit title with the DTO's name.
      UdfSettings = udfSettings;
    }

    public TDto UdfSettings
    {
      get { return _udfSettings; }
      private set
      {
        if (Equals(_udfSettings, value)) return;
        _udfSettings = value;
        OnPropertyChanged(nameof(UdfSettings));
      }
    }

    /// <summary>
    /// Send data to view for easier change of template.
    /// </summary>
    public bool IsProjectUdfSettings
    {
      // Only an exact type match counts, so a TDto deriving from ProjectUdfSettingsDto gives
      // false.
      get { return typeof(TDto) == typeof(ProjectUdfSettingsDto); }
    }

    [RequiredLocalized]
    public string Name
    {
      get { return _name; }
      set
      {
        if (string.Equals(_name, value, StringComparison.Ordinal)) return;
        _name = value;
        OnPropertyChanged(nameof(Name));
      }
    }

    public UdfSettingsModes Mode
    {
      get { return _mode; }
      set
      {
        if (_mode == value) return;
        _mode = value;
        OnPropertyChanged(nameof(Mode));
      }
    }

    public Dictionary<UdfSettingsModes, string> Modes
    {
      get { return _modes; }
      private set
      {
        if (Equals(Modes, value)) return;
        _modes = value;
        OnPropertyChanged(nameof(Modes));
      }
    }

    public bool ForTree
    {
      get { return _forTree; }
      set
      {
        if (_forTree == value) return;
        _forTree = value;
        OnPropertyChanged(nameof(ForTree));
      }
    }

    public bool ForTreeGroup
    {
      get { return _forTreeGroup; }
      set
      {
        if (_forTreeGroup == value) return;
        _forTreeGroup = value;
        OnPropertyChanged(nameof(ForTreeGroup));
      }
    }

    public bool ForShrub
    {
      get { return _forShrub; }
      set
      {
        if (_forShrub == value) return;
        _forShrub = value;
        OnPropertyChanged(nameof(ForShrub));
      }
    }

    public bool ForShrubGroup
    {
      get { return _forShrubGroup; }
      set
      {
        if (_forShrubGroup == value) return;
        _forShrubGroup = value;
        OnPropertyChanged(nameof(ForShrubGroup));
      }
    }

    #region Commands
    public void Ok()
    {
      // IsValid is checked again here, so a call while invalid does nothing and the DTO is not
      // mapped into.
      if (CanOk)
      {
        this.MapTo(UdfSettings);

        // Data is the same DTO instance that was passed to or created by the constructor.
        Controller.CloseDialog(new DialogResult
        {
          Type = DialogResultType.Ok,
          Data = UdfSettings
        });
      }
    }

    public bool CanOk
    {
      get { return IsValid; }
    }
    #endregion

    public void Init()
    {
      // In edit mode the title includes the DTO's Name as it is when Init runs.
      if (_new)
        LocalizationHelper.Localize(this, "NewUdfSettingsTitle", nameof(Title));
      else
        LocalizationHelper.Localize(this, "EditUdfSettingsTitle", nameof(Title), UdfSettings.Name);

      // CanOk only wraps IsValid, so its change notice is forwarded to keep a bound Ok button in
      // step. Each Init call adds another handler, so call Init once per instance.
      PropertyChanged += delegate (object o, PropertyChangedEventArgs args)
      {
        if (args.PropertyName == nameof(IsValid))
          OnPropertyChanged(nameof(CanOk));
      };

      // Filled before the DTO is mapped in, so the mode choices exist by the time Mode gets its
      // value. Only these three modes are offered.
      Modes = new Dictionary<UdfSettingsModes, string>
      {
        { UdfSettingsModes.ChooseFromOptions, LocalizationHelper.GetLocalized("UdfMode.ChooseFromOptions", true) },
        { UdfSettingsModes.OptionOrEnterCustom, LocalizationHelper.GetLocalized("UdfMode.OptionOrEnterCustom", true) },
        { UdfSettingsModes.OptionOrAddCustom, LocalizationHelper.GetLocalized("UdfMode.OptionOrAddCustom", true) },
      };

      UdfSettings.MapTo(this);
    }
  }
}
