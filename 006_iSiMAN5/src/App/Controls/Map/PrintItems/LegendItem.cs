/*
 * Draws a legend into a rectangle on a Skia canvas: an optional border stroke, a background fill,
 * then one row per category with a coloured square and word-wrapped text, stacked from top to
 * bottom. Categories come from TagItems when TagLegend is set and from TreeItems otherwise; a
 * missing or empty list draws a localized placeholder message instead. Each setter raises
 * PropertyChanged, and the handler attached in the constructor turns the drawing-related property
 * names into Redraw calls. Editors are built once, reloaded from this item on each request, and
 * write values back through the same setters.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using iSiMAN5.App.Controls.Map.Rendering;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Editors;
using Mapsui.Rendering.Skia;
using SkiaSharp;
using Topten.RichTextKit;
using Color = System.Windows.Media.Color;

namespace iSiMAN5.App.Controls.Map.PrintItems
{
    internal class LegendItem : SkElementItemBase
    {
        /// <summary>
        /// These style, text block and paint objects are reused by every draw; DrawImpl and
        /// DrawItem overwrite their colours, sizes and widths each time before use.
        /// </summary>
        private readonly Style _style = new Style { FontFamily = "Arial" };
        private readonly TextBlock _textBlock = new TextBlock { FontMapper = NormalWidthFontMapper.Default };
        private readonly SKPaint _borderPaint = new SKPaint { Style = SKPaintStyle.Stroke };
        private readonly SKPaint _backgroundPaint = new SKPaint { Style = SKPaintStyle.StrokeAndFill };
        private readonly SKPaint _paintItem = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true };
        private Color _foregroundColor = Colors.Black;
        private int _fontSize = 14;
        private List<EditorBase<LegendItem>> _editors;
        private int _opacity = 100;
        private int _squareSize = 20;
        private List<ColorItem> _treeItems;
        private List<ColorItem> _tagItems;
        private bool _tagLegend;
        /// <summary>
        /// GAP serves three purposes: the default padding, the space between a square and its text,
        /// and the vertical space after every row.
        /// </summary>
        private const int GAP = 5;
        private const int MIN_WIDTH = 50;

        public LegendItem()
        {
            Name = LocalizationHelper.GetLocalized("LegendItemName");
            Width = 200;
            Height = 200;
            Padding = GAP;

            PropertyChanged += PropertyChangedHandler;
        }

        /// <summary>
        /// XmlSerializer skips both lists, so they are not written with the layout. The setter
        /// compares by reference, so changing the contents of the same list raises no change.
        /// Neither list name is handled in PropertyChangedHandler, so setting one does not trigger
        /// a redraw.
        /// </summary>
        [XmlIgnore]
        public List<ColorItem> TreeItems
        {
            get => _treeItems;
            set
            {
                if (Equals(TreeItems, value)) return;

                _treeItems = value;
                OnPropertyChanged(nameof(TreeItems));
            }
        }

        [XmlIgnore]
        public List<ColorItem> TagItems
        {
            get => _tagItems;
            set
            {
                if (Equals(TagItems, value)) return;

                _tagItems = value;
                OnPropertyChanged(nameof(TagItems));
            }
        }

        public Color ForegroundColor
        {
            get => _foregroundColor;
            set
            {
                if (Color.Equals(_foregroundColor, value)) return;

                _foregroundColor = value;
                OnPropertyChanged(nameof(ForegroundColor));
            }
        }

        public int FontSize
        {
            get => _fontSize;
            set
            {
                if (_fontSize == value) return;

                _fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        /// <summary>
        /// Opacity is a percentage: every colour is drawn with Opacity / 100 as its alpha factor,
        /// so 100 is fully opaque and 50 is half.
        /// </summary>
        public int Opacity
        {
            get => _opacity;
            set
            {
                if (_opacity == value) return;

                _opacity = value;
                OnPropertyChanged(nameof(Opacity));
            }
        }

        /// <summary>
        /// A SquareSize of 0 hides the squares, but DrawItem still indents the text by GAP.
        /// </summary>
        public int SquareSize
        {
            get => _squareSize;
            set
            {
                if (_squareSize == value) return;

                _squareSize = value;
                OnPropertyChanged(nameof(SquareSize));
            }
        }

        public bool TagLegend
        {
            get => _tagLegend;
            set
            {
                if (_tagLegend == value) return;

                _tagLegend = value;
                OnPropertyChanged(nameof(TagLegend));
            }
        }

        /// <summary>
        /// The editors are created once, then each call reloads their values from this item, so
        /// they show its current state. The list returned is new on every call, but it holds the
        /// same editor instances.
        /// </summary>
        protected override List<EditorBase> GetEditors()
        {
            if (_editors == null)
                _editors = CreateEditors();

            foreach (var item in _editors)
                item.Load(this);

            return _editors.Cast<EditorBase>().ToList();
        }

        private List<EditorBase<LegendItem>> CreateEditors()
        {
            var result = new List<EditorBase<LegendItem>>
            {
                new ColorEditorViewModel<LegendItem>("ForegroundColor", x => x.ForegroundColor,
                    (o, val) => o.ForegroundColor = val),
                new ColorEditorViewModel<LegendItem>("BackgroundColor", x => x.BackgroundColor,
                    (o, val) => o.BackgroundColor = val),
                new ColorEditorViewModel<LegendItem>("BorderColor", x => x.BorderColor,
                    (o, val) => o.BorderColor = val),
                new CheckboxEditorViewModel<LegendItem>("TagLegend", x => x.TagLegend,
                    (o, val) => o.TagLegend = val) { IsToggle = true },
                new SliderEditorViewModel<LegendItem>("BorderSize", x => x.BorderSize,
                    (o, val) => o.BorderSize = val) { Max = 30 },
                new SliderEditorViewModel<LegendItem>("Padding", x => x.Padding,
                    (o, val) => o.Padding = val) { Max = 30 },
                new SliderEditorViewModel<LegendItem>("FontSize", x => x.FontSize,
                    (o, val) => o.FontSize = val) { Min = 1, Max = 50 },
                new SliderEditorViewModel<LegendItem>("Opacity", x => x.Opacity,
                    (o, val) => o.Opacity = val) { Step = 10 },
                new SliderEditorViewModel<LegendItem>("SquareSize", x => x.SquareSize,
                    (o, val) => o.SquareSize = val) { Step = 1, Min = 0, Max = 50 }
            };

            // With AutoUpdate set, an editor change is applied to the item without a separate
            // confirm step. A NaN width lets WPF size each editor automatically.
            result.ForEach(x =>
            {
                x.AutoUpdate = true;
                x.Width = double.NaN;
            });

            return result;
        }

        /// <summary>
        /// Only these names lead to Redraw; any other property change is ignored here.
        /// </summary>
        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ForegroundColor):
                case nameof(BackgroundColor):
                case nameof(FontSize):
                case nameof(Opacity):
                case nameof(BorderColor):
                case nameof(BorderSize):
                case nameof(SquareSize):
                case nameof(Padding):
                case nameof(TagLegend):
                    Redraw();
                    break;
            }
        }

        protected override void DrawImpl(SKCanvas canvas, SKRect rect)
        {
            // The border stroke is centred on its path, so fullRect sits half a stroke inside the
            // bounds. Example with bounds 0..200, BorderSize 4 and Padding 5: the stroke path runs
            // at 2 and covers 0..4, bordered spans 4..196, and paddedRect spans 9..191.
            var border = BorderSize / 2f;
            var fullRect = new SKRect(rect.Left + border, rect.Top + border,
                rect.Right - border, rect.Bottom - border);
            var bordered = new SKRect(rect.Left + BorderSize, rect.Top + BorderSize,
                rect.Right - BorderSize, rect.Bottom - BorderSize);
            var paddedRect = new SKRect(rect.Left + BorderSize + Padding,
                rect.Top + BorderSize + Padding, rect.Right - BorderSize - Padding,
                rect.Bottom - BorderSize - Padding);

            if (BorderSize > 0)
            {
                _borderPaint.StrokeWidth = BorderSize;
                _borderPaint.Color = BorderColor.ToMapsui().ToSkia(Opacity / 100f);
                canvas.DrawRect(fullRect, _borderPaint);
            }

            // Clipping to the inner edge of the border keeps the background, the rows and any text
            // overflow inside the border.
            canvas.ClipRect(bordered, SKClipOperation.Intersect);

            // A transparent background is skipped entirely instead of being drawn with zero alpha.
            if (BackgroundColor != Colors.Transparent)
            {
                _backgroundPaint.Color = BackgroundColor.ToMapsui().ToSkia(Opacity / 100f);
                canvas.DrawRect(bordered, _backgroundPaint);
            }


            _style.FontSize = FontSize;
            _style.TextColor = ForegroundColor.ToMapsui().ToSkia(Opacity / 100f);

            // MaxWidth set here applies to the placeholder text only; DrawItem clears the block
            // and sets its own width for each row.
            _textBlock.Clear();
            _textBlock.MaxWidth = paddedRect.Width;

            var items = TagLegend ? TagItems : TreeItems;
            if (items == null || items.Count == 0)
            {
                _textBlock.AddText(LocalizationHelper.GetLocalized("Messages.LegendNotDefined"),
                    _style);
                var point = new SKPoint(paddedRect.Left, paddedRect.Top);
                _textBlock.Paint(canvas, point, new TextPaintOptions { Edging = SKFontEdging.Antialias });
            }
            else
            {
                var top = paddedRect.Top;
                var left = paddedRect.Left;
                // Each call returns that row's height plus GAP, which moves top down for the next
                // row. Rows that run past the bottom are cut off by the clip.
                foreach (var item in items) top += DrawItem(canvas, item, top, left, paddedRect.Width);
            }
        }

        private float DrawItem(SKCanvas canvas, ColorItem item, float top, float left,
            float width)
        {
            // The wrap width is never below 2 × SquareSize or MIN_WIDTH. Example: with width 180
            // and SquareSize 20 it is 180 − 20 − 5 = 155. With width 60 it becomes 50 instead of
            // 35, so the text can run past the padded edge into the clip.
            var textWidth = System.Math.Max(width - SquareSize - GAP,
                System.Math.Max(2 * SquareSize, MIN_WIDTH));

            _textBlock.Clear();
            _textBlock.MaxWidth = textWidth;
            _textBlock.AddText(item.Text, _style);
            var textHeight = _textBlock.MeasuredHeight;
            // The row is as tall as the larger of the square and the wrapped text, and the smaller
            // of the two is centred vertically. Example: with a square of 20 and text 34 high, the
            // row is 34, the text starts at top and the square starts at top + 7.
            var height = System.Math.Max(SquareSize, textHeight);
            var point = new SKPoint((left + SquareSize) + GAP,
                top + (height - textHeight) / 2);
            _textBlock.Paint(canvas, point, new TextPaintOptions { Edging = SKFontEdging.Antialias });

            if (SquareSize > 0)
            {
                _paintItem.Color = item.DisplayColor.ToMapsui().ToSkia(Opacity / 100f);
                canvas.DrawRect(left, top + (height - SquareSize) / 2f, SquareSize, SquareSize,
                    _paintItem);
            }

            // GAP is added after every row, including the last.
            return height + GAP;
        }
    }
}
