/*
 * Draws a print-layout label onto a SkiaSharp canvas and exposes its settings to property editors.
 * Each setter stores a value and raises PropertyChanged only when the value actually changes. The
 * constructor subscribes the item to its own event, so a change to any listed property calls
 * Redraw, which ends in DrawImpl. GetEditors builds the editor view models once, reloads them with
 * the current values on every call, and the editors write changes back through setter lambdas.
 * DrawImpl insets the given rectangle for border, background and padding, lays out wrapped text in
 * a reused TextBlock, and shifts that text for vertical alignment.
 */
using System;
using System.Collections.Generic;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Editors;
using Mapsui.Rendering.Skia;
using MahApps.Metro.IconPacks;
using CalroNia.Wpf.Extensions;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using iSiMAN5.App.Controls.Map.Rendering;
using NaturalSort.Extension;
using SkiaSharp;
using Topten.RichTextKit;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using Style = Topten.RichTextKit.Style;
using TextAlignment = Topten.RichTextKit.TextAlignment;
using TextBlock = Topten.RichTextKit.TextBlock;

namespace iSiMAN5.App.Controls.Map.PrintItems
{
    class LabelItem : SkElementItemBase
    {
        /// <summary>
        /// Created on the first GetEditors call and then kept, so the ListBoxItem instances that
        /// the selection lambdas compare against stay the same objects between calls.
        /// </summary>
        private List<EditorBase<LabelItem>> _editors;
        /// <summary>
        /// Installed font families, built once per item in the constructor. The font combo box
        /// lists these entries and also looks the current Font up among them.
        /// </summary>
        private readonly ObservableCollection<ListBoxTextItem<string>> _availableFonts;
        /// <summary>
        /// Reused for every draw. DrawImpl clears it before adding the current text, so text from
        /// earlier redraws never builds up in the layout.
        /// </summary>
        private readonly TextBlock _textBlock = new()
        {
            FontMapper = NormalWidthFontMapper.Default
        };
        /// <summary>
        /// Stroke-only paint whose width and colour are set on every draw from BorderSize and the
        /// colour logic in DrawImpl.
        /// </summary>
        private readonly SKPaint _borderPaint = new()
        {
            Style = SKPaintStyle.Stroke
        };
        /// <summary>
        /// Its colour is set on each draw, and it is used only when BackgroundColor is not
        /// transparent.
        /// </summary>
        private readonly SKPaint _backgroundPaint = new()
        {
            Style = SKPaintStyle.StrokeAndFill
        };

        /// <summary>
        /// Sets the default size of 200 by 50 and the padding of 5 before subscribing to
        /// PropertyChanged, so any events these assignments raise reach no handler in this class
        /// and cause no Redraw.
        /// </summary>
        public LabelItem()
        {
            Name = LocalizationHelper.GetLocalized("LabelItemName");
            Width = 200;
            Height = 50;
            Padding = 5;
            // Sorts family names with a natural sort under the current culture. Each entry uses
            // the family name both as its value and as its shown text.
            _availableFonts = SkiaSharp.SKFontManager.Default.FontFamilies.OrderBy(x => x,
                StringComparer.CurrentCulture.WithNaturalSort()).Select(x => new ListBoxTextItem<string>(x, x)).ToObservableCollection();

            // Subscribing to its own event means every change path, whether from code or from an
            // auto-updating editor, ends in PropertyChangedHandler.
            PropertyChanged += PropertyChangedHandler;
        }

        /// <summary>
        /// Derived from Text, so it is left out of XML serialization. Each Environment.NewLine
        /// becomes a space, which gives a one-line summary: "A\r\nB" becomes "A B".
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override string Description => Text?.Replace(Environment.NewLine, " ");

        private string _text;
        public string Text
        {
            get => _text;
            set
            {
                // An ordinal comparison means that assigning equal text raises no event and so
                // causes no redraw.
                if (string.Equals(_text, value, StringComparison.Ordinal))
                    return;
                _text = value;
                // Description is computed from Text, so listeners are told that it changed as
                // well.
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(Text));
            }
        }

        private string _font = "Arial";
        public string Font
        {
            get => _font;
            set
            {
                if (string.Equals(_font, value, StringComparison.Ordinal))
                    return;
                _font = value;
                OnPropertyChanged(nameof(Font));
            }
        }

        private Color _foregroundColor = Colors.Black;
        public Color ForegroundColor
        {
            get => _foregroundColor;
            set
            {
                if (Color.Equals(_foregroundColor, value))
                    return;
                _foregroundColor = value;
                OnPropertyChanged(nameof(ForegroundColor));
            }
        }

        private int _fontSize = 14;
        public int FontSize
        {
            get => _fontSize;
            set
            {
                if (_fontSize == value)
                    return;
                _fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        /// <summary>
        /// A percentage where 100 is fully opaque. DrawImpl divides it by 100 to get the alpha
        /// factor, so 70 becomes 0.7.
        /// </summary>
        private int _foregroundOpacity = 100;
        public int ForegroundOpacity
        {
            get => _foregroundOpacity;
            set
            {
                if (_foregroundOpacity == value)
                    return;
                _foregroundOpacity = value;
                OnPropertyChanged(nameof(ForegroundOpacity));
            }
        }

        /// <summary>
        /// A percentage like ForegroundOpacity. DrawImpl applies it to both the background colour
        /// and the border colour.
        /// </summary>
        private int _backgroundOpacity = 100;
        public int BackgroundOpacity
        {
            get => _backgroundOpacity;
            set
            {
                if (_backgroundOpacity == value)
                    return;
                _backgroundOpacity = value;
                OnPropertyChanged(nameof(BackgroundOpacity));
            }
        }

        private bool _formatBold;
        public bool FormatBold
        {
            get => _formatBold;
            set
            {
                if (_formatBold == value)
                    return;
                _formatBold = value;
                OnPropertyChanged(nameof(FormatBold));
            }
        }

        private bool _formatItalic;
        public bool FormatItalic
        {
            get => _formatItalic;
            set
            {
                if (_formatItalic == value)
                    return;
                _formatItalic = value;
                OnPropertyChanged(nameof(FormatItalic));
            }
        }

        private bool _formatUnderline;
        public bool FormatUnderline
        {
            get => _formatUnderline;
            set
            {
                if (_formatUnderline == value)
                    return;
                _formatUnderline = value;
                OnPropertyChanged(nameof(FormatUnderline));
            }
        }

        /// <summary>
        /// This is the RichTextKit alignment type, and it is handed straight to the TextBlock at
        /// draw time.
        /// </summary>
        private TextAlignment _horizontalAlignment = TextAlignment.Left;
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
        /// This is the WPF enum. DrawImpl treats only Center and Bottom specially, so any other
        /// value, including Stretch, draws the text from the top.
        /// </summary>
        private System.Windows.VerticalAlignment _verticalAlignment = System.Windows.VerticalAlignment.Top;
        public System.Windows.VerticalAlignment VerticalAlignment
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
        /// Builds the editors lazily, then loads the current property values into them on every
        /// call. The result is a new list each time, but it holds the same editor instances.
        /// </summary>
        protected override List<EditorBase> GetEditors()
        {
            if (_editors is null)
                _editors = CreateEditors();

            _editors.ForEach(x => x.Load(this));
            return _editors.Cast<EditorBase>().ToList();
        }

        /// <summary>
        /// Builds the icon lists first, because the editor getters and setters close over these
        /// exact ListBoxItem objects and test selection by reference through Contains.
        /// </summary>
        private List<EditorBase<LabelItem>> CreateEditors()
        {
            // The index order matters: 0 is bold, 1 is italic and 2 is underline. Both the getter
            // and the setter of the format editor read these positions.
            var formatItems = new List<ListBoxItem>
            {
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Bold"),
                    Content = new PackIconMaterial()
                    {
                        Kind = PackIconMaterialKind.FormatBold
                    }
                },
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Italic"),
                    Content = new PackIconMaterial()
                    {
                        Kind = PackIconMaterialKind.FormatItalic
                    }
                },
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Underline"),
                    Content = new PackIconMaterial()
                    {
                        Kind = PackIconMaterialKind.FormatUnderline
                    }
                },
            };
            var horizontalAlignmentItems = new List<ListBoxItem>
            {
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Left"),
                    Content = new PackIconMaterial
                    {
                        Kind = PackIconMaterialKind.FormatAlignLeft
                    }
                },
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Center"),
                    Content = new PackIconMaterial
                    {
                        Kind = PackIconMaterialKind.FormatAlignCenter
                    }
                },
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Right"),
                    Content = new PackIconMaterial
                    {
                        Kind = PackIconMaterialKind.FormatAlignRight
                    }
                },
            };
            var verticalAlignmentItems = new List<ListBoxItem>
            {
                new()
                {
                    ToolTip  = LocalizationHelper.GetLocalized("Top"),
                    Content = new PackIconMaterial()
                    {
                        Kind = PackIconMaterialKind.AlignVerticalTop
                    }
                },
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Middle"),
                    Content = new PackIconMaterial()
                    {
                        Kind = PackIconMaterialKind.AlignVerticalCenter
                    }
                },
                new()
                {
                    ToolTip = LocalizationHelper.GetLocalized("Bottom"),
                    Content = new PackIconMaterial()
                    {
                        Kind = PackIconMaterialKind.AlignVerticalBottom
                    }
                },
            };

            // The text editor is multiline and auto-height. The three colour editors read and
            // write the item's colours directly.
            var li = new List<EditorBase<LabelItem>>
            {
                new TextEditorViewModel<LabelItem>("LabelItemText", x => x.Text,
                    (o, val) => o.Text = val)
                {
                    AllowMultiline = true,
                    Height = double.NaN
                },
                new ColorEditorViewModel<LabelItem>("ForegroundColor", x => x.ForegroundColor,
                    (o, val) => o.ForegroundColor = val),
                new ColorEditorViewModel<LabelItem>("BackgroundColor", x => x.BackgroundColor,
                    (o, val) => o.BackgroundColor = val),
                new ColorEditorViewModel<LabelItem>("BorderColor", x => x.BorderColor,
                    (o, val) =>  o.BorderColor = val)
            };

            // The getter returns null when Font names a family that is not in the installed list.
            // A null selection passes null into Font through val?.Value.
            li.Add(new ComboboxEditorSimpleViewModel<LabelItem, ListBoxTextItem<string>>(
                "Font", "Text", _availableFonts,
                x => _availableFonts.FirstOrDefault(a => a.Value == x.Font),
                (o, val, text) => o.Font = val?.Value));

            // This is a multi-select list that maps each selected icon to one style flag. With
            // nothing selected, all three flags become false.
            li.Add(new ListBoxEditorViewModel<LabelItem>("TextFormat",
                formatItems.ToObservableCollection(),
                x =>
                {
                    var res = new List<ListBoxItem>();
                    if (x.FormatBold)
                        res.Add(formatItems[0]);
                    if (x.FormatItalic)
                        res.Add(formatItems[1]);
                    if (x.FormatUnderline)
                        res.Add(formatItems[2]);
                    return res;
                },
                (o, val) =>
                {
                    // Each flag is set from whether its icon is in the selection. Flags whose
                    // value does not change raise no event because of the setter guards.
                    o.FormatBold = val.Contains(formatItems[0]);
                    o.FormatItalic = val.Contains(formatItems[1]);
                    o.FormatUnderline = val.Contains(formatItems[2]);
                })
            {
                ShowTitle = false,
                MultipleSelection = true,
            });

            // This is a single-choice list. The getter always returns exactly one item and falls
            // back to Left for any alignment that is not Right or Center.
            li.Add(new ListBoxEditorViewModel<LabelItem>("HorizontalAlignment",
                horizontalAlignmentItems.ToObservableCollection(),
                x =>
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
                    // Center or Right is chosen only when exactly one item is selected. An empty
                    // selection or a multiple selection results in Left.
                    if (val.Count == 1 && val.Contains(horizontalAlignmentItems[1]))
                        o.HorizontalAlignment = TextAlignment.Center;
                    else if (val.Count == 1 && val.Contains(horizontalAlignmentItems[2]))
                        o.HorizontalAlignment = TextAlignment.Right;
                    else
                        o.HorizontalAlignment = TextAlignment.Left;
                })
            {
                ShowTitle = false
            });

            // Mirrors the horizontal editor. Any alignment other than Bottom or Center shows as
            // Top, and any selection that is not exactly one item sets Top.
            li.Add(new ListBoxEditorViewModel<LabelItem>("VerticalAlignment",
                verticalAlignmentItems.ToObservableCollection(),
                x =>
                {
                    var res = new List<ListBoxItem>();
                    if (x.VerticalAlignment == System.Windows.VerticalAlignment.Bottom)
                        res.Add(verticalAlignmentItems[2]);
                    else if (x.VerticalAlignment == System.Windows.VerticalAlignment.Center)
                        res.Add(verticalAlignmentItems[1]);
                    else
                        res.Add(verticalAlignmentItems[0]);
                    return res;
                },
                (o, val) =>
                {
                    if (val.Count == 1 && val.Contains(verticalAlignmentItems[1]))
                        o.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    else if (val.Count == 1 && val.Contains(verticalAlignmentItems[2]))
                        o.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    else
                        o.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                })
            {
                ShowTitle = false
            });

            // BorderSize and Padding are limited to 30 in the editor. FontSize runs from 1 to 50.
            // The opacity sliders move in steps of 10 percent.
            li.Add(new SliderEditorViewModel<LabelItem>("BorderSize", x => x.BorderSize,
                (o, val) => o.BorderSize = val)
            {
                Max = 30
            });
            li.Add(new SliderEditorViewModel<LabelItem>("Padding", x => x.Padding,
                (o, val) => o.Padding = val)
            {
                Max = 30
            });
            li.Add(new SliderEditorViewModel<LabelItem>("FontSize", x => x.FontSize,
                (o, val) => o.FontSize = val)
            {
                Min = 1,
                Max = 50
            });
            li.Add(new SliderEditorViewModel<LabelItem>("ForegroundOpacity", x => x.ForegroundOpacity,
                (o, val) => o.ForegroundOpacity = val)
            {
                Step = 10
            });
            li.Add(new SliderEditorViewModel<LabelItem>("BackgroundOpacity", x => x.BackgroundOpacity,
                (o, val) => o.BackgroundOpacity = val)
            {
                Step = 10
            });

            // AutoUpdate makes each editor write its value as soon as it changes, which triggers
            // an immediate redraw. A NaN width lets WPF size the editor automatically.
            li.ForEach(x =>
            {
                x.AutoUpdate = true;
                x.Width = double.NaN;
            });

            return li;
        }

        /// <summary>
        /// Only the properties used by DrawImpl trigger a redraw. Description and other base
        /// properties are ignored, and a Text change still redraws through its own event.
        /// </summary>
        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Text):
                case nameof(ForegroundColor):
                case nameof(BackgroundColor):
                case nameof(BorderColor):
                case nameof(FontSize):
                case nameof(ForegroundOpacity):
                case nameof(BackgroundOpacity):
                case nameof(BorderSize):
                case nameof(FormatBold):
                case nameof(FormatItalic):
                case nameof(FormatUnderline):
                case nameof(HorizontalAlignment):
                case nameof(VerticalAlignment):
                case nameof(Padding):
                case nameof(Font):
                    Redraw();
                    break;
            }
        }

        protected override void DrawImpl(SKCanvas canvas, SKRect rect)
        {
            // A stroke is centred on its path, so the border rectangle is inset by half the border
            // width. This puts the outer edge of the stroke on rect. For example, BorderSize 4 on
            // a 0..200 by 0..50 rect gives 2..198 by 2..48.
            var halfBorderSize = BorderSize / 2f;
            var borderRect = new SKRect(rect.Left + halfBorderSize, rect.Top + halfBorderSize,
                rect.Right - halfBorderSize, rect.Bottom - halfBorderSize);
            // The inside of the border. Continuing the example, this is 4..196 by 4..46.
            var backgroundRect = new SKRect(rect.Left + BorderSize, rect.Top + BorderSize,
                rect.Right - BorderSize, rect.Bottom - BorderSize);
            // Also inset by Padding. With Padding 5, the text area is 9..191 by 9..41, which is
            // 182 wide and 32 high.
            var textRect = new SKRect(rect.Left + BorderSize + Padding, rect.Top + BorderSize + Padding,
                rect.Right - BorderSize - Padding, rect.Bottom - BorderSize - Padding);

            // A zero border draws nothing, and the background then fills rect completely.
            if (BorderSize > 0)
            {
                _borderPaint.StrokeWidth = BorderSize;
                _borderPaint.Color = BorderColor.ToMapsui().ToSkia(BackgroundOpacity / 100f);
                canvas.DrawRect(borderRect, _borderPaint);
            }

            // Clipping to the area inside the border keeps text that overflows vertically or
            // horizontally from painting over the border.
            canvas.ClipRect(backgroundRect);

            // A fully transparent background skips the fill. Any other colour is drawn with
            // BackgroundOpacity applied as its alpha.
            if (BackgroundColor != Colors.Transparent)
            {
                _backgroundPaint.Color = BackgroundColor.ToMapsui().ToSkia(BackgroundOpacity / 100f);
                canvas.DrawRect(backgroundRect, _backgroundPaint);
            }

            // Bold maps to weight 700 and regular to weight 400. The text colour carries the
            // foreground opacity, so 50 percent black draws at half alpha.
            var style = new Style
            {
                FontFamily = Font,
                FontSize = FontSize,
                TextColor = ForegroundColor.ToMapsui().ToSkia(ForegroundOpacity / 100f),
                FontWeight = FormatBold ? 700 : 400,
                FontItalic = FormatItalic,
                Underline = FormatUnderline ? UnderlineStyle.Solid : UnderlineStyle.None,
            };
            _textBlock.Clear();
            _textBlock.Alignment = HorizontalAlignment;
            // Lines wrap at the width of the text area, for example 182 in the example above.
            _textBlock.MaxWidth = textRect.Width;
            var text = Text;
            if (!string.IsNullOrEmpty(text))
            {
                // Windows line endings become single newlines so that each break is counted once.
                text = text.Replace("\r\n", "\n");
            }

            _textBlock.AddText(text, style);

            SKPoint point = new(textRect.Left, textRect.Top);
            // MeasuredHeight is the height after wrapping. With a text area 32 high and text
            // measuring 17, Center moves the text down by 7.5 and Bottom by 15. Text taller than
            // the area gets a negative offset and is clipped.
            var measuredHeight = _textBlock.MeasuredHeight;
            if (VerticalAlignment == System.Windows.VerticalAlignment.Center)
                point.Y += (textRect.Height - measuredHeight) / 2;
            else if (VerticalAlignment == System.Windows.VerticalAlignment.Bottom)
                point.Y += textRect.Height - measuredHeight;

            // Draws at the aligned top-left corner with antialiased glyph edges.
            _textBlock.Paint(canvas, point, new TextPaintOptions()
            {
                Edging = SKFontEdging.Antialias,
            });
        }
    }
}
