/*
 * Draws a picture read from an image file into a print layout element, inside a border, a
 * background and padding, with opacity, alignment and a scaling mode applied. The bitmap is
 * decoded lazily from Path on first use and cached until Path changes. A set of editors, built
 * once and reloaded on every request, pushes user changes into the properties. Each property
 * raises a change notification, and the handler wired in the constructor turns it into a redraw
 * through DrawImpl.
 */
namespace iSiMAN5.App.Controls.Map.PrintItems;

using global::Mapsui.Rendering.Skia;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Global.Editors;
using MahApps.Metro.IconPacks;
using SkiaSharp;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using TextAlignment = global::Topten.RichTextKit.TextAlignment;

internal class ImageItem : SkElementItemBase
{
  /// <summary>
  /// Built on the first GetEditors call and reused afterwards, so the editors and their list items
  /// keep their identity between requests.
  /// </summary>
  private List<EditorBase<ImageItem>> _editors;
  private string path;
  /// <summary>
  /// Percentage from 0 to 100; drawing divides it by 100 to get the alpha factor for the border,
  /// background and image alike.
  /// </summary>
  private int opacity = 100;
  private TextAlignment horizontalAlignment = TextAlignment.Left;
  private VerticalAlignment verticalAlignment = VerticalAlignment.Top;
  private ImageScalingMode scalingMode = ImageScalingMode.Fit;
  /// <summary>
  /// Cache for the decoded file; it is disposed and cleared only when Path changes.
  /// </summary>
  private SKBitmap _bitmap;
  private readonly SKPaint _paint = new()
  {
    IsAntialias = false,
    FilterQuality = SKFilterQuality.High
  };
  private readonly SKPaint _borderPaint = new()
  {
    Style = SKPaintStyle.Stroke
  };
  private readonly SKPaint _backgroundPaint = new()
  {
    Style = SKPaintStyle.StrokeAndFill
  };

  public ImageItem()
  {
    // Path is still null here, so Bitmap yields null and the 200 by 200 default is taken; with a
    // bitmap, an 800 by 400 image would give 200 by 100.
    Name = LocalizationHelper.GetLocalized("ImageItemName");
    if (Bitmap != null)
    {
      (Width, Height) = ComputeFitDimensions(200, 200, Bitmap.Width, Bitmap.Height);
    }
    else
    {
      Width = 200;
      Height = 200;
    }

    // Attached last, so every later property change, including edits from the editors, leads to a
    // redraw.
    PropertyChanged += PropertyChangedHandler;
  }

  [XmlIgnore]
  public override string Description => Path;

  public string Path
  {
    get => path;
    set
    {
      // Setting the same path again is ignored, so the cached bitmap is not thrown away and
      // decoded again.
      if (string.Equals(path, value, StringComparison.Ordinal))
      {
        return;
      }

      path = value;
      OnPropertyChanged(nameof(Description));
      // Raising Path last runs the handler that disposes the old bitmap, so the next Bitmap read
      // decodes the new file.
      OnPropertyChanged(nameof(Bitmap));
      OnPropertyChanged(nameof(Path));
    }
  }

  public int Opacity
  {
    get => opacity;
    set
    {
      if (opacity == value)
      {
        return;
      }

      opacity = value;
      OnPropertyChanged(nameof(Opacity));
    }
  }

  public TextAlignment HorizontalAlignment
  {
    get => horizontalAlignment;
    set
    {
      if (horizontalAlignment == value)
      {
        return;
      }

      horizontalAlignment = value;
      OnPropertyChanged(nameof(HorizontalAlignment));
    }
  }

  public VerticalAlignment VerticalAlignment
  {
    get => verticalAlignment;
    set
    {
      if (verticalAlignment == value)
      {
        return;
      }

      verticalAlignment = value;
      OnPropertyChanged(nameof(VerticalAlignment));
    }
  }

  public ImageScalingMode ScalingMode
  {
    get => scalingMode;
    set
    {
      if (scalingMode == value)
      {
        return;
      }

      scalingMode = value;
      OnPropertyChanged(nameof(ScalingMode));
    }
  }

  [XmlIgnore]
  private SKBitmap Bitmap
  {
    get
    {
      // A missing file leaves the cache null, so the existence check is repeated on each access
      // until the file appears or the path changes.
      if (_bitmap == null && Path != null && File.Exists(Path))
      {
        _bitmap = SKBitmap.Decode(Path);
      }

      return _bitmap;
    }
  }

  protected override List<EditorBase> GetEditors()
  {
    if (_editors == null)
    {
      _editors = CreateEditors();
    }

    // Every call reloads the editors from the current state, because the property values may have
    // changed since they were created.
    foreach (EditorBase<ImageItem> editor in _editors)
    {
      editor.Load(this);
    }
    return _editors.Cast<EditorBase>().ToList();
  }

  private List<EditorBase<ImageItem>> CreateEditors()
  {
    // The order Left, Center, Right matters: the getter and setter of the horizontal editor below
    // find items by index 0, 1 and 2.
    List<ListBoxItem> horizontalAlignmentItems =
    [
      new ListBoxItem
      {
        ToolTip = LocalizationHelper.GetLocalized("Left"),
        Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignLeft }
      },
      new ListBoxItem
      {
        ToolTip = LocalizationHelper.GetLocalized("Center"),
        Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignCenter }
      },
      new ListBoxItem
      {
        ToolTip = LocalizationHelper.GetLocalized("Right"),
        Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignRight }
      }
    ];

    // The order Top, Middle, Bottom matters: the vertical editor maps indices 0, 1 and 2 to Top,
    // Center and Bottom.
    List<ListBoxItem> verticalAlignmentItems =
    [
      new ListBoxItem
      {
        ToolTip = LocalizationHelper.GetLocalized("Top"),
        Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignTop }
      },
      new ListBoxItem
      {
        ToolTip = LocalizationHelper.GetLocalized("Middle"),
        Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignMiddle }
      },
      new ListBoxItem
      {
        ToolTip = LocalizationHelper.GetLocalized("Bottom"),
        Content = new PackIconMaterial { Kind = PackIconMaterialKind.FormatAlignBottom }
      }
    ];

    ObservableCollection<ListBoxTextItem<ImageScalingMode>> scalingModes =
    [
      new()
      {
        Text = LocalizationHelper.GetLocalized("ScalingModeFit"),
        Value = ImageScalingMode.Fit,
      },
      new()
      {
        Text = LocalizationHelper.GetLocalized("ScalingModeFill"),
        Value = ImageScalingMode.Fill,
      },
      new()
      {
        Text = LocalizationHelper.GetLocalized("ScalingModeOriginal"),
        Value = ImageScalingMode.Original,
      },
    ];

    List<EditorBase<ImageItem>> result =
    [
      new PathEditorViewModel<ImageItem>(
              "ImageItemPath",
              x => x.Path,
              (o, val) => o.Path = val,
              true)
      {
        AllowMultiline = true,
        Height = double.NaN,
        OpenFileDialogFilter = LocalizationHelper.GetLocalized("Images") + "|*.png;*.jpg;*.jpeg;*.bmp;*.gif"
      },

      new ColorEditorViewModel<ImageItem>(
              "BackgroundColor",
              x => x.BackgroundColor,
              (o, val) => o.BackgroundColor = val,
              true),

      new ColorEditorViewModel<ImageItem>(
              "BorderColor",
              x => x.BorderColor,
              (o, val) => o.BorderColor = val,
              true),

      new ComboboxEditorSimpleViewModel<ImageItem,ListBoxTextItem<ImageScalingMode>>(
              "ScalingMode",
              "Text",
              scalingModes,
              x => scalingModes.FirstOrDefault(a => a.Value == ScalingMode),
              (o, val, text) => o.ScalingMode = val.Value,
              true),

      new ListBoxEditorViewModel<ImageItem>(
              "HorizontalAlignment",
              horizontalAlignmentItems.ToObservableCollection(),
              x =>
              {
                List<ListBoxItem> selectedItems = [];
                if (x.HorizontalAlignment == TextAlignment.Right)
                {
                  selectedItems.Add(horizontalAlignmentItems[2]);
                }
                else if (x.HorizontalAlignment == TextAlignment.Center)
                {
                  selectedItems.Add(horizontalAlignmentItems[1]);
                }
                else
                {
                  selectedItems.Add(horizontalAlignmentItems[0]);
                }
                return selectedItems;
              },
              (o, val) =>
              {
                // Anything except exactly one Center or Right item, including an empty selection,
                // falls back to Left.
                if (val.Count == 1 && val.Contains(horizontalAlignmentItems[1]))
                {
                  o.HorizontalAlignment = TextAlignment.Center;
                }
                else if (val.Count == 1 && val.Contains(horizontalAlignmentItems[2]))
                {
                  o.HorizontalAlignment = TextAlignment.Right;
                }
                else
                {
                  o.HorizontalAlignment = TextAlignment.Left;
                }
              },
              true)
      { ShowTitle = false },

      new ListBoxEditorViewModel<ImageItem>(
              "VerticalAlignment",
              verticalAlignmentItems.ToObservableCollection(),
              x =>
              {
                List<ListBoxItem> selectedItems = [];
                if (x.VerticalAlignment == VerticalAlignment.Bottom)
                {
                  selectedItems.Add(verticalAlignmentItems[2]);
                }
                else if (x.VerticalAlignment == VerticalAlignment.Center)
                {
                  selectedItems.Add(verticalAlignmentItems[1]);
                }
                else
                {
                  selectedItems.Add(verticalAlignmentItems[0]);
                }
                return selectedItems;
              },
              (o, val) =>
              {
                // Anything except exactly one Middle or Bottom item, including an empty selection,
                // falls back to Top.
                if (val.Count == 1 && val.Contains(verticalAlignmentItems[1]))
                {
                  o.VerticalAlignment = VerticalAlignment.Center;
                }
                else if (val.Count == 1 && val.Contains(verticalAlignmentItems[2]))
                {
                  o.VerticalAlignment = VerticalAlignment.Bottom;
                }
                else
                {
                  o.VerticalAlignment = VerticalAlignment.Top;
                }
              },
              true)
      { ShowTitle = false },

      new SliderEditorViewModel<ImageItem>(
              "BorderSize",
              x => x.BorderSize,
              (o, val) => o.BorderSize = val,
              true)
      { Max = 30 },

      new SliderEditorViewModel<ImageItem>(
              "Padding",
              x => x.Padding,
              (o, val) => o.Padding = val,
              true)
      { Max = 30 },

      new SliderEditorViewModel<ImageItem>(
              "Opacity",
              x => x.Opacity,
              (o, val) => o.Opacity = val,
              true)
      { Step = 10 },
    ];

    // All editors write back at once and use NaN width, which lets WPF size them automatically.
    result.ForEach(x =>
    {
      x.AutoUpdate = true;
      x.Width = double.NaN;
    });

    return result;
  }

  /// <summary>
  /// Takes the smaller of the two scale ratios so the whole image fits, keeping its aspect ratio;
  /// the cap at 1 means it only ever shrinks. A container of 200 by 200 and an image of 800 by 400
  /// give ratios 0.25 and 0.5, so the result is 200 by 100; an image of 100 by 50 gives a ratio of
  /// 2, capped to 1, so it stays 100 by 50.
  /// </summary>
  private (double, double) ComputeFitDimensions(double containerWidth, double containerHeight, double imageWidth, double imageHeight)
  {
    double ratioX = containerWidth / imageWidth;
    double ratioY = containerHeight / imageHeight;
    double ratio = ratioX < ratioY ? ratioX : ratioY;
    if (ratio > 1)
    {
      ratio = 1;
    }
    return (imageWidth * ratio, imageHeight * ratio);
  }

  private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
  {
    switch (e.PropertyName)
    {
      case nameof(Path):
        // The old bitmap is released before the next Bitmap read decodes the new path.
        _bitmap?.Dispose();
        _bitmap = null;
        Redraw();
        break;

      case nameof(Padding):
      case nameof(BackgroundColor):
      case nameof(BorderSize):
      case nameof(BorderColor):
      case nameof(Opacity):
      case nameof(HorizontalAlignment):
      case nameof(VerticalAlignment):
      case nameof(ScalingMode):
        Redraw();
        break;
    }
  }

  /// <summary>
  /// Builds three nested rectangles, draws the border and then clips to the inner area. It then
  /// paints the background and places the image. With a rect from 0 to 100 and a BorderSize of 4,
  /// the border rect runs from 2 to 98 and the content rect from 4 to 96; a Padding of 5 gives a
  /// padded rect from 9 to 91.
  /// </summary>
  protected override void DrawImpl(SKCanvas canvas, SKRect rect)
  {
    // A stroke is centred on the rectangle edge, so moving the edge in by half the width keeps the
    // whole border inside rect.
    float halfBorderWidth = BorderSize / 2f;
    SKRect borderRect = new(
        rect.Left + halfBorderWidth,
        rect.Top + halfBorderWidth,
        rect.Right - halfBorderWidth,
        rect.Bottom - halfBorderWidth
    );

    SKRect contentRect = new(
        rect.Left + BorderSize,
        rect.Top + BorderSize,
        rect.Right - BorderSize,
        rect.Bottom - BorderSize
    );

    SKRect paddedRect = new(
        rect.Left + BorderSize + Padding,
        rect.Top + BorderSize + Padding,
        rect.Right - BorderSize - Padding,
        rect.Bottom - BorderSize - Padding
    );

    // Draw border
    if (BorderSize > 0)
    {
      _borderPaint.StrokeWidth = BorderSize;
      // The colour's alpha is scaled by Opacity, so 50 draws the border at half strength.
      _borderPaint.Color = BorderColor.ToMapsui().ToSkia(Opacity / 100.0f);
      canvas.DrawRect(borderRect, _borderPaint);
    }

    // Clip to content area inside borders
    canvas.ClipRect(contentRect, SKClipOperation.Intersect);

    // Draw background if set
    if (BackgroundColor != Colors.Transparent)
    {
      _backgroundPaint.Color = BackgroundColor.ToMapsui().ToSkia(Opacity / 100.0f);
      canvas.DrawRect(contentRect, _backgroundPaint);
    }

    // Draw the image inside padded area, clipped
    if (Bitmap is not null)
    {
      // When Skia draws a bitmap, only the paint's alpha takes effect, so black here just carries
      // the opacity.
      _paint.Color = Colors.Black.ToMapsui().ToSkia(Opacity / 100.0f);

      // Fit shrinks the image to the padded area and then aligns it. Fill stretches it over the
      // whole padded area, ignoring aspect ratio and alignment. Original draws it at its own pixel
      // size, aligned, with any overflow cut off by the clip.
      if (ScalingMode == ImageScalingMode.Fit)
      {
        // Compute the dimensions with AspectRatio
        (double imageWidth, double imageHeight) = ComputeFitDimensions(paddedRect.Width, paddedRect.Height, Bitmap.Width, Bitmap.Height);

        using SKBitmap scaled = Bitmap.Resize(new SKSizeI((int)Math.Ceiling(imageWidth), (int)Math.Ceiling(imageHeight)), SKFilterQuality.High);
        // The resized copy is disposed by its using declaration once it has been drawn.
        if (scaled != null)
        {
          DrawBitmap(scaled, canvas, paddedRect);
        }
      }
      else if (ScalingMode == ImageScalingMode.Fill)
      {
        canvas.DrawBitmap(Bitmap, paddedRect, _paint);
      }
      else if (ScalingMode == ImageScalingMode.Original)
      {
        DrawBitmap(Bitmap, canvas, paddedRect);
      }
    }
  }

  /// <summary>
  /// The rect is a struct passed by value, so shifting its Left and Top here does not affect the
  /// caller. Only those two values place the bitmap at its own size. With a width of 100 and a
  /// bitmap 60 wide, Center adds 20 and Right adds 40. A bitmap wider than the area gets a negative
  /// offset, so a centred image overflows evenly on both sides.
  /// </summary>
  private void DrawBitmap(SKBitmap bitmap, SKCanvas canvas, SKRect rect)
  {
    // Horizontal alignment
    if (HorizontalAlignment == TextAlignment.Center)
    {
      rect.Left += (rect.Width - bitmap.Width) / 2;
    }
    else if (HorizontalAlignment == TextAlignment.Right)
    {
      rect.Left += rect.Width - bitmap.Width;
    }

    // Vertical alignment
    if (VerticalAlignment == VerticalAlignment.Center)
    {
      rect.Top += (rect.Height - bitmap.Height) / 2;
    }
    else if (VerticalAlignment == VerticalAlignment.Bottom)
    {
      rect.Top += rect.Height - bitmap.Height;
    }

    // Any alignment other than those handled above leaves the image at the left or top edge.
    canvas.DrawBitmap(bitmap, rect.Left, rect.Top, _paint);
  }
}
