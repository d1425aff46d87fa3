/*
 * Represents a care measure: a code, short and long descriptions, an optional cost, flags for the
 * plant kinds it fits, plus favourite and auto-archive flags. The code and short description feed
 * the pick-list label. The four kind flags are turned into InventoryItemTypes values by
 * GetSupportedTypes, and IsFor checks a single type against that list. Each setter returns early
 * on an equal value, so events fire only on real changes.
 */
using iSiMAN5.App.Attributes;
using iSiMAN5.App.Model.Base;
using iSiMAN5.App.Model.Interfaces;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Lookuptables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace iSiMAN5.App.Model.Dto.Lookuptables
{
    public class TechnologyDto : BaseModelDto<Technology>, IComboboxItem
    {
        private string m_Code;
        private string m_ShortDescription;
        private string m_LongDescription;
        /// <summary>
        /// Nullable, so "no cost entered" is kept apart from a cost of zero.
        /// </summary>
        private decimal? m_Cost;
        private bool m_ForTree;
        private bool m_ForTreeGroup;
        private bool m_ForShrub;
        private bool m_ForShrubGroup;
        private bool m_IsFavorite;
        private bool m_AutoArchive;
        public TechnologyDto(Technology modelObject)
            : base(modelObject)
        {
            MapFromModelObject();
        }

        [RequiredLocalized()]
        public string Code
        {
            get => m_Code;
            set
            {
                // Ordinal comparison: a case-only edit of the code still counts as a change.
                if (string.Equals(m_Code, value, StringComparison.Ordinal)) { return; }
                m_Code = value;
                this.OnPropertyChanged("DisplayText");
                this.OnPropertyChanged("CodeText");
                this.OnPropertyChanged();
            }
        }
        [RequiredLocalized()]
        public string ShortDescription
        {
            get => m_ShortDescription;
            set
            {
                // The short description, not the long one, is the description half of the label,
                // so its setter also raises DisplayText and DescriptionText.
                if (string.Equals(m_ShortDescription, value, StringComparison.Ordinal)) { return; }
                m_ShortDescription = value;
                this.OnPropertyChanged("DisplayText");
                this.OnPropertyChanged("DescriptionText");
                this.OnPropertyChanged();
            }
        }
        [RequiredLocalized()]
        public string LongDescription
        {
            get => m_LongDescription;
            set
            {
                // No computed text reads LongDescription, so only its own change is raised.
                if (string.Equals(m_LongDescription, value, StringComparison.Ordinal)) { return; }
                m_LongDescription = value;
                this.OnPropertyChanged();
            }
        }
        public decimal? Cost
        {
            get => m_Cost;
            set
            {
                // Lifted equality on decimal?: null equals null, but null and 0 differ, so
                // clearing a cost of 0 does raise a change.
                if (m_Cost == value) { return; }
                m_Cost = value;
                this.OnPropertyChanged();
            }
        }
        public bool ForTree
        {
            get => m_ForTree;
            set
            {
                if (m_ForTree == value) { return; }
                m_ForTree = value;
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
        public bool AutoArchive
        {
            get => m_AutoArchive;
            set
            {
                if (m_AutoArchive == value) { return; }
                m_AutoArchive = value;
                this.OnPropertyChanged();
            }
        }
        /// <summary>
        /// Code "P1" with ShortDescription "prune" gives "P1 - prune".
        /// </summary>
        public string DisplayText => this.Code + " - " + this.ShortDescription;
        public string CodeText => this.Code;
        public string DescriptionText => this.ShortDescription;
        /// <summary>
        /// The list is rebuilt on every call; with all four flags false it is empty and this
        /// returns false for every type.
        /// </summary>
        public bool IsFor(InventoryItemTypes type) => this.GetSupportedTypes().Contains(type);
        public List<InventoryItemTypes> GetSupportedTypes()
        {
            // Types are added in a fixed order: Tree, TreeGroup, Shrub, ShrubSegment. For example,
            // ForTree and ForShrub set give [Tree, Shrub], so IsFor(TreeGroup) is false.
            var types = new List<InventoryItemTypes>();
            if (this.ForTree) { types.Add(InventoryItemTypes.Tree); }
            if (this.ForTreeGroup) { types.Add(InventoryItemTypes.TreeGroup); }
            if (this.ForShrub) { types.Add(InventoryItemTypes.Shrub); }
            // The shrub group flag maps to InventoryItemTypes.ShrubGroup.
            if (this.ForShrubGroup) { types.Add(InventoryItemTypes.ShrubGroup); }
            return types;
        }
    }
}
