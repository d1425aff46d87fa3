/*
 * Edits a note in a dialog titled from a localized template with the given property title.
 */
#region Using
using System;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
#endregion

namespace iSiMAN5.ViewModels.InventoryItem.Detail
{
  public class NoteEditViewModel : DialogViewModelBase
  {
    public NoteEditViewModel(string note, string propertyTitle)
    {
      this.Localize("EditNoteTitle", nameof(Title), propertyTitle);
      Note = note;
    }

    private string _note;
    public string Note
    {
      get => _note;
      set
      {
        if (string.Equals(_note, value, StringComparison.Ordinal)) return;
        _note = value;
        OnPropertyChanged(nameof(Note));
      }
    }

    /// <summary>
    /// Closes with the current Note as result data, without any check, so a null or empty note is
    /// returned unchanged.
    /// </summary>
    public void Ok()
    {
      Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok, Data = Note });
    }
  }
}
