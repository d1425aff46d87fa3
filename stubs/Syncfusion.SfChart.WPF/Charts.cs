// Stand-in for Syncfusion.SfChart.WPF (package not served: paid licence). Plain stand-in: the chart
// controls hold their series, legend and behaviours with the properties the app binds, and draw nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Charts")]

namespace Syncfusion.UI.Xaml.Charts
{
    public enum ChartColorPalette
    {
        None, Metro, AutumnBrights, FloraHues, Pineapple, TomotoSpectrum, RedChrome, PurpleChrome, BlueChrome,
        GreenChrome, Elite, LightCandy, SandyBeach, Custom
    }

    public enum ChartDock { Left, Top, Right, Bottom, Floating }
    public enum ChartOrientation { Default, Horizontal, Vertical }
    public enum AxisElementPosition { Inside, Outside }
    public enum LabelContent { YValue, XValue, Percentage, DateTime, LabelContentPath, YofTot }
    public enum AdornmentsLabelPosition { Default, Auto, Inner, Outer, Center }

    public class ChartColorModel : DependencyObject
    {
        public List<Brush> CustomBrushes { get; set; } = new List<Brush>();
        public ChartColorPalette Palette { get; set; }

        /// <summary>Ten brushes per palette, spread round the colour wheel from a hue of the palette's own.</summary>
        public List<Brush> GetBrushes(ChartColorPalette palette)
        {
            // For palettes other than Custom, the start hue is the palette's enum value times 27
            // degrees (Metro is 1, so it starts at 27), and each later brush is 36 degrees further
            // round. Every channel falls between 64 and 224. Syncfusion's palettes are fixed sets
            // of chosen colours, so these brushes will not match them.
            if (palette == ChartColorPalette.Custom) return CustomBrushes;
            var brushes = new List<Brush>();
            double start = (int)palette * 27.0;
            for (int i = 0; i < 10; i++)
                brushes.Add(new SolidColorBrush(FromHue((start + i * 36.0) % 360.0)));
            return brushes;
        }

        static Color FromHue(double hue)
        {
            double x = 1 - Math.Abs(hue / 60.0 % 2 - 1);
            double r = 0, g = 0, b = 0;
            switch ((int)(hue / 60))
            {
                case 0: r = 1; g = x; break;
                case 1: r = x; g = 1; break;
                case 2: g = 1; b = x; break;
                case 3: g = x; b = 1; break;
                case 4: r = x; b = 1; break;
                default: r = 1; b = x; break;
            }
            byte C(double v) => (byte)(64 + v * 160);
            return Color.FromRgb(C(r), C(g), C(b));
        }
    }

    public abstract class ChartSeriesBase : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = Register<object>(nameof(ItemsSource));
        public static readonly DependencyProperty XBindingPathProperty = Register<string>(nameof(XBindingPath));
        public static readonly DependencyProperty PaletteProperty = Register<ChartColorPalette>(nameof(Palette));
        public static readonly DependencyProperty ColorModelProperty = Register<ChartColorModel>(nameof(ColorModel));
        public static readonly DependencyProperty LabelProperty = Register<string>(nameof(Label));
        public static readonly DependencyProperty EnableAnimationProperty = Register<bool>(nameof(EnableAnimation));
        public static readonly DependencyProperty ShowTooltipProperty = Register<bool>(nameof(ShowTooltip));

        /// <summary>
        /// The properties are registered with no metadata or change callbacks, so setting
        /// ItemsSource or XBindingPath causes nothing here. Syncfusion's series regenerate their
        /// points when these change.
        /// </summary>
        internal static DependencyProperty Register<T>(string name) => DependencyProperty.Register(name, typeof(T), typeof(ChartSeriesBase));

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string XBindingPath { get => (string)GetValue(XBindingPathProperty); set => SetValue(XBindingPathProperty, value); }
        public ChartColorPalette Palette { get => (ChartColorPalette)GetValue(PaletteProperty); set => SetValue(PaletteProperty, value); }
        public ChartColorModel ColorModel { get => (ChartColorModel)GetValue(ColorModelProperty); set => SetValue(ColorModelProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public bool EnableAnimation { get => (bool)GetValue(EnableAnimationProperty); set => SetValue(EnableAnimationProperty, value); }
        public bool ShowTooltip { get => (bool)GetValue(ShowTooltipProperty); set => SetValue(ShowTooltipProperty, value); }
    }

    public abstract class ChartAdornmentInfoBase : Control
    {
        public static readonly DependencyProperty ShowLabelProperty =
            DependencyProperty.Register(nameof(ShowLabel), typeof(bool), typeof(ChartAdornmentInfoBase));

        public bool ShowLabel { get => (bool)GetValue(ShowLabelProperty); set => SetValue(ShowLabelProperty, value); }
        public LabelContent SegmentLabelContent { get; set; }
        public AdornmentsLabelPosition LabelPosition { get; set; }
        public bool UseSeriesPalette { get; set; }
    }

    public class ChartAdornmentInfo : ChartAdornmentInfoBase { }
    public class ChartAdornmentInfo3D : ChartAdornmentInfoBase { }

    // 2D series
    public abstract class ChartSeries : ChartSeriesBase { }

    public abstract class AdornmentSeries : ChartSeries
    {
        public ChartAdornmentInfo AdornmentsInfo { get; set; }
    }

    public abstract class XyDataSeries : AdornmentSeries
    {
        public string YBindingPath { get; set; }
    }

    public class AreaSeries : XyDataSeries { }
    public class BarSeries : XyDataSeries { }
    public class ColumnSeries : XyDataSeries { }
    public class LineSeries : XyDataSeries { }
    public class ScatterSeries : XyDataSeries { }
    public class SplineAreaSeries : XyDataSeries { }
    public class SplineSeries : XyDataSeries { }
    public class StepLineSeries : XyDataSeries { }

    public abstract class AccumulationSeriesBase : AdornmentSeries
    {
        public string YBindingPath { get; set; }
    }

    public abstract class CircularSeriesBase : AccumulationSeriesBase
    {
        public bool EnableSmartLabels { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; } = 360;
    }

    public class PieSeries : CircularSeriesBase { }
    public class DoughnutSeries : CircularSeriesBase { }
    public class FunnelSeries : AccumulationSeriesBase { }
    public class PyramidSeries : AccumulationSeriesBase { }

    // 3D series
    public abstract class ChartSeries3D : ChartSeriesBase
    {
        public ChartAdornmentInfo3D AdornmentsInfo { get; set; }
    }

    public abstract class XyDataSeries3D : ChartSeries3D
    {
        public string YBindingPath { get; set; }
    }

    public class AreaSeries3D : XyDataSeries3D { }
    public class BarSeries3D : XyDataSeries3D { }
    public class ColumnSeries3D : XyDataSeries3D { }
    public class LineSeries3D : XyDataSeries3D { }
    public class ScatterSeries3D : XyDataSeries3D { }

    public abstract class CircularSeriesBase3D : ChartSeries3D
    {
        public string YBindingPath { get; set; }
        public bool EnableSmartLabels { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; } = 360;
    }

    public class PieSeries3D : CircularSeriesBase3D { }
    public class DoughnutSeries3D : CircularSeriesBase3D { }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries> { }
    public class ChartSeries3DCollection : ObservableCollection<ChartSeries3D> { }

    public abstract class ChartBehavior : DependencyObject { }
    public class ChartTrackBallBehavior : ChartBehavior { }
    public class ChartCrossHairBehavior : ChartBehavior { }
    public class ChartBehaviorsCollection : ObservableCollection<ChartBehavior> { }

    public class ChartLegend : ContentControl
    {
        public static readonly DependencyProperty DockPositionProperty =
            DependencyProperty.Register(nameof(DockPosition), typeof(ChartDock), typeof(ChartLegend), new PropertyMetadata(ChartDock.Top));
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(ChartOrientation), typeof(ChartLegend));
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(ChartSeriesBase), typeof(ChartLegend));

        public ChartDock DockPosition { get => (ChartDock)GetValue(DockPositionProperty); set => SetValue(DockPositionProperty, value); }
        public ChartOrientation Orientation { get => (ChartOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public ChartSeriesBase Series { get => (ChartSeriesBase)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
    }

    /// <summary>
    /// These charts have no template or rendering code, so the legend, header, series and
    /// behaviours are only held and nothing is drawn. Syncfusion's charts draw them.
    /// </summary>
    public abstract class ChartBase : Control
    {
        public static readonly DependencyProperty LegendProperty =
            DependencyProperty.Register(nameof(Legend), typeof(object), typeof(ChartBase));
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(ChartBase));

        public object Legend { get => GetValue(LegendProperty); set => SetValue(LegendProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    }

    public class SfChart : ChartBase
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(ChartSeriesCollection), typeof(SfChart));

        public SfChart() => Series = new ChartSeriesCollection();

        public ChartSeriesCollection Series { get => (ChartSeriesCollection)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
        public ChartBehaviorsCollection Behaviors { get; } = new ChartBehaviorsCollection();
    }

    public class SfChart3D : ChartBase
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(ChartSeries3DCollection), typeof(SfChart3D));

        public SfChart3D() => Series = new ChartSeries3DCollection();

        public ChartSeries3DCollection Series { get => (ChartSeries3DCollection)GetValue(SeriesProperty); set => SetValue(SeriesProperty, value); }
    }
}
