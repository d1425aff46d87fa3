/*
 * Carries a glossary text for a dialog whose title comes from a localized template filled with the
 * given property title; the text can still be replaced through the setter.
 */
#region Using
using System;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
#endregion

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
  public class GlossaryViewModel : DialogViewModelBase
  {
    private string _glossary;

    public GlossaryViewModel(string glossary, string propertyTitle)
    {
      this.Localize("GlossaryTitle", nameof(Title), propertyTitle);
      Glossary = glossary;
    }

    public string Glossary
    {
      get => _glossary;
      set
      {
        if (string.Equals(_glossary, value, StringComparison.Ordinal)) return;
        _glossary = value;
        OnPropertyChanged(nameof(Glossary));
      }
    }
  }
}
