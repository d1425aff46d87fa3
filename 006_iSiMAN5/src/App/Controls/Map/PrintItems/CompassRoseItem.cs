/*
 * Renders one of three fixed vector symbols into a print-layout element: scaled to fit, aligned
 * inside a padded, bordered box, and rotated by a stored heading. Each appearance property raises
 * a change notification. The item listens to its own notifications and redraws for the properties
 * that affect the picture, so editors and code setters share one path to the canvas. The side
 * editors are built once, cached, and reloaded from the item's current values whenever they are
 * requested. DrawImpl reads the current property values plus the rotation, which SetRotation or
 * the rotation constructor supply.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using iSiMAN5.App.Controls.Icons;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Editors;
using MahApps.Metro.IconPacks;
using Mapsui;
using Mapsui.Rendering.Skia;
using SkiaSharp;
using CalroNia.Wpf.Extensions;
using TextAlignment = Topten.RichTextKit.TextAlignment;

namespace iSiMAN5.App.Controls.Map.PrintItems
{
    /// <summary>
    /// Inherits the background colour, border colour, border size, padding and Redraw it uses, and
    /// overrides the DrawImpl hook of the Skia element base.
    /// </summary>
    internal class CompassRoseItem : SkElementItemBase
    {
        /// <summary>
        /// SVG path data is parsed once when the type is initialised, and all instances share these
        /// static paths read-only. Each path has its own coordinate origin and size, which DrawImpl
        /// measures with GetTightBounds instead of assuming a fixed box.
        /// </summary>
        private static readonly SKPath _arrowPath = SKPath.ParseSvgPathData(
            "m 34.453125,4.6035156 c 0.150942,-0.16496 0.163675,6.8911634 0.125,15.9960934 L 34.445312,37.134766 19.375,53.203125 C 5.940106,67.484375 3.8706288,69.683826 3.7304688,69.753906 3.7458887,69.716206 3.8409553,69.586109 3.8789062,69.511719 3.9662363,69.340289 10.823237,54.732324 19.113281,37.052734 27.403216,19.372064 34.306496,4.7673956 34.453125,4.6035156 Z M 34.746094,0 C 34.643669,-0.12205 26.675005,16.522065 17.044922,36.984375 -0.29181512,73.822785 -0.451299,74.197117 0.171875,74.748047 c 0.345333,0.30512 0.74931637,0.51727 0.8964844,0.46875 0.147169,-0.0496 7.6734005,-7.966638 16.7265626,-17.585938 9.05327,-9.6193 16.568762,-17.556055 16.699219,-17.634765 0.129378,-0.0776 7.698912,7.800037 16.822265,17.498047 9.12335,9.698 16.734275,17.663225 16.921875,17.703125 0.1876,0.0399 0.600116,-0.128504 0.916016,-0.371094 0.54339,-0.41617 -0.403046,-2.529081 -16.822266,-37.519531 C 42.761243,16.910101 34.84852,0.12183 34.746094,0 Z");
        /// <summary>
        /// Selected when Type is ArrowN; like the others, it is passed straight to DrawPath with
        /// the item's fill paint.
        /// </summary>
        private static readonly SKPath _arrowNPath = SKPath.ParseSvgPathData(
            "M 34.746094 0 C 34.643669 -0.12205 26.675005 16.522065 17.044922 36.984375 C -0.29181512 73.822785 -0.451299 74.197117 0.171875 74.748047 C 0.517208 75.053167 0.92119137 75.265317 1.0683594 75.216797 C 1.2155284 75.167197 8.7417599 67.250159 17.794922 57.630859 C 26.848192 48.011559 34.363684 40.074804 34.494141 39.996094 C 34.623519 39.918494 42.193053 47.796131 51.316406 57.494141 C 60.439756 67.192141 68.050681 75.157366 68.238281 75.197266 C 68.425881 75.237166 68.838397 75.068762 69.154297 74.826172 C 69.697687 74.410002 68.751251 72.297091 52.332031 37.306641 C 42.761243 16.910101 34.84852 0.12183 34.746094 0 z M 34.453125 4.6035156 C 34.604067 4.4385556 34.6168 11.494679 34.578125 20.599609 L 34.445312 37.134766 L 19.375 53.203125 C 5.940106 67.484375 3.8706288 69.683826 3.7304688 69.753906 C 3.7458887 69.716206 3.8409553 69.586109 3.8789062 69.511719 C 3.9662363 69.340289 10.823237 54.732324 19.113281 37.052734 C 27.403216 19.372064 34.306496 4.7673956 34.453125 4.6035156 z M 24.644531 73.605469 L 24.644531 100 L 28.105469 100 L 28.105469 77.917969 L 39.808594 100 L 44.617188 100 L 44.617188 73.605469 L 41.15625 73.605469 L 41.15625 95.685547 L 29.451172 73.605469 L 24.644531 73.605469 z ");
        /// <summary>
        /// Selected when Type is Rose; any Type value other than ArrowN and Rose falls back to the
        /// first path.
        /// </summary>
        private static readonly SKPath _rosePath = SKPath.ParseSvgPathData(
            "m 17.409096,35.040693 c 1.221309,0.494093 2.547621,0.798112 3.919734,0.913283 l 0.268396,2.349815 c -1.781628,-0.100371 -3.506913,-0.473103 -5.080209,-1.110226 0.677191,-1.621691 0.208904,-0.490222 0.892079,-2.152872 z m 14.141938,-2.52552 1.847875,1.47129 c -1.417993,1.345025 -3.032451,2.407589 -4.736507,3.12987 -0.662341,-1.611797 -0.19854,-0.494917 -0.890146,-2.150942 1.354757,-0.574733 2.633098,-1.411712 3.778778,-2.450218 z M 10.031112,27.767269 c 0.574702,1.355989 1.410982,2.635565 2.450317,3.782489 l -1.47135,1.849733 C 9.6643553,31.980677 8.6022893,30.36438 7.8800863,28.659311 c 1.613321,-0.662944 0.487036,-0.197118 2.1510257,-0.892042 z m 10.283993,-0.708613 0.998278,8.742782 C 19.955808,35.682662 18.643669,35.370117 17.43806,34.878504 a 0.08336523,0.08336191 0 0 0 -0.03669,-0.03283 c -1.44108,-0.59694 -2.730986,-1.431765 -3.834768,-2.419369 z m 4.371566,-0.002 6.740785,5.359975 c -1.137508,1.025517 -2.408661,1.848757 -3.749814,2.413534 a 0.08336523,0.08336191 0 0 0 -0.01738,-0.002 0.08336523,0.08336191 0 0 0 -0.01738,0 0.08336523,0.08336191 0 0 0 -0.01351,0.0058 c -1.285093,0.532283 -2.618481,0.853682 -3.940974,0.976997 z m -4.599412,-1.98489 0.212399,1.853594 -10.090903,8.024517 z m 6.83926,-0.37651 8.019043,10.086639 -9.874641,-9.87425 z m 8.876365,-1.011755 c -0.118511,1.358884 -0.432797,2.670376 -0.924902,3.877102 a 0.08336523,0.08336191 0 0 0 -0.0309,0.0367 c -0.597754,1.442954 -1.43241,2.733829 -2.421355,3.838481 l -5.369845,-6.755963 z m 2.502452,-0.285762 c -0.100178,1.781702 -0.475369,3.506468 -1.112201,5.080005 -1.608548,-0.671514 -0.486768,-0.207296 -2.149097,-0.890111 0.494057,-1.221818 0.796837,-2.548809 0.911387,-3.921509 z m -15.667353,-0.660342 0.32246,0.322447 1.832428,1.865178 -2.154888,18.873834 z M 1.2010902,22.637018 H 22.261456 l -0.223985,0.225907 -1.963728,1.928896 z M 22.497026,22.496067 h 0.0039 v 0.0058 l -0.0039,-0.0039 z m 2.427147,-2.289947 18.857204,2.15287 H 22.736459 Z M 7.8047813,16.518246 c 1.608611,0.671654 0.490471,0.209036 2.152956,0.892043 -0.493984,1.22125 -0.798627,2.547419 -0.913317,3.919578 l -2.34991,0.268385 c 0.100336,-1.781719 0.473075,-3.506646 1.110271,-5.080006 z M 32.41994,13.573735 c 1.025785,1.138434 1.847155,2.409755 2.411699,3.751597 a 0.08336523,0.08336191 0 0 0 0,0.002 0.08336523,0.08336191 0 0 0 0.0077,0.04442 c 0.53226,1.284872 0.850917,2.617099 0.973175,3.938886 l -8.752785,-0.998243 z m -19.847758,-0.0097 5.369842,6.752101 -8.7450617,0.996306 c 0.117915,-1.356964 0.428075,-2.666244 0.9191107,-3.871307 a 0.08336523,0.08336191 0 0 0 0.0039,-0.002 0.08336523,0.08336191 0 0 0 0.03477,-0.04056 c 0.597141,-1.441576 1.430081,-2.730866 2.417491,-3.834623 z m 21.415652,-1.96365 c 1.345353,1.41835 2.40783,3.033753 3.129997,4.738248 -1.613166,0.662775 -0.485166,0.19535 -2.149097,0.89011 -0.574675,-1.35542 -1.413354,-2.633999 -2.452248,-3.780559 z m -23.925828,-1.37668 9.868849,9.866527 -1.855598,0.212391 z m 24.732946,-0.179543 -9.882365,9.881973 -0.21433,-1.857458 z M 23.686462,9.198461 c 1.358742,0.118058 2.66886,0.42892 3.875324,0.921005 a 0.08336523,0.08336191 0 0 0 0.03862,0.03089 c 1.442826,0.597582 2.732252,1.432301 3.836706,2.421257 l -6.7543,5.369628 z m -2.373079,-0.01159 -1.002139,8.754368 -6.736924,-5.358044 c 1.139491,-1.027265 2.410008,-1.852644 3.753678,-2.417394 a 0.08336523,0.08336191 0 0 0 0.04634,-0.0039 C 18.658375,9.630055 19.992475,9.309844 21.313383,9.186833 Z M 16.339376,7.881633 c 0.658815,1.603282 0.195628,0.483269 0.892076,2.15094 -1.35661,0.57472 -2.633542,1.410583 -3.78071,2.45022 l -1.851736,-1.47129 c 1.418872,-1.345684 3.035221,-2.40769 4.74037,-3.12987 z m 7.061314,-1.18553 c 1.781713,0.100343 3.506852,0.473088 5.080207,1.110226 C 27.81076,9.411197 28.276115,8.284688 27.58882,9.957271 26.367509,9.463246 25.041306,9.1606 23.669085,9.04592 Z M 22.359933,0 v 0.0077 l -0.741468,6.491439 c -1.691994,0.100387 -3.40932,0.465344 -5.060898,1.12374 a 0.08336523,0.08336191 0 0 0 -0.04441,-0.0058 0.08336523,0.08336191 0 0 0 -0.02317,0.0058 c -1.811728,0.73424 -3.527827,1.854367 -5.026135,3.280478 l -1.9444187,-1.546593 -0.0039,-0.0058 -0.07529,0.08303 0.0058,0.0039 10.6257637,10.625342 -0.002,0.0058 -10.6276947,-10.627273 -0.0039,-0.0058 -0.08496,0.0753 0.0039,0.0058 0.002,0.0039 1.5312057,1.926966 c -1.2694217,1.342842 -2.3394307,2.942904 -3.1087547,4.732457 h -0.002 a 0.08336523,0.08336191 0 0 0 -0.05021,0.04827 c -0.701763,1.658164 -1.103177,3.494028 -1.204883,5.388938 L 0.00771,22.359027 H 0 l 0.00771,0.137088 h 0.00771 22.383036 l 0.002,0.002 -0.002,0.0039 H 0.0155219 0.0097131 l -0.00771,0.135157 h 0.00771 l 6.4897662,0.741437 c 0.10201,1.691309 0.469518,3.408149 1.127648,5.058769 a 0.08336523,0.08336191 0 0 0 -0.0039,0.07145 c 0.734115,1.811292 1.854855,3.527714 3.2806057,5.025942 l -1.5427907,1.940481 -0.0039,0.0058 -0.0039,0.0077 0.08496,0.07337 0.0039,-0.0039 10.6276947,-10.627272 -2.125926,-0.245214 -5.36212,6.740517 c -1.026016,-1.13786 -1.848924,-2.40805 -2.413641,-3.749626 a 0.08336523,0.08336191 0 0 0 -0.0039,-0.05406 C 9.6323843,26.338598 9.3121313,25.006235 9.1890873,23.685514 l 8.7547157,1.00017 2.129788,0.243284 v 0.002 l -10.6276947,10.629201 -0.0077,0.0039 0.07529,0.08303 0.0039,-0.0039 1.9328367,-1.536937 c 1.34298,1.269794 2.942762,2.341265 4.732644,3.110561 a 0.08336523,0.08336191 0 0 0 0.04634,0.05212 c 1.658161,0.701717 3.492675,1.10315 5.387221,1.204835 l 0.743399,6.516541 v 0.0097 l 0.137093,-0.0097 V 22.600333 l 0.0039,-0.002 0.002,0.002 V 44.9902 l 0.137094,0.0077 v -0.0077 l 0.741468,-6.491441 c 1.691675,-0.10127 3.40755,-0.467552 5.058968,-1.125671 h 0.002 a 0.08336523,0.08336191 0 0 0 0.06758,0.0039 c 1.812111,-0.734389 3.529337,-1.855859 5.028074,-3.282405 l 1.946351,1.548523 0.0039,0.0039 0.03669,-0.04249 0.03862,-0.04056 -0.0058,-0.0039 -10.627694,-10.62727 0.002,-0.0077 10.629624,10.631134 0.0039,0.0039 0.08496,-0.07337 -0.0058,-0.0058 -1.535068,-1.930827 c 1.270039,-1.343079 2.341037,-2.944469 3.110685,-4.734387 a 0.08336523,0.08336191 0 0 0 0.0502,-0.04634 c 0.702241,-1.659278 1.103557,-3.494945 1.204885,-5.390869 l 6.5168,-0.741437 h 0.0077 l -0.0077,-0.135157 h -0.0077 -22.381104 l -0.0039,-0.0039 0.002,-0.002 h 22.383035 0.0077 l 0.0077,-0.137089 h -0.0077 l -6.489879,-0.741422 c -0.101383,-1.691857 -0.467055,-3.40913 -1.125718,-5.060697 a 0.08336523,0.08336191 0 0 0 0.002,-0.06758 c -0.734356,-1.8117 -1.854408,-3.527704 -3.280606,-5.025941 l 1.546653,-1.944344 0.0077,-0.0058 -0.08496,-0.07531 -0.0039,0.0058 -10.625764,10.625344 h -0.0077 l 10.627693,-10.629202 0.0077,-0.0039 -0.07724,-0.08303 -0.0039,0.0039 -1.930904,1.535009 C 32.20951,9.620346 30.607145,8.54921 28.815027,7.779239 a 0.08336523,0.08336191 0 0 0 -0.04634,-0.04826 C 27.110319,7.029254 25.275934,6.627892 23.381308,6.526205 L 22.637986,0.0077324 v -0.0077 l -0.137095,0.0077 v 22.3898706 0.002 h -0.002 l -0.002,-0.002 V 0.0077274 Z");
        /// <summary>
        /// Null until GetEditors first runs; after that, the same editor instances are reused for
        /// the item's lifetime.
        /// </summary>
        private List<EditorBase<CompassRoseItem>>? _editors;

        /// <summary>
        /// Fill paint for the symbol; its colour is overwritten on every draw from ForegroundColor
        /// and Opacity.
        /// </summary>
        private readonly SKPaint _paint = new() { IsAntialias = true, Style = SKPaintStyle.Fill };
        /// <summary>
        /// Stroke paint for the border; its width and colour are set per draw, and it is used only
        /// when BorderSize is above zero.
        /// </summary>
        private readonly SKPaint _borderPaint = new() { Style = SKPaintStyle.Stroke };
        /// <summary>
        /// Paint for the background rectangle, used only when BackgroundColor is not exactly
        /// Transparent.
        /// </summary>
        private readonly SKPaint _backgroundPaint = new() { Style = SKPaintStyle.StrokeAndFill };

        /// <summary>
        /// Heading in degrees applied to the symbol. It is not a notifying property, so changes go
        /// through SetRotation, which redraws directly.
        /// </summary>
        private float _rotation;
        private Color _foregroundColor = Colors.Black;
        /// <summary>
        /// Percentage; DrawImpl divides it by 100 to get the alpha fraction, so 100 is fully opaque
        /// and 40 gives 0.4.
        /// </summary>
        private int _opacity = 100;
        private TextAlignment _horizontalAlignment = TextAlignment.Left;
        /// <summary>
        /// Left at the enum default, which for WPF's VerticalAlignment is Top.
        /// </summary>
        private VerticalAlignment _verticalAlignment;
        /// <summary>
        /// Left at the enum's default value; CurrentPath maps every value other than ArrowN and
        /// Rose to the plain arrow.
        /// </summary>
        private CompassRoseType _type;

        /// <summary>
        /// The default constructor gives a 100 by 100 element with a localised name.
        /// </summary>
        public CompassRoseItem()
        {
            Name = LocalizationHelper.GetLocalized("CompassRoseItemName");
            Width = 100;
            Height = 100;
            // The item subscribes to its own change event, so every setter below ends in a redraw
            // through PropertyChangedHandler without calling Redraw itself.
            PropertyChanged += PropertyChangedHandler;
        }

        /// <summary>
        /// Chains to the default constructor first, so the name, size and redraw subscription are
        /// in place before the rotation is stored.
        /// </summary>
        public CompassRoseItem(float rotation) : this()
        {
            // Stored directly without a redraw, unlike SetRotation; the first draw picks it up.
            _rotation = rotation;
        }

        public Color ForegroundColor
        {
            get => _foregroundColor;
            set
            {
                // Returning early on an equal colour avoids a change event and so a redundant
                // redraw; every setter below uses the same guard.
                if (Color.Equals(_foregroundColor, value))
                    return;

                _foregroundColor = value;
                OnPropertyChanged(nameof(ForegroundColor));
            }
        }

        /// <summary>
        /// Used as the alpha for the border, background and symbol alike; the editor slider moves
        /// it in steps of 10.
        /// </summary>
        public int Opacity
        {
            get => _opacity;
            set
            {
                if (_opacity == value)
                    return;

                _opacity = value;
                OnPropertyChanged(nameof(Opacity));
            }
        }

        /// <summary>
        /// Uses the RichTextKit alignment enum. DrawImpl acts only on Center and Right, so Left and
        /// any other value keep the symbol at the left edge.
        /// </summary>
        public TextAlignment HorizontalAlignment
        {
            get => _horizontalAlignment;
            set
            {
                if (_horizontalAlignment == value)
                    return;

                _horizontalAlignment = value;
                OnPropertyChanged(nameof(HorizontalAlignment));
            }
        }

        /// <summary>
        /// DrawImpl acts only on Center and Bottom; Top and Stretch both keep the symbol at the
        /// top.
        /// </summary>
        public VerticalAlignment VerticalAlignment
        {
            get => _verticalAlignment;
            set
            {
                if (_verticalAlignment == value)
                    return;

                _verticalAlignment = value;
                OnPropertyChanged(nameof(VerticalAlignment));
            }
        }

        /// <summary>
        /// Changing the type swaps the path that DrawImpl draws.
        /// </summary>
        public CompassRoseType Type
        {
            get => _type;
            set
            {
                if (_type == value)
                    return;

                _type = value;
                // CurrentPath is announced before Type. Only the Type notification is in the
                // handler's redraw list, so the redraw happens after both events have been raised.
                OnPropertyChanged(nameof(CurrentPath));
                OnPropertyChanged(nameof(Type));
            }
        }

        /// <summary>
        /// Derived from Type on every read, so it needs no field of its own. XmlIgnore keeps it out
        /// of XML serialisation.
        /// </summary>
        [XmlIgnore]
        private SKPath CurrentPath => Type switch
        {
            CompassRoseType.ArrowN => _arrowNPath,
            CompassRoseType.Rose => _rosePath,
            _ => _arrowPath
        };

        /// <summary>
        /// Editors are built lazily and reused. Load(this) runs on every call, so the controls show
        /// the item's current values even if those changed since the editors were last shown.
        /// </summary>
        protected override List<EditorBase> GetEditors()
        {
            _editors ??= CreateEditors();

            foreach (var editor in _editors)
                editor.Load(this);

            // The cached list is copied into a new non-generic list on each call. Callers can
            // change the returned list without touching the cache, though the editor objects
            // themselves are shared.
            return _editors.Cast<EditorBase>().ToList();
        }

        /// <summary>
        /// Builds three colour pickers, three single-choice icon lists and three sliders, in the
        /// order they are shown.
        /// </summary>
        private List<EditorBase<CompassRoseItem>> CreateEditors()
        {
            // The item order in each of these lists matters, because the lambdas below pick
            // entries by index: 0 for Left, 1 for Center, 2 for Right. The vertical and type lists
            // follow the same pattern.
            var horizontalAlignmentItems = new List<ListBoxItem>
            {
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Left"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignLeft }
                },
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Center"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignCenter }
                },
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Right"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignRight }
                }
            };

            var verticalAlignmentItems = new List<ListBoxItem>
            {
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Top"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignTop }
                },
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Middle"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignMiddle }
                },
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Bottom"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignBottom }
                }
            };

            // Index 0 is the plain arrow, 1 the lettered arrow and 2 the rose; the type editor's
            // lambdas depend on this order.
            var typeItems = new List<ListBoxItem>
            {
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("CompassArrow"),
                    Content = new ISiIcon { Kind = ISiIconKind.CompassArrow }
                },
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("CompassArrowN"),
                    Content = new ISiIcon { Kind = ISiIconKind.CompassArrowN }
                },
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("CompassRose"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.CompassRose }
                }
            };

            // Editors appear in list order: colours first, then the symbol type, the two
            // alignments and the sliders.
            List<EditorBase<CompassRoseItem>> editors = new()
            {
                new ColorEditorViewModel<CompassRoseItem>(nameof(ForegroundColor), x => x.ForegroundColor,
                    (o, val) => o.ForegroundColor = val, true),
                new ColorEditorViewModel<CompassRoseItem>(nameof(BackgroundColor), x => x.BackgroundColor,
                    (o, val) => o.BackgroundColor = val, true),
                new ColorEditorViewModel<CompassRoseItem>(nameof(BorderColor), x => x.BorderColor,
                    (o, val) => o.BorderColor = val, true),

                new ListBoxEditorViewModel<CompassRoseItem>(nameof(Type), typeItems.ToObservableCollection(),
                    x =>
                    {
                        // The getter turns the current Type into a one-item selection holding the
                        // same ListBoxItem instance that sits in the editor's collection, so the
                        // list can match it by reference. For example, Type Rose yields a list
                        // containing typeItems[2].
                        var res = new List<ListBoxItem>();

                        if (x.Type == CompassRoseType.Rose)
                            res.Add(typeItems[2]);

                        else if (x.Type == CompassRoseType.ArrowN)
                            res.Add(typeItems[1]);

                        else
                            res.Add(typeItems[0]);

                        return res;
                    },
                    (o, val) =>
                    {
                        // The setter honours only a single selected item; an empty selection, a
                        // multiple selection or an unknown item sets the plain arrow. For example,
                        // choosing the lettered arrow gives Count 1 and contains typeItems[1], so
                        // Type becomes ArrowN.
                        if (val.Count == 1 && val.Contains(typeItems[2]))
                            o.Type = CompassRoseType.Rose;
                        else if (val.Count == 1 && val.Contains(typeItems[1]))
                            o.Type = CompassRoseType.ArrowN;
                        else
                            o.Type = CompassRoseType.Arrow;
                    }, true)
                {
                    ShowTitle = false
                },

                new ListBoxEditorViewModel<CompassRoseItem>(nameof(HorizontalAlignment),
                        horizontalAlignmentItems.ToObservableCollection(), x =>
                        {
                            var res = new List<ListBoxItem>();
                            if (x.HorizontalAlignment == TextAlignment.Right)
                                res.Add(horizontalAlignmentItems[2]);
                            else if (x.HorizontalAlignment == TextAlignment.Center)
                                res.Add(horizontalAlignmentItems[1]);
                            else
                                res.Add(horizontalAlignmentItems[0]);

                            return res;
                        },
                        (o, val) =>
                        {
                            // Same rule as the type setter: exactly one selected item chooses
                            // Center or Right, and anything else falls back to Left.
                            if (val.Count == 1 && val.Contains(horizontalAlignmentItems[1]))
                                o.HorizontalAlignment = TextAlignment.Center;
                            else if (val.Count == 1 && val.Contains(horizontalAlignmentItems[2]))
                                o.HorizontalAlignment = TextAlignment.Right;
                            else
                                o.HorizontalAlignment = TextAlignment.Left;
                        }, true)
                {
                    ShowTitle = false
                },
                new ListBoxEditorViewModel<CompassRoseItem>(nameof(VerticalAlignment),
                        verticalAlignmentItems.ToObservableCollection(), x =>
                        {
                            var res = new List<ListBoxItem>();
                            // Bottom maps to index 2 and Center to index 1; Top, Stretch and any
                            // other value show as Top.
                            if (x.VerticalAlignment == VerticalAlignment.Bottom)
                                res.Add(verticalAlignmentItems[2]);
                            else if (x.VerticalAlignment == VerticalAlignment.Center)
                                res.Add(verticalAlignmentItems[1]);
                            else
                                res.Add(verticalAlignmentItems[0]);

                            return res;
                        },
                        (o, val) =>
                        {
                            // Exactly one selection of Middle or Bottom is honoured; anything
                            // else, including no selection, becomes Top.
                            if (val.Count == 1 && val.Contains(verticalAlignmentItems[1]))
                                o.VerticalAlignment = VerticalAlignment.Center;
                            else if (val.Count == 1 && val.Contains(verticalAlignmentItems[2]))
                                o.VerticalAlignment = VerticalAlignment.Bottom;
                            else
                                o.VerticalAlignment = VerticalAlignment.Top;
                        }, true)
                {
                    ShowTitle = false
                },

                new SliderEditorViewModel<CompassRoseItem>(nameof(BorderSize), x => x.BorderSize,
                    (o, val) => o.BorderSize = val, true)
                {
                    Max = 30,
                },
                new SliderEditorViewModel<CompassRoseItem>(nameof(Padding), x => x.Padding,
                    (o, val) => o.Padding = val, true)
                {
                    Max = 30,
                },
                new SliderEditorViewModel<CompassRoseItem>(nameof(Opacity), x => x.Opacity,
                    (o, val) => o.Opacity = val, true)
                {
                    Step = 10
                }
            };

            // Applied to every editor after construction, including the sliders; the border and
            // padding sliders stop at 30.
            editors.ForEach(x =>
            {
                x.AutoUpdate = true;
                x.Width = double.NaN;
            });

            return editors;
        }

        /// <summary>
        /// Only properties that change the picture trigger a redraw; any other property name,
        /// including CurrentPath, falls through the switch untouched.
        /// </summary>
        private void PropertyChangedHandler(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // BackgroundColor, BorderColor, BorderSize and Padding are inherited, but they are
                // listed here so that edits to them also redraw this item.
                case nameof(ForegroundColor):
                case nameof(BackgroundColor):
                case nameof(Opacity):
                case nameof(BorderColor):
                case nameof(BorderSize):
                case nameof(HorizontalAlignment):
                case nameof(VerticalAlignment):
                case nameof(Type):
                case nameof(Padding):
                    Redraw();
                    break;
            }
        }

        /// <summary>
        /// Lays out three nested rectangles and draws the border and background. It then builds a
        /// transform chain that fits the symbol's bounding-box diagonal into the padded area. Skia
        /// applies the transforms to the path in reverse order of the calls: rotate, centre in a
        /// square, scale, align, and finally move to the padded origin.
        /// </summary>
        protected override void DrawImpl(SKCanvas canvas, SKRect rect)
        {
            // A stroke is centred on its outline, so insetting by half the border width puts the
            // stroke's outer edge on the element's edge. Example: rect 0..100 with BorderSize 10
            // gives borderRect 5..95, and the stroke covers 0..10 and 90..100.
            float halfBorder = BorderSize / 2f;
            var borderRect = new SKRect(
                rect.Left + halfBorder,
                rect.Top + halfBorder,
                rect.Right - halfBorder,
                rect.Bottom - halfBorder);

            // Inset by the full border width, this is the area inside the stroke: 10..90 in the
            // example above. It serves as both the clip and the background rectangle, so the
            // background never paints under the border.
            var roundedRect = new SKRect(
                rect.Left + BorderSize,
                rect.Top + BorderSize,
                rect.Right - BorderSize,
                rect.Bottom - BorderSize);

            // Further inset by Padding; with Padding 5, the example gives 15..85, a 70 by 70 area
            // for the symbol.
            var paddingRect = new SKRect(
                rect.Left + BorderSize + Padding,
                rect.Top + BorderSize + Padding,
                rect.Right - BorderSize - Padding,
                rect.Bottom - BorderSize - Padding);

            // A zero border draws no stroke at all; in Skia a stroke width of zero would still
            // draw a hairline.
            if (BorderSize > 0)
            {
                _borderPaint.StrokeWidth = BorderSize;
                // The colour takes the item's Opacity as a 0 to 1 fraction, so 40 becomes 0.4; the
                // background and symbol use the same conversion.
                _borderPaint.Color = BorderColor.ToMapsui().ToSkia(Opacity / 100f);
                canvas.DrawRect(borderRect, _borderPaint);
            }

            // Clipping to the inner rectangle keeps the background and symbol from painting over
            // the border, and the clip stays in effect for the rest of this draw.
            canvas.ClipRect(roundedRect, SKClipOperation.Intersect, false);
            // Only the exact Transparent colour skips the fill; any other colour, including other
            // fully transparent ones, is painted.
            if (BackgroundColor != Colors.Transparent)
            {
                _backgroundPaint.Color = BackgroundColor.ToMapsui().ToSkia(Opacity / 100f);

                canvas.DrawRect(roundedRect, _backgroundPaint);
            }

            _paint.Color = ForegroundColor.ToMapsui().ToSkia(Opacity / 100f);

            var path = CurrentPath;

            // The tight bounds give the path's own offset and size in its source coordinates,
            // which differ from path to path.
            path.GetTightBounds(out var rectToDraw);

            // The bounding-box diagonal is used as the side of a square, because a box of that
            // size turned about its centre stays inside such a square at any angle. Example:
            // bounds of 60 by 80 give a side of 100.
            var side = (float)Math.Sqrt(
                Math.Pow(rectToDraw.Width, 2) +
                Math.Pow(rectToDraw.Height, 2));

            // These are the margins between the bounds and the square. In the 60 by 80 example,
            // diffX is 40 and diffY is 20; they are halved later to centre the bounds in the
            // square.
            var diffX = side - rectToDraw.Width;
            var diffY = side - rectToDraw.Height;

            // A uniform scale taken from the tighter axis keeps the symbol's proportions. Example:
            // an 80 wide, 60 high padded area with side 100 gives 0.8 and 0.6, so the scale is 0.6
            // and the square is drawn 60 by 60.
            var scaleX = paddingRect.Width / side;
            var scaleY = paddingRect.Height / side;

            var scale = Math.Max(0f, Math.Min(scaleX, scaleY));

            // From here on, the origin is the padded area's top-left corner, and the alignment
            // offsets below are in layout units.
            canvas.Translate(paddingRect.Left, paddingRect.Top);

            // Leftover width is split evenly for Center or added in full for Right. In the
            // example, the 60 wide square sits in an 80 wide area, so Center shifts by 10 and
            // Right by 20. On the axis that limited the scale the leftover is zero, so alignment
            // has no effect there.
            if (HorizontalAlignment == TextAlignment.Center)
                canvas.Translate((paddingRect.Width - side * scale) / 2, 0);
            else if (HorizontalAlignment == TextAlignment.Right)
                canvas.Translate(paddingRect.Width - side * scale, 0);

            if (VerticalAlignment == VerticalAlignment.Center)
                canvas.Translate(0, (paddingRect.Height - side * scale) / 2);
            else if (VerticalAlignment == VerticalAlignment.Bottom)
                canvas.Translate(0, paddingRect.Height - side * scale);

            // Scaling comes after the alignment offsets so those stay in layout units, and before
            // the path offsets so those are given in path units.
            canvas.Scale((float)scale);

            // Removes the path's own origin and adds half of each margin, which puts the bounds in
            // the middle of the square. For the 60 by 80 example, the bounds start 20 across and
            // 10 down.
            canvas.Translate(-rectToDraw.Left + diffX / 2, -rectToDraw.Top + diffY / 2);

            // The pivot is given in the path's own coordinates as half the bounds' width and half
            // its height.
            canvas.RotateDegrees(_rotation, rectToDraw.Width / 2, rectToDraw.Height / 2);

            // Drawn last so that every transform above applies; the fill paint carries the colour
            // and opacity set earlier.
            canvas.DrawPath(path, _paint);
        }

        /// <summary>
        /// The public way to change the heading after construction. There is no equality check, so
        /// it redraws even when the value is unchanged.
        /// </summary>
        public void SetRotation(float rotation)
        {
            _rotation = rotation;
            // Redraw is called directly because _rotation raises no change notification for
            // PropertyChangedHandler to catch.
            Redraw();
        }
    }
}
