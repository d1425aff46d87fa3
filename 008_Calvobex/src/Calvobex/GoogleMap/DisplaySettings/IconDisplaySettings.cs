/*
 * Holds a marker icon's image path and text colour, with copying from another instance and value
 * equality. The path setter turns null into an empty string, so Equals and GetHashCode can call
 * methods on the path without a null check.
 */
using System;
using System.Windows.Media;

namespace Calvobex.GoogleMap.DisplaySettings
{
    public class IconDisplaySettings : IDisplaySettings
    {
        private string iconImagePath;
        public string IconImagePath
        {
            get
            {
                return iconImagePath;
            }
            set
            {
                iconImagePath = String.IsNullOrEmpty(value) ? "" : value;

            }
        }
        private Color textColor;
        
        public Color TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                textColor = value;
            }
        }
        public IconDisplaySettings()
        {
            IconImagePath = "";
            TextColor = Color.Blue;
        }

        public void CopyFrom(object obj)
        {
            // Any other type, or null, leaves this instance unchanged.
            IconDisplaySettings settings = obj as IconDisplaySettings;
            if (settings == null)
                return;
            this.IconImagePath = settings.IconImagePath;
            this.TextColor = settings.TextColor;
        }
        public override bool Equals(object obj)
        {
            IconDisplaySettings settings = obj as IconDisplaySettings;
            if (settings == null)
                return false;
            // The path comparison is ordinal and case-sensitive, so paths that differ only in
            // letter case count as different settings.
            if (!this.IconImagePath.Equals(settings.IconImagePath))
                return false;

            if (!this.TextColor.Equals(settings.TextColor))
                return false;
            return true;
        }



        public override int GetHashCode()
        {
            return this.IconImagePath.GetHashCode() ^ this.TextColor.GetHashCode();
        }
    }
}
