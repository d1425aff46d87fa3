/*
 * Gives KmlLayerOptions validation, copying and cloning. It also lets a KmlLayer push its options
 * to, or fetch its metadata from, the map script through its collection's Map. CloneOptions goes
 * through the KmlLayerOptions copy constructor, which in turn calls CopyOptionsFrom.
 */
using Calvobex.GoogleMap.Kml;
using Calvobex.GoogleMap.Kml.Data;
using System;

// ReSharper disable once CheckNamespace
internal static class KmlLayerExtensions
{
    #region ValidateOptions

    internal static void ValidateOptions(this KmlLayerOptions thisOptions)
    {
        if(thisOptions.ZIndex < 0) throw new Exception("The value of ZIndex property of KmlLayerOptions object must be greater than or equal to zero.");
    }

    /// <summary>
    /// Returns true when ZIndex is zero or more, which is exactly when ValidateOptions does not
    /// throw; for example, a ZIndex of -1 gives false.
    /// </summary>
    internal static bool HasNegativeZIndex(this KmlLayerOptions thisOptions)
    {
        return thisOptions.ZIndex >= 0;
    }

    #endregion

    #region CopyOptionsFrom

    internal static void CopyOptionsFrom(this KmlLayerOptions thisOptions, KmlLayerOptions other)
    {
        // A null source leaves every current value unchanged.
        if(other == null) return;

        thisOptions.Clickable = other.Clickable;
        thisOptions.PreserveViewport = other.PreserveViewport;
        thisOptions.ScreenOverlays = other.ScreenOverlays;
        thisOptions.ZIndex = other.ZIndex;
    }

    #endregion

    #region CloneOptions

    internal static KmlLayerOptions CloneOptions(this KmlLayerOptions thisOptions)
    {
        // Returns a separate instance, so changes to the clone do not touch this one, and a null
        // receiver yields the defaults.
        return new KmlLayerOptions(thisOptions);
    }

    #endregion

    #region SyncLayerOptions

    internal static void SyncLayerOptions(this KmlLayer thisLayer)
    {
        // The argument order of layer id, Clickable, PreserveViewport, ScreenOverlays and ZIndex
        // matches the option order used by the addLayer calls.
        thisLayer.Collection.Map.InvokeMember("setLayerOptions", new object[] { thisLayer.LayerId
                                                , thisLayer.Options.Clickable
                                                , thisLayer.Options.PreserveViewport
                                                , thisLayer.Options.ScreenOverlays
                                                , thisLayer.Options.ZIndex });
    }

    #endregion

    #region GetLayerMetadata

    internal static KmlLayerMetadata GetLayerMetadata(this KmlLayer thisLayer)
    {
        // Casts the script result to string, then parses it as JSON into a new metadata object.
        return JsonHelper.Deserialize<KmlLayerMetadata>((string)thisLayer.Collection.Map.InvokeMember("getLayerMetadata", new object[] { thisLayer.LayerId }));
    }

    #endregion
}
