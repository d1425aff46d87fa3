/*
 * Extension methods that drive a clusterable icon layer through script calls on the layer's Owner.
 * ApplyClusterIconStyle and ApplyIconStyleAt both read the display settings for the entity's
 * current DisplayMode. They open the icon image from disk only to read its width, then pass that
 * width and the icon text to PointResolver to get a label offset and a pixel width.
 * ApplyClusterIconStyle also sends coordinates, one image path per cluster size, the size codes
 * and the layer-wide flags, while ApplyIconStyleAt restyles an existing icon by index. The other
 * methods forward a single index, flag or count, and nothing here keeps a local copy of icon
 * state.
 */
using System;
using System.Drawing;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.Features.Collections;

internal static class ClusterableIconCollectionExtensions
{
    internal static void ApplyClusterIconStyle(this ClusterableIconCollection self, IconDisplayState entity)
    {
        IconDisplaySettings displaySettings = entity.GetSettings(entity.DisplayMode);
        string imagePath = displaySettings.IconImagePath;

        // The enum's values are used as array indexes, so they must run from 0 to n-1 without
        // gaps; for example, a value of 3 among only three members would throw
        // IndexOutOfRangeException.
        Array clusterSizes = Enum.GetValues(typeof(EClusterSize));
        string[] clusterImagePaths = new string[clusterSizes.Length];
        foreach (EClusterSize clusterSize in clusterSizes)
        {
            // Each size's SizeStyles entry is turned into an image path by the script bridge, so
            // SizeStyles needs an entry at every enum value.
            clusterImagePaths[(int)clusterSize] = BridgeBase.ScriptBridge.GetImagePath(self.Layer.SizeStyles[(int)clusterSize]);
        }

        int imageWidth;
        // Image.FromFile throws if the file is missing or is not a valid image. The using block
        // releases the file as soon as the width is read.
        using (Image image = Image.FromFile(imagePath))
        {
            imageWidth = image.Width;
        }

        // The label offset and the pixel width both come from the image width and the text, so
        // changing either moves the label. The returned width is sent as a CSS length, for example
        // 40 becomes "40px".
        Point point = PointResolver.ResolvePoint(imageWidth, entity.Icon.Text, out var width);
        // Arguments are positional: icon data and label styling first, then the cluster image
        // paths and size codes as JSON strings, a constant true, and finally the layer flags.
        self.Layer.Owner.InvokeMember("icon.setOptions", new object[]
            {
                self.Layer.Id,
                entity.Icon.Lat,
                entity.Icon.Lng,
                imagePath,
                point.X,
                point.Y,
                ColorConverter.ToHexString(displaySettings.TextColor),
                PointResolver.LookupKey,
                width + "px",

                entity.Icon.Text,
                entity.Icon.Description,
                JsonHelper.Serialize(clusterImagePaths),
                JsonHelper.Serialize(ClusterSizeTable.SizeCodes),
                true,

                self.Layer.ClusterInspectable,
                self.Layer.ClusterClickable,
                self.Layer.ShowIconDescription,
                self.Layer.IconInspectable,
                self.Layer.IconClickable,
                self.Layer.IconDoubleClickable,
                self.Layer.Visible,
                self.Layer.ZIndex,
                self.Layer.IconDraggable
            });
    }

    /// <summary>
    /// Uses the same image measurement as ApplyClusterIconStyle, but for the icon at index, and
    /// sends no coordinates, cluster data or layer flags.
    /// </summary>
    internal static void ApplyIconStyleAt(this ClusterableIconCollection self, int index, IconDisplayState entity)
    {
        IconDisplaySettings displaySettings = entity.GetSettings(entity.DisplayMode);
        string imagePath = displaySettings.IconImagePath;

        int imageWidth;
        using (Image image = Image.FromFile(imagePath))
        {
            imageWidth = image.Width;
        }

        Point point = PointResolver.ResolvePoint(imageWidth, entity.Icon.Text, out var width);
        self.Layer.Owner.InvokeMember("icon.setOptions", new object[]
            {
                self.Layer.Id,
                index,
                imagePath,
                point.X,
                point.Y,
                ColorConverter.ToHexString(displaySettings.TextColor),
                PointResolver.LookupKey,
                width + "px",
                entity.Icon.Text,
                entity.Icon.Description
            });
    }

    /// <summary>
    /// Like the setters below, this only forwards the index and value to the script member named in
    /// the call.
    /// </summary>
    internal static void SetIconFlag(this ClusterableIconCollection self, int index, bool should)
    {
        self.Layer.Owner.InvokeMember("icon.setFocusableVisible", new object[] { self.Layer.Id, index, should });
    }

    internal static void SetIconToggle(this ClusterableIconCollection self, int index, bool should)
    {
        self.Layer.Owner.InvokeMember("icon.setVisible", new object[] { self.Layer.Id, index, should });
    }

    internal static void SetIconState(this ClusterableIconCollection self, int index, bool should)
    {
        self.Layer.Owner.InvokeMember("icon.drawFocusableVisible", new object[] { self.Layer.Id, index, should });
    }

    internal static void SetIconVisibility(this ClusterableIconCollection self, bool should)
    {
        self.Layer.Owner.InvokeMember("icon.setAllVisible", new object[] { self.Layer.Id, should });
    }

    internal static void RemoveIconAt(this ClusterableIconCollection self, int index)
    {
        // Sends only the layer Id and index to the named script member; no local state is removed
        // here.
        self.Layer.Owner.InvokeMember("icon.drawMultipleZoom", new object[] { self.Layer.Id, index });
    }

    internal static void SetIconOption(this ClusterableIconCollection self, int index, bool should)
    {
        self.Layer.Owner.InvokeMember("icon.setInvisible", new object[] { self.Layer.Id, index, should });
    }

    internal static void SetIconValue(this ClusterableIconCollection self, int index, int count)
    {
        self.Layer.Owner.InvokeMember("icon.setVisibleOrInvisible", new object[] { self.Layer.Id, index, count });
    }

    internal static void SetIconEditable(this ClusterableIconCollection self, int index, bool should)
    {
        self.Layer.Owner.InvokeMember("icon.setClickable", new object[] { self.Layer.Id, index, should });
    }

    internal static void SetIconDraggable(this ClusterableIconCollection self, int index, bool should)
    {
        self.Layer.Owner.InvokeMember("icon.setUnclickable", new object[] { self.Layer.Id, index, should });
    }

    /// <summary>
    /// Only the script receives the new position; the stored icon coordinates are not updated here,
    /// unlike in SetCircleCenter.
    /// </summary>
    internal static void SetIconPosition(this ClusterableIconCollection self, int index, double lat, double lng)
    {
        self.Layer.Owner.InvokeMember("icon.setPosition", new object[] { self.Layer.Id, index, lat, lng });
    }

    internal static void RemoveIconAtIndex(this ClusterableIconCollection self, int index)
    {
        self.Layer.Owner.InvokeMember("icon.drawIndexZoom", new object[] { self.Layer.Id, index });
    }

    internal static void ClearIcons(this ClusterableIconCollection self)
    {
        // Takes no index, so the call applies to the whole layer identified by Id.
        self.Layer.Owner.InvokeMember("icon.drawZoom", new object[] { self.Layer.Id });
    }
}
