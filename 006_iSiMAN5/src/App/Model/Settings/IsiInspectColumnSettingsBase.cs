using CalroNia.Wpf.Extensions;
using System;

namespace iSiMAN5.App.Model.Settings
{
    public class IsiInspectColumnSettingsBase : ICloneable
    {
        public IsiInspectColumnSettingsBase()
        { }

        public string MappingName { get; set; }
        public bool IsHidden { get; set; }

        public virtual object Clone()
        {
            var clone = new IsiInspectColumnSettingsBase();
            var type = GetType();
            this.MapTo(type, clone, type);
            return clone;
        }
    }
}
