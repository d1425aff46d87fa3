/*
 * Represents a plant species with a botanical and a localized name, flags for the plant kinds it
 * fits, and conifer and favourite flags. The shown name switches between the two names according
 * to the BotanicalNames flag on Program.Settings, which the entry watches for changes. Both name
 * setters raise every computed text, because either name can be the visible one depending on that
 * setting. ToString returns the same chosen name.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models.Lookuptables;
using System.ComponentModel;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class PlantSpeciesDto : BaseModelDto<PlantSpecies>, IComboboxItem
    {
        private string m_BotanicalName;
        private string m_LocalizedName;
        private bool m_ForTree;
        private bool m_ForTreeGroup;
        private bool m_ForShrub;
        private bool m_ForShrubGroup;
        private bool m_IsConifer;
        private bool m_IsFavorite;

        public PlantSpeciesDto(PlantSpecies species)
            : base(species)
        {
            this.MapFromModelObject();
            // PropertyChangedEventManager is a WPF weak event manager, so the settings object does
            // not keep this entry alive through the subscription. The subscription starts after
            // mapping, so only later changes to Settings reach the handler.
            PropertyChangedEventManager.AddHandler(Program.Settings, this.Settings_PropertyChanged, string.Empty);
        }

        [RequiredLocalized()]
        public string BotanicalName
        {
            get => m_BotanicalName;
            set
            {
                if (string.Equals(m_BotanicalName, value, System.StringComparison.Ordinal)) { return; }
                m_BotanicalName = value;
                // Raised even when the localized name is the one being shown, because a later
                // switch of the setting would show this value.
                this.OnPropertyChanged("DisplayText");
                this.OnPropertyChanged("CodeText");
                this.OnPropertyChanged("DescriptionText");
                this.OnPropertyChanged();
            }
        }
        [RequiredLocalized()]
        public string LocalizedName
        {
            get => m_LocalizedName;
            set
            {
                if (string.Equals(m_LocalizedName, value, System.StringComparison.Ordinal)) { return; }
                m_LocalizedName = value;
                this.OnPropertyChanged("DisplayText");
                this.OnPropertyChanged("CodeText");
                this.OnPropertyChanged("DescriptionText");
                this.OnPropertyChanged();
            }
        }
        /// <summary>
        /// Reads the setting on every call, so BotanicalNames true shows BotanicalName and false
        /// shows LocalizedName, with no cached value.
        /// </summary>
        public string DisplayText => Program.Settings.BotanicalNames ? this.BotanicalName : this.LocalizedName;
        public string CodeText => this.DisplayText;
        public string DescriptionText => this.DisplayText;
        public bool ForTree
        {
            get => m_ForTree;
            set
            {
                if (m_ForTree == value) { return; }
                m_ForTree = value;
                // The kind and conifer flags feed no computed text, so only their own change is
                // raised.
                this.OnPropertyChanged();
            }
        }
        public bool ForTreeGroup
        {
            get => m_ForTreeGroup;
            set
            {
                if (m_ForTreeGroup == value) { return; }
                m_ForTreeGroup = value;
                this.OnPropertyChanged();
            }
        }
        public bool ForShrub
        {
            get => m_ForShrub;
            set
            {
                if (m_ForShrub == value) { return; }
                m_ForShrub = value;
                this.OnPropertyChanged();
            }
        }
        public bool ForShrubGroup
        {
            get => m_ForShrubGroup;
            set
            {
                if (m_ForShrubGroup == value) { return; }
                m_ForShrubGroup = value;
                this.OnPropertyChanged();
            }
        }
        public bool IsConifer
        {
            get => m_IsConifer;
            set
            {
                if (m_IsConifer == value) { return; }
                m_IsConifer = value;
                this.OnPropertyChanged();
            }
        }
        public bool IsFavorite
        {
            get => m_IsFavorite;
            set
            {
                if (m_IsFavorite == value) { return; }
                m_IsFavorite = value;
                this.OnPropertyChanged();
            }
        }
        /// <summary>
        /// Lets controls and code that fall back to ToString show the same name as the label.
        /// </summary>
        public override string ToString() => this.DisplayText;
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other settings changes are ignored; only a change to BotanicalNames can alter the
            // chosen name.
            if(e.PropertyName != "BotanicalNames") { return; }
            this.OnPropertyChanged("DisplayText");
            this.OnPropertyChanged("CodeText");
            this.OnPropertyChanged("DescriptionText");
        }
    }
}
