/*
 * Draws the live map onto a print canvas inside an optional border, background fill and inner
 * padding, and offers color and slider editors for those settings. The editors are built once and
 * reloaded from the item each time they are requested. Drawing works from the outside in: border
 * stroke, then background, then a clip and translation to the padded area where the map control's
 * renderer draws all its layers. DrawImpl reads MapControl, so it must be set before drawing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Editors;
using Mapsui.Rendering.Skia;
using Mapsui.UI.Wpf;
using SkiaSharp;

namespace iSiMAN5.App.Controls.Map.PrintItems
{
    internal class MapItem : PrintItemBase
    {
        #region Attributs

        /// <summary>
        /// Both paints are reused across draws; their width and color are set again on every
        /// DrawImpl call.
        /// </summary>
        private readonly SKPaint _borderPaint = new SKPaint { Style = SKPaintStyle.Stroke };
        private readonly SKPaint _backgroundPaint = new SKPaint { Style = SKPaintStyle.StrokeAndFill };
        /// <summary>
        /// Built on first request and kept for the item's lifetime.
        /// </summary>
        private List<EditorBase<MapItem>> _editors;
        private MapControl _mapControl;

        #endregion

        #region Constructeur

        public MapItem()
        {
            Name = "MapItem".GetLocalized() ;
            Removable = false;
        }

        #endregion

        #region Proprietes

        /// <summary>
        /// Not serialized; a change is raised only when a different control is assigned.
        /// </summary>
        [XmlIgnore]
        public MapControl MapControl
        {
            get => _mapControl;
            set
            {
                if (Equals(_mapControl, value))
                {
                    return;
                }

                _mapControl = value;
                OnPropertyChanged("MapControl");
            }
        }

        #endregion

        #region Methodes

        protected override List<EditorBase> GetEditors()
        {
            if (_editors == null)
            {
                _editors = CreateEditors();
            }

            // Loading on every call refreshes the cached editors with the item's current values.
            foreach (var editor in _editors)
            {
                editor.Load(this);
            }

            return _editors.Cast<EditorBase>().ToList();
        }

        private List<EditorBase<MapItem>> CreateEditors()
        {
            var editors = new List<EditorBase<MapItem>>
            {
                new ColorEditorViewModel<MapItem>("BackgroundColor", x => x.BackgroundColor, (o, val) => o.BackgroundColor = val),
                new ColorEditorViewModel<MapItem>("BorderColor", x => x.BorderColor, (o, val) => o.BorderColor = val),
                new SliderEditorViewModel<MapItem>("BorderSize", x => x.BorderSize, (o, val) => o.BorderSize = val) { Max = 30 },
                new SliderEditorViewModel<MapItem>("Padding", x => x.Padding, (o, val) => o.Padding = val) { Max = 30 }
            };
            editors.ForEach(x =>
            {
                x.AutoUpdate = true;
                x.Width = double.NaN;
            });
            return editors;
        }

        protected override void DrawImpl(SKCanvas canvas, SKRect rect)
        {
            // Example: rect 0..100, BorderSize 10, Padding 5. A stroke is centered on its path, so
            // borderRect 5..95 with width 10 covers 0..10 and 90..100; backgroundRect is 10..90
            // and paddingRect 15..85. Float division gives a 1.5 offset for size 3.
            var borderOffset = BorderSize / 2f;
            var borderRect = new SKRect(rect.Left + borderOffset, rect.Top + borderOffset,
                rect.Right - borderOffset, rect.Bottom - borderOffset);
            var backgroundRect = new SKRect(rect.Left + BorderSize, rect.Top + BorderSize,
                rect.Right - BorderSize, rect.Bottom - BorderSize);
            var paddingRect = new SKRect(rect.Left + BorderSize + Padding, rect.Top + BorderSize + Padding,
                rect.Right - BorderSize - Padding, rect.Bottom - BorderSize - Padding);

            // Draw border
            if (BorderSize > 0)
            {
                // Skipped at size 0, since Skia draws a zero stroke width as a hairline.
                _borderPaint.StrokeWidth = BorderSize;
                _borderPaint.Color = BorderColor.ToMapsui().ToSkia();
                canvas.DrawRect(borderRect, _borderPaint);
            }

            // Draw background
            if (BackgroundColor != Colors.Transparent)
            {
                _backgroundPaint.Color = BackgroundColor.ToMapsui().ToSkia();
                canvas.DrawRect(backgroundRect, _backgroundPaint);
            }

            // Clipping before translating keeps the clip in page coordinates; anything drawn
            // outside paddingRect is cut off.
            canvas.ClipRect(paddingRect, operation: SKClipOperation.Intersect);

            // Translate to rect top-left corner
            canvas.Translate(paddingRect.Left, paddingRect.Top);

            var viewport = new Mapsui.Viewport(MapControl.Viewport);
            // Layers are rendered without widgets on a white background.
            MapControl.Renderer.Render(canvas, viewport, MapControl.Map.Layers, new List<Mapsui.Widgets.IWidget>(), Mapsui.Styles.Color.White);
        }

        #endregion
    }
}
