/*
 * Defines a project-wide user-defined field whose values are stored per inventory item, with a
 * Code and the four flags ForTree, ForTreeGroup, ForShrub and ForShrubGroup. On delete the base
 * step removes the options, then every InventoryItemUdfData value is deleted with ParentRemoved.
 * Clone returns a new settings object with the same name, mode, state, code, flags and copied
 * options.
 */
using iSiMAN5.Data.Models.Base;
using iSiMAN5.Data.Repositories;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace iSiMAN5.Data.Models
{
    public class ProjectUdfSettings : UdfSettings
    {
        public ProjectUdfSettings()
        {
            UdfData = new HashSet<InventoryItemUdfData>();
        }

        [Required]
        public Guid ProjectSettingsGuid { get; set; }

        public virtual ProjectSettings ProjectSettings { get; set; }
        public virtual ICollection<InventoryItemUdfData> UdfData { get; set; }

        // Extra stuff from map info like for tree

        public string Code { get; set; }
        public bool ForTree { get; set; }
        public bool ForTreeGroup { get; set; }
        public bool ForShrub { get; set; }
        public bool ForShrubGroup { get; set; }

        // Stuff that is always the same

        internal override void BeforeDelete(IRepository repository, RecordStates state)
        {
            // The base call must run first so the options are removed before the values are queued
            // for deletion.
            base.BeforeDelete(repository, state);
            repository.Delete<InventoryItemUdfData>(UdfData, RecordStates.ParentRemoved);
        }


        public ProjectUdfSettings Clone()
        {
            // ProjectSettingsGuid and the value rows are not copied, so the clone belongs to no
            // project and holds no data until the caller attaches it.
            var clone = new ProjectUdfSettings
            {
                Name = Name,
                Mode = Mode,
                RecordState = RecordState,
                Code = Code,
                ForTree = ForTree,
                ForTreeGroup = ForTreeGroup,
                ForShrub = ForShrub,
                ForShrubGroup = ForShrubGroup
            };
            foreach (var o in UdfOptions)
            {
                var oClone = o.Clone();
                // Each option clone is keyed to clone.Guid as it stands at this point and is also
                // added to the clone's set, so the key and the navigation agree.
                oClone.UdfSettingsGuid = clone.Guid;
                clone.UdfOptions.Add(oClone);
            }
            return clone;
        }
    }
}
