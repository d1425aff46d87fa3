/*
 * Extends an inspection column's settings with an optional start and end date. Clone is overridden
 * so that the copy is of this derived type and is passed to MapTo with the runtime type.
 */
using CalroNia.Wpf.Extensions;
using System;

namespace iSiMAN5.App.Model.Settings
{
    public class InspectionDateColumnSettings : IsiInspectColumnSettingsBase
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        public override object Clone()
        {
            var clone = new InspectionDateColumnSettings();
            var type = GetType();
            this.MapTo(type, clone, type);

            return clone;
        }
    }
}
