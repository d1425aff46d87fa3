/*
 * Settings of a legacy icon pin; it adds no fields and only supplies its fixed name, so all
 * behaviour comes from FixedSizePinDisplaySettings.
 */
using System.Xml.Serialization;

using Calvobex.GoogleMap.Features.Markers.Legacy;

namespace Calvobex.GoogleMap.DisplaySettings.Markers.Legacy
{
    public class IconPinDisplaySettings : FixedSizePinDisplaySettings
    {
        #region cotr and dtor

        public IconPinDisplaySettings()
            : base("圖示") {
        }

        #endregion
    }
}
