/*
 * Renames project levels in bulk. Ok loads either every level of the project or only the selected
 * ones and passes each name through SearchAndReplace. It records every changed name as an old/new
 * pair and lists these pairs in a confirmation dialog. Only a Yes answer saves the renamed
 * entities through the same repository. SearchInIndex picks the scope, and SearchModeIndex picks
 * where the search text must sit in the name. Any exception is logged and shown in an error
 * dialog.
 */
using iSiMAN5.App;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Repositories;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace iSiMAN5.ViewModels.Level
{
    /// <summary>
    ///     Hladanie a nahradavanie pre úrovne projektu
    /// </summary>
    internal class SearchReplaceViewModel : DialogViewModelBase
    {
        private readonly Guid _projectGuid;
        /// <summary>
        /// Guids of the levels the user marked. This may be null, and then scope 1 loads no levels
        /// at all.
        /// </summary>
        private readonly List<Guid> _selectedLevels;
        private string _searchText;
        private string _replaceText;
        /// <summary>
        /// Only the value 1 limits the search to the selected levels. Any other value searches the
        /// whole project.
        /// </summary>
        private int _searchInIndex;
        /// <summary>
        /// Values other than 0, 1 and 2 leave every name unchanged, because SearchAndReplace then
        /// returns the name as it came in.
        /// </summary>
        private int _searchModeIndex;

        public SearchReplaceViewModel(IDatabase database, Guid projectGuid, List<Guid> selectedLevels) : 
            base(database)
        {
            Title = LocalizationHelper.GetLocalized("SearchReplaceTitle");

            _projectGuid = projectGuid;
            _selectedLevels = selectedLevels;
        }

        /// <summary>
        ///     Text na vyhladanie
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        /// <summary>
        ///     Nahradzajuci text
        /// </summary>
        public string ReplaceText
        {
            get
            {
                return _replaceText;
            }
            set
            {
                if (string.Equals(_replaceText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _replaceText = value;
                OnPropertyChanged("ReplaceText");
            }
        }

        /// <summary>
        ///     Existujú označené úrovne
        /// </summary>
        public bool HasSelectedLevels
        {
            // False both for a null list and for an empty one.
            get { return _selectedLevels != null && _selectedLevels.Count > 0; }
        }

        /// <summary>
        ///     Index prvku v combo boxe popisujuceho hľadanie v uzloch
        ///     0 - vsetky URoviňe v projekte, 1 - Iba oznacene
        /// </summary>
        public int SearchInIndex
        {
            get { return _searchInIndex; }
            set
            {
                if (_searchInIndex == value)
                {
                    return;
                }
                _searchInIndex = value;
                OnPropertyChanged("SearchInIndex");
            }
        }

        /// <summary>
        ///     Index prvku v combo boxe popisujuceho mod hľadania
        ///     0 - Na začiatku riadku, 1 - Na konci riadku, 2 – Kdekoľvek
        /// </summary>
        public int SearchModeIndex
        {
            get { return _searchModeIndex; }
            set
            {
                if (_searchModeIndex == value)
                {
                    return;
                }
                _searchModeIndex = value;
                OnPropertyChanged("SearchModeIndex");
            }
        }


        /// <summary>
        ///     Vyhladanie a nahradenie
        /// </summary>
        public async void Ok()
        {
            try
            {
                // One repository loads the levels, tracks their renamed names and saves them. It
                // has to stay open until the user has confirmed.
                using (IRepository repo = Database.GetRepository())
                {
                    ProgressDialogController pd = await ShowProgressDialog(title: null, description: LocalizationHelper.GetLocalized("Messages.Processing"));

                    // Each entry holds the old name and the new name. The list is used only to
                    // build the confirmation message and its count.
                    List<ValueTuple<string, string>> log = new List<ValueTuple<string, string>>();

                    List<Data.Models.Level> levels = new List<Data.Models.Level>();

                    //query
                    await Task.Run(async () =>
                    {
                        // With scope 1 and a null selection, levels stays empty and the user is
                        // told that nothing was found.
                        if (SearchInIndex == 1)
                        {
                            if (_selectedLevels != null)
                            {
                                // Entity Framework turns _selectedLevels.Contains into an IN list,
                                // so only the marked levels of this project come back.
                                levels = await repo.GetQueryable<Data.Models.Level>().Where(x => x.LevelSettings.ProjectSettingsGuid == _projectGuid && _selectedLevels.Contains(x.Guid)).ToListAsync();
                            }
                        }
                        else
                        {
                            levels = await repo.GetQueryable<Data.Models.Level>().Where(x => x.LevelSettings.ProjectSettingsGuid == _projectGuid).ToListAsync();
                        }
                    });

                    //vyhladanie
                    foreach (Data.Models.Level level in levels)
                    {
                        string name = level.Name;
                        string newName = SearchAndReplace(name);
                        // Only real changes are assigned and logged, so the count in the message
                        // equals the number of renamed levels.
                        if (name != newName)
                        {
                            // The change exists in memory only. Nothing reaches the database until
                            // SaveAsync runs.
                            level.Name = newName;
                            log.Add(new ValueTuple<string, string>(name, newName));
                        }
                    }

                    // The progress dialog is closed before the confirmation or info dialog opens.
                    pd.CloseDialog();

                    if (log.Count > 0)
                    {
                        // For example, two renamed levels give a header with count "2", a blank
                        // line, and then lines such as "A1 -> B1".
                        string message = LocalizationHelper.GetLocalized("Messages.ReplaceMatchesFound", log.Count.ToString()) + Environment.NewLine + Environment.NewLine;

                        message += string.Join(Environment.NewLine, log.Select(x => x.Item1 + " -> " + x.Item2));
                        DialogResult result = await ShowConfirmDialog(title: LocalizationHelper.GetLocalized("Messages.Question"), message: message);
                        // Any answer other than Yes leaves this dialog open and never calls
                        // SaveAsync.
                        if (result.Type == DialogResultType.Yes)
                        {
                            pd = await ShowProgressDialog(title: null, description: LocalizationHelper.GetLocalized("Messages.Processing"));

                            //save
                            await Task.Run(async () =>
                            {
                                await repo.SaveAsync();
                            });

                            pd.CloseDialog();
                            // The dialog closes with Ok only after the save has finished.
                            Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok });
                        }
                    }
                    else
                    {
                        await ShowInfoDialog(LocalizationHelper.GetLocalized("Messages.ReplaceNothingFound"));
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Hľadanie a nahradenie
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string SearchAndReplace(string name)
        {
            // A null name is returned as it is and never counts as a change.
            if (name == null)
            {
                return name;
            }

            // For example, with an empty SearchText and ReplaceText "X", the name "A1" becomes
            // "XA1", so every level gets the prefix.
            if(SearchModeIndex == 0) //Na začiatku riadku
            {
                if (string.IsNullOrEmpty(SearchText))
                {
                    name = ReplaceText + name;                   
                }
                else if(name.StartsWith(SearchText))
                {
                    name = name.ReplaceFirst(SearchText, ReplaceText);
                }                
            }
            else if(SearchModeIndex == 1) //Na konci riadku
            {
                // With an empty SearchText the ReplaceText is appended. For example, "A1" with "X"
                // becomes "A1X".
                if (string.IsNullOrEmpty(SearchText))
                {
                    name = name + ReplaceText;
                }
                else if (name.EndsWith(SearchText))
                {
                    name = name.ReplaceLast(SearchText, ReplaceText);
                }
            }
            else if(SearchModeIndex == 2) //Kdekoľvek
            {
                // An empty SearchText changes nothing here, because String.Replace throws on an
                // empty old value.
                if(!string.IsNullOrEmpty(SearchText))
                {
                    // Every occurrence is replaced, case-sensitive. For example, "A-1-B" with "-"
                    // replaced by "_" becomes "A_1_B".
                    return name.Replace(SearchText, ReplaceText);
                }
            }

            return name;
        }
    }
}
