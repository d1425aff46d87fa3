/*
 * Edits the value of one user-defined field of a level, as a child of LevelEditGeneralViewModel.
 * In ValuesFromList mode the value can only be picked from Items, and a PropertyChanged handler
 * keeps Text equal to SelectedItem. Other modes allow free Text. Load fills Items and the current
 * value from a level. Update writes the value into the level's UdfData, and in
 * FixedAndValuesFromList mode it also adds new values to the field's option list. Nothing is saved
 * here; the changes stay on the entity objects passed in.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace iSiMAN5.ViewModels.Level
{
    /// <summary>
    ///     Užívaťelská premenná pre úrovne
    /// </summary>
    internal class LevelUdfViewModel : ViewModelBase, IChild<LevelEditGeneralViewModel>
    {
        /// <summary>
        /// Update replaces this with the matching settings object from the level's own
        /// LevelSettings, so new options go to that object.
        /// </summary>
        private LevelUdfSettings _udfSettings; //pre uchovavanie pre update. V prípade vytvárania novej definície je aj tak null.

        public LevelUdfViewModel(LevelEditGeneralViewModel parent, LevelUdfSettings udfSettings)
        {
            Parent = parent;
            _udfSettings = udfSettings;
            Title = _udfSettings.Name;

            // Only ValuesFromList forbids free text. Every other mode allows a custom value.
            AllowCustomValue = _udfSettings.Mode != LevelUdfSettings.UdfSettingsModes.ChooseFromOptions; //POZOR

            //PropertyChanged handler pre zmenu hodnoty explicitne pouzit iba pri Text a SelectedItem lebo by to pocas update rekurzivne volalo db
            PropertyChanged += (o, e) =>
            {
                if(e.PropertyName == nameof(Text))
                {
                    // In list-only mode a typed Text is set back to SelectedItem. That raises Text
                    // again, but the values are now equal, so it stops.
                    if(!AllowCustomValue && Text != SelectedItem)
                    {
                        Text = SelectedItem;
                    }
                } 
                else if(e.PropertyName == nameof(SelectedItem))
                {
                    if (!AllowCustomValue)
                    {
                        // Selecting an item copies it into Text, so Text always shows the
                        // selection when free text is not allowed.
                        Text = SelectedItem;
                    }
                }
            };
        }

        private string _title;
        /// <summary>
        ///     Title
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(Title, value))
                {
                    return;
                }
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        private LevelEditGeneralViewModel _parent;
        /// <summary>
        ///     Rodič
        /// </summary>
        public LevelEditGeneralViewModel Parent
        {
            get { return _parent; }
            private set
            {
                if (Equals(_parent, value))
                {
                    return;
                }
                _parent = value;
                OnPropertyChanged("Parent");
            }
        }

        private string _text;
        /// <summary>
        ///     Hodánota premennej v textvoch
        /// </summary>
        [Validate]
        public string Text
        {
            get { return _text; }
            set
            {
                if (string.Equals(_text, value))
                {
                    return;
                }
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        private List<string> _items;
        /// <summary>
        ///     Možné položky uzla
        /// </summary>
        public List<string> Items
        {
            get { return _items; }
            // Only Load fills the options.
            private set
            {
                if (Equals(Items, value))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        private bool _allowCustomValue;
        /// <summary>
        ///     Povoliť vlatný text
        /// </summary>
        public bool AllowCustomValue
        {
            get { return _allowCustomValue; }
            private set
            {
                if (_allowCustomValue == value)
                {
                    return;
                }
                _allowCustomValue = value;
                OnPropertyChanged("AllowCustomValue");
            }
        }

        private string _selectedItem;
        /// <summary>
        ///     Vybraná položka
        /// </summary>
        public string SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (string.Equals(_selectedItem, value))
                {
                    return;
                }
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }


        /// <summary>
        ///     Načítaj hodnotu z UDF
        /// </summary>
        /// <param name="level"></param>
        public void Load(Data.Models.Level level)
        {
            // The options are sorted alphabetically with the default string comparer.
            Items = _udfSettings.UdfOptions.Select(x => x.Value).OrderBy(x => x).ToList();

            //Získanie premennej v property level.UdfData
            LevelUdfData found = level.UdfData.Where(x => x.UdfSettingsGuid == _udfSettings.Guid).FirstOrDefault();
            // With no stored value, Text and SelectedItem keep their current values and are not
            // cleared. In list-only mode, setting SelectedItem also sets Text through the handler.
            if (found != null)
            {
                if(AllowCustomValue)
                {
                    Text = found.Value;
                } 
                else
                {
                    SelectedItem = found.Value;
                }            
            }
        }


        /// <summary>
        ///     Update hodnoty z UDF
        /// </summary>
        /// <param name="level"></param>
        public void Update(Data.Models.Level level)
        {
            //Load
            string newVal = Text; //AllowCustomValue = true
            // In list-only mode the value comes from SelectedItem, otherwise from the free Text.
            if (!AllowCustomValue)
            {
                newVal = SelectedItem;
            }

            LevelUdfData found = level.UdfData.Where(x => x.UdfSettingsGuid == _udfSettings.Guid).FirstOrDefault(); //najdi premennu
            //Kontrola či existuje definičná užívateľská premenná
            LevelUdfSettings levelUdfSettings = level.LevelSettings.UdfSettings.Where(x => x.Guid == _udfSettings.Guid).FirstOrDefault(); //definičná užívateľská premenná
            // If the level's settings no longer hold this definition, only a warning is logged and
            // the level is left unchanged.
            if(levelUdfSettings == null)
            {
                Log.Warn("UDF settings was not found.");
                return;
            }
            _udfSettings = levelUdfSettings;

            //DB
            if (found != null && found.Value != newVal) //udf premenna uz existuje - zmena
            {
                // An existing row is overwritten even with an empty value. For example, "A"
                // changed to "" stores "", and the row is never removed.
                found.Value = newVal;
            }
            else if(found == null && !string.IsNullOrEmpty(newVal)) //udf premenna neexistuje - pridanie novej
            {
                // A new row is created only for a non-empty value, so clearing a field that has no
                // row adds nothing.
                level.UdfData.Add(new LevelUdfData { LevelGuid = level.Guid, UdfSettingsGuid = _udfSettings.Guid, Value = newVal });
            }

            //ak je v ponuke z databazy, tak prida do definícii
            if (_udfSettings.Mode == LevelUdfSettings.UdfSettingsModes.OptionOrAddCustom) //fixna a budú z možností definícií
            {
                //ak je text a nenachadza sa v definiciach, tak ho pridame
                if(!string.IsNullOrEmpty(newVal) && _udfSettings.UdfOptions.Where(x => x.Value == newVal).Count() == 0)
                {
                    // For example, with options "A" and "B" and a new value "C", the option "C" is
                    // added, and Items lists it from the next Load onward.
                    _udfSettings.UdfOptions.Add(new UdfOption { UdfSettingsGuid = _udfSettings.Guid, Value = newVal});
                }
            }
        }
    }
}
