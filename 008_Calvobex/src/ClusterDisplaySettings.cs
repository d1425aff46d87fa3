/*
 * Holds the settings for a cluster icon, a size and a fill color, and can both describe and paint
 * it. The constructor picks Small and takes its color from ClusterSizeTable. Describe turns the
 * current size and color into one string. Draw uses GDI+ to paint a filled disc sized from the
 * table radius, then a set of concentric arc rings whose opacity drops ring by ring.
 */
using System;
using System.Text;
using System.Drawing;
using Calvobex.GoogleMap.DisplaySettings;
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Color = Calvobex.GoogleMap.DisplaySettings.Color;

internal class ClusterDisplaySettings : IDisplaySettings
{
    /// <summary>
    /// Prefix of every string built by Describe.
    /// </summary>
    internal const string DefaultLabel = "Cluster";

    private EClusterSize        SizeAttribute;
    private Color               ColorAttraibute;

    internal EClusterSize ClusterSize
    { get { return (SizeAttribute); } set { SizeAttribute = value; } }
    internal Color FillColor
    { get { return (ColorAttraibute); } set { ColorAttraibute = value; } }

    internal ClusterDisplaySettings()
    {
        ClusterSize = EClusterSize.Small;
        // The color tracks the size only here; setting ClusterSize later leaves FillColor as it
        // was.
        FillColor = ClusterSizeTable.GetColor(ClusterSize);
    }

    public virtual void CopyFrom (Object obj)
    {
        ClusterDisplaySettings style = obj as ClusterDisplaySettings;
        if (style == null) return;
        this.ClusterSize = style.ClusterSize;
        this.FillColor = style.FillColor;
    }

    public override bool Equals(Object obj)
    {
        ClusterDisplaySettings style = obj as ClusterDisplaySettings;
        if (style == null) return (false);
        if (this.ClusterSize != style.ClusterSize) return (false);
        if (!this.FillColor.Equals(style.FillColor)) return (false);
        return (true);
    }

    public override int GetHashCode()
    {
        return (ClusterSize.GetHashCode() ^ FillColor.GetHashCode());
    }

    /// <summary>
    /// Joins label, numeric size text and color hex with no separator. For a size whose enum value
    /// is 2, the result is "Cluster2" followed by the hex of FillColor.
    /// </summary>
    internal String Describe()
    {
        StringBuilder resultHashAttribute = new StringBuilder();
        resultHashAttribute.Append(DefaultLabel);
        resultHashAttribute.Append(ClusterSize.ToText());
        resultHashAttribute.Append(FillColor.ToHtmlHex());
        return (resultHashAttribute.ToString());
    }

    /// <summary>
    /// The outer radius comes from ClusterSizeTable by the size's enum value. Center, ring step and
    /// pen width are that radius divided by ResourceTable doubles 19, 20 and 10.
    /// </summary>
    internal void Draw(Graphics g)
    {
        Double outer = ClusterSizeTable.GetScale(this.ClusterSize);
        Double center = (outer / ResourceTable.GetDouble(19));
        using (SolidBrush outerColor = new SolidBrush(Color.ConvertToDrawingColor(FillColor)))
        {
            // The disc is drawn before the loop, so the rings paint over it.
            g.FillEllipse(outerColor, (Single)center, (Single)center, (Single)(center * ResourceTable.GetDouble(2)), (Single)(center * ResourceTable.GetDouble(2)));
        }

        Double ringStep = (outer / ResourceTable.GetDouble(20));
        Double penWidth = (outer / ResourceTable.GetDouble(10));
        Double ringRadius = ResourceTable.GetDouble(1);
        // Each pass subtracts ResourceTable int 24 before drawing, so even the first ring uses a
        // reduced opacity rather than the starting value.
        Byte opacity = (Byte)ResourceTable.GetInt(231);
        Int32 i = 0;
        // Runs ResourceTable int 2 times. ringRadius grows by ringStep each pass, so every ring is
        // wider than the one before.
        for (i = 0; i < ResourceTable.GetInt(2); i++)
        {
            ringRadius += ringStep;
            opacity = (Byte)(opacity - ResourceTable.GetInt(24));
            using (SolidBrush innerBrush = new SolidBrush(Color.ConvertToDrawingColor(Color.From(opacity, FillColor))))
            using (Pen pen = new Pen(innerBrush, (Single)penWidth))
            {
                // The three arcs share pen and bounds and differ only in start angle (floats 3, 5
                // and 6), all with sweep float 4.
                g.DrawArc(pen,
                    (Single)(center - ringRadius),
                    (Single)(center - ringRadius),
                    (Single)((center + ringRadius) * ResourceTable.GetDouble(2)),
                    (Single)((center + ringRadius) * ResourceTable.GetDouble(2)),
                    ResourceTable.GetFloat(3),
                    ResourceTable.GetFloat(4));
                g.DrawArc(pen,
                    (Single)(center - ringRadius),
                    (Single)(center - ringRadius),
                    (Single)((center + ringRadius) * ResourceTable.GetDouble(2)),
                    (Single)((center + ringRadius) * ResourceTable.GetDouble(2)),
                    ResourceTable.GetFloat(5),
                    ResourceTable.GetFloat(4));
                g.DrawArc(pen,
                    (Single)(center - ringRadius),
                    (Single)(center - ringRadius),
                    (Single)((center + ringRadius) * ResourceTable.GetDouble(2)),
                    (Single)((center + ringRadius) * ResourceTable.GetDouble(2)),
                    ResourceTable.GetFloat(6),
                    ResourceTable.GetFloat(4));
            }
        }
    }
}
