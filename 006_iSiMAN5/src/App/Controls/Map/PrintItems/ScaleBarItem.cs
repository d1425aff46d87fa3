/*
 * Draws the map scale of the attached map control onto a SkiaSharp canvas, either as a "1 : N"
 * ratio or as a bar with end nibs and a distance label above it. Each visual setter raises
 * PropertyChanged only when the value really changes, and the handler subscribed in the
 * constructor turns those notifications into Redraw calls, so edits repaint at once. DrawImpl
 * works out the border, clip and content rectangles, then passes the content rectangle to the
 * numeric or the graphic routine. MapControl must be assigned before any drawing, because both
 * routines read its viewport and the graphic routine uses the widget built in that setter. The
 * editor list is built once and reloaded from the item on every request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using iSiMAN5.App.Controls.Map.Rendering;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Editors;
using MahApps.Metro.IconPacks;
using Mapsui;
using Mapsui.Rendering.Skia;
using Mapsui.UI.Wpf;
using Mapsui.Widgets.ScaleBar;
using SkiaSharp;
using CalroNia.Wpf.Extensions;
using Topten.RichTextKit;
using Color = System.Windows.Media.Color;
using Style = Topten.RichTextKit.Style;
using TextAlignment = Topten.RichTextKit.TextAlignment;
using TextBlock = Topten.RichTextKit.TextBlock;

namespace iSiMAN5.App.Controls.Map.PrintItems {
    internal class ScaleBarItem : SkElementItemBase {
        private List<EditorBase<ScaleBarItem>> _editors;
        /// <summary>
        /// Invariant-culture number format with a space as the group separator, so the ratio reads
        /// the same on every machine, e.g. 25000 becomes "25 000".
        /// </summary>
        private readonly NumberFormatInfo _numberFormatInfo;
        private ScaleBarWidget _scaleBarWidget;
        private MapControl _mapControl;
        /// <summary>
        /// Both drawing routines share this style and the text block below; each routine sets font
        /// size and colour and clears the block before adding text, so nothing carries over between
        /// draws.
        /// </summary>
        private readonly Style _style = new Style { FontFamily = "Arial" };
        private readonly TextBlock _textBlock = new TextBlock { FontMapper = NormalWidthFontMapper.Default };
        /// <summary>
        /// Height in pixels of each end nib; the reserved graphic height also counts it twice.
        /// </summary>
        private const int SCALE_NIB = 5;
        /// <summary>
        /// Pixels between the label and the nibs; also added to the reserved graphic height.
        /// </summary>
        private const int GAP = 5;
        /// <summary>
        /// Stroke-only, so the border is an outline; its width and colour are set from BorderSize
        /// and BorderColor on each draw.
        /// </summary>
        private readonly SKPaint _borderPaint = new SKPaint { Style = SKPaintStyle.Stroke };
        private readonly SKPaint _backgroundPaint = new SKPaint { Style = SKPaintStyle.StrokeAndFill };
        /// <summary>
        /// The 2-pixel stroke sets the thickness of bar and nibs, and half of it insets the first
        /// nib; square caps extend each line one pixel past its ends, so the nibs and the bar meet
        /// without gaps at the corners.
        /// </summary>
        private readonly SKPaint _paintGraphic = new SKPaint {
            Style = SKPaintStyle.Fill,
            StrokeCap = SKStrokeCap.Square,
            IsAntialias = true,
            StrokeWidth = 2
        };
        public ScaleBarItem() {
            Name = LocalizationHelper.GetLocalized("ScaleBarItemName");
            Width = 200;
            Height = 50;
            // The invariant NumberFormatInfo is read-only, so it must be cloned before its group
            // separator can be changed.
            _numberFormatInfo = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            _numberFormatInfo.NumberGroupSeparator = " ";

            // Every property notification, including those raised by the setters below, goes
            // through this handler, which decides whether to repaint.
            PropertyChanged += PropertyChangedHandler;
        }
        [XmlIgnore]
        public MapControl MapControl {
            get => _mapControl;
            set {
                if (Equals(_mapControl, value))
                    return;
                _mapControl = value;
                OnPropertyChanged(nameof(MapControl));
                // The widget is rebuilt for each new control so that its length and text follow
                // that control's map; assigning the same control again returns early and keeps the
                // existing widget.
                _scaleBarWidget = new ScaleBarWidget(_mapControl.Map);
            }
        }
        private Color foregroundColor = Colors.Black;
        public Color ForegroundColor {
            get => foregroundColor;
            set {
                if (Color.Equals(foregroundColor, value))
                    return;
                foregroundColor = value;
                OnPropertyChanged(nameof(ForegroundColor));
            }
        }
        private int fontSize = 14;
        public int FontSize {
            get => fontSize;
            set {
                if (fontSize == value)
                    return;
                fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }
        /// <summary>
        /// Treated as a percent: every paint divides it by 100 to get the alpha fraction, e.g. 50
        /// gives 0.5.
        /// </summary>
        private int opacity = 100;
        public int Opacity {
            get => opacity;
            set {
                if (opacity == value)
                    return;
                opacity = value;
                OnPropertyChanged(nameof(Opacity));
            }
        }
        private TextAlignment horizontalAlignment = TextAlignment.Left;
        public TextAlignment HorizontalAlignment {
            get => horizontalAlignment;
            set {
                if (horizontalAlignment == value)
                    return;
                horizontalAlignment = value;
                OnPropertyChanged(nameof(HorizontalAlignment));
            }
        }
        private VerticalAlignment verticalAlignment = VerticalAlignment.Top;
        public VerticalAlignment VerticalAlignment {
            get => verticalAlignment;
            set {
                if (verticalAlignment == value)
                    return;
                verticalAlignment = value;
                OnPropertyChanged(nameof(VerticalAlignment));
            }
        }
        private ScaleBarType type = ScaleBarType.Numeric;
        public ScaleBarType Type {
            get => type;
            set {
                if (type == value)
                    return;
                type = value;
                OnPropertyChanged(nameof(Type));
            }
        }
        /// <summary>
        /// Only the numeric form reads this; the graphic form takes its text from the widget.
        /// </summary>
        private bool roundScale = true;
        public bool RoundScale {
            get => roundScale;
            set {
                if (roundScale == value)
                    return;
                roundScale = value;
                OnPropertyChanged(nameof(RoundScale));
            }
        }
        /// <summary>
        /// Editors are created on the first request and reused after that; each request reloads
        /// them from this item so they show the current values, and returns a new list typed as the
        /// base editor.
        /// </summary>
        protected override List<EditorBase> GetEditors() {
            if (_editors == null) {
                _editors = CreateEditors();
            }

            foreach (var editor in _editors) {
                editor.Load(this);
            }
            return _editors.Cast<EditorBase>().ToList();
        }
        private List<EditorBase<ScaleBarItem>> CreateEditors() {
            // The getter and setter lambdas below find items by index, so positions 0, 1 and 2
            // must stay Left, Center and Right.
            var horizontalAlignmentItems = new List<ListBoxItem> {
                new() {
                    ToolTip = LocalizationHelper.GetLocalized("Left"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignLeft }
                },
                new() {
                    ToolTip = LocalizationHelper.GetLocalized("Center"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignCenter }
                },
                new() {
                    ToolTip = LocalizationHelper.GetLocalized("Right"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignRight }
                }
            };
            // Looked up by index in the same way: 0 Top, 1 Middle, 2 Bottom.
            var verticalAlignmentItems = new List<ListBoxItem> {
                new() {
                    ToolTip = LocalizationHelper.GetLocalized("Top"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignTop }
                },
                new() {
                    ToolTip = LocalizationHelper.GetLocalized("Middle"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignMiddle }
                },
                new() {
                    ToolTip = LocalizationHelper.GetLocalized("Bottom"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignBottom }
                }
            };
            // Index 0 is numeric and index 1 is graphic, matching the lookups in the Type editor.
            var typeItems = new List<ListBoxItem> {
                new() {
                    ToolTip = LocalizationHelper.GetLocalized("ScaleBarNumeric"),
                    Content = new PackIconMaterial { Kind = PackIconMaterialKind.Numeric }
                },
                new() {
                    ToolTip = LocalizationHelper.GetLocalized("ScaleBarGraphic"),
                    Content = new PackIconBoxIcons { Kind = PackIconBoxIconsKind.RegularRuler }
                }
            };
            // Each editor writes through the public property setters, so a change raises
            // PropertyChanged and, through the handler, a repaint.
            var editors = new List<EditorBase<ScaleBarItem>> {
                new ColorEditorViewModel<ScaleBarItem>("ForegroundColor", x => x.ForegroundColor, (o, val) => o.ForegroundColor = val) { AutoUpdate = true, Width = double.NaN },
                new ColorEditorViewModel<ScaleBarItem>("BackgroundColor", x => x.BackgroundColor, (o, val) => o.BackgroundColor = val) { AutoUpdate = true, Width = double.NaN },
                new ColorEditorViewModel<ScaleBarItem>("BorderColor", x => x.BorderColor, (o, val) => o.BorderColor = val) { AutoUpdate = true, Width = double.NaN },
                new ListBoxEditorViewModel<ScaleBarItem>("Type", typeItems.ToObservableCollection(),
                    x => {
                        // Maps the current Type to one selected item; any value other than Graphic
                        // selects the numeric item.
                        var list = new List<ListBoxItem>();
                        if (x.Type == ScaleBarType.Graphic) {
                            list.Add(typeItems[1]);
                        } else {
                            list.Add(typeItems[0]);
                        }
                        return list;
                    }, (o, val) => {
                        // Only a selection of exactly the graphic item gives Graphic; an empty or
                        // multiple selection falls back to Numeric.
                        if (val.Count == 1 && val.Contains(typeItems[1])) {
                            o.Type = ScaleBarType.Graphic;
                        } else {
                            o.Type = ScaleBarType.Numeric;
                        }
                    }) { AutoUpdate = true, Width = double.NaN, ShowTitle = false},
                new ListBoxEditorViewModel<ScaleBarItem>("HorizontalAlignment", horizontalAlignmentItems.ToObservableCollection(),
                    x => {
                        var list = new List<ListBoxItem>();
                        if (x.HorizontalAlignment == TextAlignment.Right) {
                            list.Add(horizontalAlignmentItems[2]);
                        } else if (x.HorizontalAlignment == TextAlignment.Center) {
                            list.Add(horizontalAlignmentItems[1]);
                        } else {
                            list.Add(horizontalAlignmentItems[0]);
                        }
                        return list;
                    }, (o, val) => {
                        // Any selection other than exactly one Center or Right item, such as an
                        // empty one, resets the alignment to Left.
                        if (val.Count == 1 && val.Contains(horizontalAlignmentItems[1])) {
                            o.HorizontalAlignment = TextAlignment.Center;
                        } else if (val.Count == 1 && val.Contains(horizontalAlignmentItems[2])) {
                            o.HorizontalAlignment = TextAlignment.Right;
                        } else {
                            o.HorizontalAlignment = TextAlignment.Left;
                        }
                    }) { AutoUpdate = true, Width = double.NaN, ShowTitle = false},
                new ListBoxEditorViewModel<ScaleBarItem>("VerticalAlignment", verticalAlignmentItems.ToObservableCollection(),
                    x => {
                        var list = new List<ListBoxItem>();
                        if (x.VerticalAlignment == VerticalAlignment.Bottom) {
                            list.Add(verticalAlignmentItems[2]);
                        } else if (x.VerticalAlignment == VerticalAlignment.Center) {
                            list.Add(verticalAlignmentItems[1]);
                        } else {
                            list.Add(verticalAlignmentItems[0]);
                        }
                        return list;
                    }, (o, val) => {
                        // Likewise, anything other than exactly one Middle or Bottom item resets
                        // the alignment to Top.
                        if (val.Count == 1 && val.Contains(verticalAlignmentItems[1])) {
                            o.VerticalAlignment = VerticalAlignment.Center;
                        } else if (val.Count == 1 && val.Contains(verticalAlignmentItems[2])) {
                            o.VerticalAlignment = VerticalAlignment.Bottom;
                        } else {
                            o.VerticalAlignment = VerticalAlignment.Top;
                        }
                    }) { AutoUpdate = true, Width = double.NaN, ShowTitle = false},
                new CheckboxEditorViewModel<ScaleBarItem>("RoundScale", x => x.RoundScale, (o, val) => o.RoundScale = val) { AutoUpdate = true, Width = double.NaN, IsToggle = true},
                new SliderEditorViewModel<ScaleBarItem>("BorderSize", x => x.BorderSize, (o, val) => o.BorderSize = val) { AutoUpdate = true, Width = double.NaN, Max = 30},
                new SliderEditorViewModel<ScaleBarItem>("Padding", x => x.Padding, (o, val) => o.Padding = val) { AutoUpdate = true, Width = double.NaN, Max = 30},
                new SliderEditorViewModel<ScaleBarItem>("FontSize", x => x.FontSize, (o, val) => o.FontSize = val) { AutoUpdate = true, Width = double.NaN, Min = 1, Max = 50}, 
                new SliderEditorViewModel<ScaleBarItem>("Opacity", x => x.Opacity, (o, val) => o.Opacity = val) { AutoUpdate = true, Width = double.NaN, Step = 10},
            };
            return editors;
        }

        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                // Only these visual properties repaint; a change to MapControl or to any other
                // property passes through without a Redraw.
                case nameof(ForegroundColor) or nameof(BackgroundColor) or nameof(BorderColor) or nameof(Type) or nameof(HorizontalAlignment) or nameof(VerticalAlignment) or nameof(BorderSize) or nameof(Padding) or nameof(FontSize) or nameof(Opacity) or nameof(RoundScale):
                    Redraw();
                    break;
            }
        }

        /// <summary>
        /// Example with a 200 by 50 rect, BorderSize 4 and Padding 3: the border stroke is centred
        /// on a rect inset by 2, so its 4-pixel width covers the outer 4 pixels; the clip is inset
        /// by 4 and the content by 7, which leaves 186 by 36.
        /// </summary>
        protected override void DrawImpl(SKCanvas canvas, SKRect rect) {
            var halfBorderSize = BorderSize / 2.0f;
            var borderRect = new SKRect(rect.Left + halfBorderSize, rect.Top + halfBorderSize,
                rect.Right - halfBorderSize, rect.Bottom - halfBorderSize);
            var clipRect = new SKRect(rect.Left + BorderSize, rect.Top + BorderSize, rect.Right - BorderSize,
                rect.Bottom - BorderSize);
            var contentRect = new SKRect(rect.Left + BorderSize + Padding, rect.Top + BorderSize + Padding,
                rect.Right - BorderSize - Padding, rect.Bottom - BorderSize - Padding);

            // The border is drawn before clipping because the clip excludes the border band and
            // would hide the stroke.
            if (BorderSize > 0) {
                _borderPaint.StrokeWidth = BorderSize;
                _borderPaint.Color = BorderColor.ToMapsui().ToSkia(Opacity / 100.0f);
                canvas.DrawRect(borderRect, _borderPaint);
            }

            // Keeps the background, text and bar inside the border; content larger than the
            // content area is cut at this edge instead of being drawn over the border.
            canvas.ClipRect(clipRect, SKClipOperation.Intersect);

            // Only exact Colors.Transparent skips the fill; other colours, including partly
            // transparent ones, are painted with the item opacity applied.
            if (BackgroundColor != Colors.Transparent) {
                _backgroundPaint.Color = BackgroundColor.ToMapsui().ToSkia(Opacity / 100.0f);
                canvas.DrawRect(clipRect, _backgroundPaint);
            }

            switch (Type) {
                case ScaleBarType.Graphic:
                    DrawGraphic(canvas, contentRect);
                    break;
                default:
                    DrawNumeric(canvas, contentRect);
                    break;
            }
        }

        /// <summary>
        /// Builds the ratio text and lays it out with RichTextKit, which handles horizontal
        /// alignment within the content width; vertical alignment is applied by moving the paint
        /// origin.
        /// </summary>
        private void DrawNumeric(SKCanvas canvas, SKRect contentRect) {
            // The scale denominator is computed from the map and its current viewport on every
            // paint.
            var scale = GlobalSphericalMercator.ResolutionToScale(MapControl.Map, MapControl.Viewport, 96);
            if (RoundScale) {
                scale = ScaleWidgetSkiaRenderer.RoundScale(scale);
            }

            // E.g. a scale of 25000 formats as "1 : 25 000"; the "#,0" pattern rounds any fraction
            // to a whole number.
            var scaleString = "1 : " + scale.ToString("#,0", _numberFormatInfo);
            _style.FontSize = FontSize;
            _style.TextColor = ForegroundColor.ToMapsui().ToSkia(Opacity / 100.0f);
            _textBlock.Clear();
            _textBlock.Alignment = HorizontalAlignment;
            _textBlock.MaxWidth = contentRect.Width;
            _textBlock.AddText(scaleString, _style);

            var point = new SKPoint(contentRect.Left, contentRect.Top);

            // Read after AddText, so the height reflects the current text, font size and MaxWidth.
            var textHeight = _textBlock.MeasuredHeight;

            // E.g. content 36 high and text 16 high: Center moves the origin down 10 and Bottom
            // down 20, while Top keeps the content top; text taller than the content gets a
            // negative offset and is cut by the clip.
            if (VerticalAlignment == VerticalAlignment.Center) {
                point.Y += (contentRect.Height - textHeight) / 2;
            } else if (VerticalAlignment == VerticalAlignment.Bottom) {
                point.Y += contentRect.Height - textHeight;
            }

            _textBlock.Paint(canvas, point, new TextPaintOptions { Edging = SKFontEdging.Antialias });
        }

        /// <summary>
        /// Lays out the bar and its label as one block, totalRect, as wide as the wider of the two,
        /// aligns that block within the content area, and right-aligns both bar and label inside
        /// it.
        /// </summary>
        private void DrawGraphic(SKCanvas canvas, SKRect contentRect) {
            var halfNib = _paintGraphic.StrokeWidth / 2.0f;
            _paintGraphic.Color = ForegroundColor.ToMapsui().ToSkia(Opacity / 100.0f);
            _style.FontSize = FontSize;
            _style.TextColor = ForegroundColor.ToMapsui().ToSkia(Opacity / 100.0f);
            // Caps the bar length the widget may choose, so the bar fits within the content width.
            _scaleBarWidget.MaxWidth = contentRect.Width;

            var (length, text, textLeft, textRight) = _scaleBarWidget.GetScaleBarLengthAndText(MapControl.Viewport);
            // Bar length plus one stroke width covers the square caps at both ends, e.g. a
            // 120-pixel bar takes 122 pixels.
            var contentWidth = length + _paintGraphic.StrokeWidth;
            // Vertical space reserved for the nibs and bar: 5 * 2 + 5 = 15 pixels.
            const int contentHeight = SCALE_NIB * 2 + GAP;

            _textBlock.Clear();
            _textBlock.Alignment = TextAlignment.Left;
            _textBlock.AddText(text, _style);
            var width = _textBlock.MeasuredWidth;
            var height = _textBlock.MeasuredHeight + GAP;

            // Height is the label height plus GAP plus the reserved 15; e.g. a label 40 wide and a
            // bar 122 wide give a block 122 wide.
            var totalRect = new SKRect(contentRect.Left, contentRect.Top, contentRect.Left + Math.Max(contentWidth, width), contentRect.Top + contentHeight + height);

            // The offset becomes negative when the block is wider or taller than the content,
            // which pushes the block past the left or top edge into the clip.
            if (HorizontalAlignment == TextAlignment.Center) {
                totalRect.Offset((contentRect.Width - totalRect.Width) / 2, 0);
            } else if (HorizontalAlignment == TextAlignment.Right) {
                totalRect.Offset(contentRect.Width - totalRect.Width, 0);
            }

            if (VerticalAlignment == VerticalAlignment.Center) {
                totalRect.Offset(0, (contentRect.Height - totalRect.Height) / 2);
            } else if (VerticalAlignment == VerticalAlignment.Bottom) {
                totalRect.Offset(0, contentRect.Height - totalRect.Height);
            }

            //Draw left nib
            float x0 = totalRect.Left + (totalRect.Width - contentWidth) + halfNib;
            // The bar is right-aligned in the block: with block width 122 and contentWidth 122 the
            // first nib sits at left + 1, half a stroke in, and a 150-wide label shifts it right
            // by 28; the nibs hang SCALE_NIB pixels down from the label's bottom edge.
            var y0 = totalRect.Top + height;
            var x1 = x0;
            var y1 = y0 + SCALE_NIB;
            canvas.DrawLine(x0, y0, x1, y1, _paintGraphic);

            //Draw bar
            x0 = x1;
            // The bar runs along the lower ends of the nibs, from the first nib to length pixels
            // to its right.
            y0 = y1;
            x1 = x0 + length;
            var y = y0;
            canvas.DrawLine(x0, y0, x1, y, _paintGraphic);

            //Draw right nib 
            x0 = x1;
            // The right nib covers the same vertical range as the left one, at the bar's right
            // end.
            var y2 = totalRect.Top + height;
            x1 = x0;
            var y3 = y1;
            canvas.DrawLine(x0, y2, x1, y3, _paintGraphic);

            //Draw text
            var point = new SKPoint(totalRect.Left + (totalRect.Width - width), totalRect.Top);
            // The label starts at the block's right edge minus its width, so it ends flush with
            // the block's right edge and with the bar's right end when the bar is the wider part.
            _textBlock.Paint(canvas, point, new TextPaintOptions { Edging = SKFontEdging.Antialias });
        }
    }
}
