/*
 * Holds the drawing, label and per-value fill settings of a vector layer, and raises a change
 * notification from every setter only when the value really changes. The layer data is either
 * referenced on disk through Path, or packed as zip bytes in VectorFile by
 * SaveVectorFilesToDatabase. FilePath hides that difference: for packed data it unpacks once into
 * a temporary folder on first read and returns that copy afterwards. CreateStyle turns the current
 * settings into a Mapsui style collection, with a per-feature theme (point symbol, default vector
 * style or per-value polygon fill) followed by an optional label style.
 */
using iSiMAN5.App.Controls.Map;
using iSiMAN5.App.Extensions;
using Mapsui.Geometries;
using Mapsui.Styles;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using Path = System.IO.Path;
using Color = System.Windows.Media.Color;
using Pen = Mapsui.Styles.Pen;
using Brush = Mapsui.Styles.Brush;

namespace iSiMAN5.App.Model.Settings.Map;

public abstract class VectorLayer : BaseLayer
{
	/// <summary>
	/// Compared against lower-cased file extensions when packing a shapefile, so files that share
	/// the base name but have any other extension are left out of the archive.
	/// </summary>
	private static readonly string[] SHAPEFILE_EXTENSIONS = { ".shp", ".shx", ".dbf", ".prj", ".sidx", ".cpg", ".cst" };

	[XmlIgnore]
	public abstract List<string> DataColumns { get; }
	[XmlIgnore]
	public abstract bool ProviderLoaded { get; }

	private string path;
	private int crs;
	private int? minScale;
	private int? maxScale;
	private bool containsPoint;
	private bool containsLine;
	private bool containsPolygon;
	private byte[] vectorFile;
	/// <summary>
	/// Holds the extracted copy's path once FilePath has unpacked the data, so later reads reuse
	/// that copy instead of extracting again.
	/// </summary>
	[XmlIgnore] private string _tempPath;
	private bool symbolCenter;
	private PenStyle penStyle;
	private FillStyle fillStyle;
	private bool labelEnabled;
	private string labelField;
	private int labelDistance;
	private int? labelMinScale;
	private int? labelMaxScale;
	private string polygonBackgroundField;

	public string Path
	{
		get => path;
		set
		{
			// FilePath is notified too, because it returns Path whenever the data is not packed.
			if (string.Equals(path, value, StringComparison.Ordinal)) return;
			path = value;
			OnPropertyChanged(nameof(FilePath));
			OnPropertyChanged(nameof(Path));
		}
	}

	public int Crs
	{
		get => crs;
		set
		{
			if (crs == value) return;
			crs = value;
			OnPropertyChanged(nameof(Crs));
		}
	}

	public int? MinScale
	{
		get => minScale;
		set
		{
			if (minScale == value) return;
			minScale = value;
			OnPropertyChanged(nameof(MinScale));
		}
	}

	public int? MaxScale
	{
		get => maxScale;
		set
		{
			if (maxScale == value) return;
			maxScale = value;
			OnPropertyChanged(nameof(MaxScale));
		}
	}

	[XmlIgnore]
	public bool ContainsPoint
	{
		get => containsPoint;
		protected set
		{
			if (containsPoint == value) return;
			containsPoint = value;
			OnPropertyChanged(nameof(ContainsPoint));
		}
	}

	[XmlIgnore]
	public bool ContainsLine
	{
		get => containsLine;
		protected set
		{
			if (containsLine == value) return;
			containsLine = value;
			OnPropertyChanged(nameof(ContainsLine));
		}
	}

	[XmlIgnore]
	public bool ContainsPolygon
	{
		get => containsPolygon;
		protected set
		{
			if (containsPolygon == value) return;
			containsPolygon = value;
			OnPropertyChanged(nameof(ContainsPolygon));
		}
	}

	/// <summary>
	/// Null and zero-length arrays both count as "no packed data", so FilePath then falls back to
	/// Path.
	/// </summary>
	public bool IsStoredOnDrive => VectorFile == null || VectorFile.Length == 0;

	public byte[] VectorFile
	{
		get => vectorFile;
		set
		{
			// Equals on arrays compares references, so assigning a new array with identical bytes
			// still raises the notifications.
			if (Equals(VectorFile, value)) return;
			vectorFile = value;
			_tempPath = null;
			// IsStoredOnDrive and FilePath are derived from VectorFile, so bindings to them are
			// refreshed here.
			OnPropertyChanged(nameof(IsStoredOnDrive));
			OnPropertyChanged(nameof(FilePath));
			OnPropertyChanged(nameof(VectorFile));
		}
	}

	[XmlIgnore]
	public string FilePath
	{
		get
		{
			if (IsStoredOnDrive) return Path;
			// Extraction is deferred until the first read; it sets _tempPath to the temp folder
			// combined with the file name of Path.
			if (string.IsNullOrEmpty(_tempPath))
				ExtractVectorFilesToTempFolder();
			return _tempPath;
		}
	}

	private Color strokeColor = Colors.Gray;
	private Color fillColor = Colors.White;
	private int strokeOpacity = 100;
	private int strokeWidth = 1;
	private int fillOpacity = 50;
	private int symbolSize = 10;

	public Color StrokeColor
	{
		get => strokeColor;
		set
		{
			if (Color.Equals(strokeColor, value)) return;
			strokeColor = value;
			OnPropertyChanged(nameof(StrokeColor));
		}
	}

	public Color FillColor
	{
		get => fillColor;
		set
		{
			if (Color.Equals(fillColor, value)) return;
			fillColor = value;
			OnPropertyChanged(nameof(FillColor));
		}
	}

	public int StrokeOpacity
	{
		get => strokeOpacity;
		set
		{
			if (strokeOpacity == value) return;
			strokeOpacity = value;
			OnPropertyChanged(nameof(StrokeOpacity));
		}
	}

	public int StrokeWidth
	{
		get => strokeWidth;
		set
		{
			if (strokeWidth == value) return;
			strokeWidth = value;
			OnPropertyChanged(nameof(StrokeWidth));
		}
	}

	public int FillOpacity
	{
		get => fillOpacity;
		set
		{
			if (fillOpacity == value) return;
			fillOpacity = value;
			OnPropertyChanged(nameof(FillOpacity));
		}
	}

	public int SymbolSize
	{
		get => symbolSize;
		set
		{
			if (symbolSize == value) return;
			symbolSize = value;
			OnPropertyChanged(nameof(SymbolSize));
		}
	}

	public bool SymbolCenter
	{
		get => symbolCenter;
		set
		{
			if (symbolCenter == value) return;
			symbolCenter = value;
			OnPropertyChanged(nameof(SymbolCenter));
		}
	}

	public PenStyle PenStyle
	{
		get => penStyle;
		set
		{
			if (penStyle == value) return;
			penStyle = value;
			OnPropertyChanged(nameof(PenStyle));
		}
	}

	public FillStyle FillStyle
	{
		get => fillStyle;
		set
		{
			if (fillStyle == value) return;
			fillStyle = value;
			OnPropertyChanged(nameof(FillStyle));
		}
	}

	public bool LabelEnabled
	{
		get => labelEnabled;
		set
		{
			if (labelEnabled == value) return;
			labelEnabled = value;
			OnPropertyChanged(nameof(LabelEnabled));
		}
	}

	public string LabelField
	{
		get => labelField;
		set
		{
			if (string.Equals(labelField, value, StringComparison.Ordinal)) return;
			labelField = value;
			OnPropertyChanged(nameof(LabelField));
		}
	}

	private Color labelColor = Colors.Black;
	private Color labelBorderColor = Colors.White;
	private int labelFontSize = 14;
	private int labelOpacity = 80;
	/// <summary>
	/// Value 2 matches no case in the alignment and offset methods, so labels are centred both ways
	/// with no offset.
	/// </summary>
	private int labelPosition = 2;

	public Color LabelColor
	{
		get => labelColor;
		set
		{
			if (Color.Equals(labelColor, value)) return;
			labelColor = value;
			OnPropertyChanged(nameof(LabelColor));
		}
	}

	public Color LabelBorderColor
	{
		get => labelBorderColor;
		set
		{
			if (Color.Equals(labelBorderColor, value)) return;
			labelBorderColor = value;
			OnPropertyChanged(nameof(LabelBorderColor));
		}
	}

	public int LabelFontSize
	{
		get => labelFontSize;
		set
		{
			if (labelFontSize == value) return;
			labelFontSize = value;
			OnPropertyChanged(nameof(LabelFontSize));
		}
	}

	public int LabelOpacity
	{
		get => labelOpacity;
		set
		{
			if (labelOpacity == value) return;
			labelOpacity = value;
			OnPropertyChanged(nameof(LabelOpacity));
		}
	}

	public int LabelPosition
	{
		get => labelPosition;
		set
		{
			if (labelPosition == value) return;
			labelPosition = value;
			OnPropertyChanged(nameof(LabelPosition));
		}
	}

	public int LabelDistance
	{
		get => labelDistance;
		set
		{
			if (labelDistance == value) return;
			labelDistance = value;
			OnPropertyChanged(nameof(LabelDistance));
		}
	}

	public int? LabelMinScale
	{
		get => labelMinScale;
		set
		{
			if (labelMinScale == value) return;
			labelMinScale = value;
			OnPropertyChanged(nameof(LabelMinScale));
		}
	}

	public int? LabelMaxScale
	{
		get => labelMaxScale;
		set
		{
			if (labelMaxScale == value) return;
			labelMaxScale = value;
			OnPropertyChanged(nameof(LabelMaxScale));
		}
	}

	private Dictionary<string, Color> polygonBackgroundColors = new();

	public string PolygonBackgroundField
	{
		get => polygonBackgroundField;
		set
		{
			if (string.Equals(polygonBackgroundField, value, StringComparison.Ordinal)) return;
			polygonBackgroundField = value;
			OnPropertyChanged(nameof(PolygonBackgroundField));
		}
	}

	public Dictionary<string, Color> PolygonBackgroundColors
	{
		get => polygonBackgroundColors;
		set
		{
			// Reference comparison: editing the existing dictionary in place raises no
			// notification, only assigning another instance does.
			if (Equals(PolygonBackgroundColors, value)) return;
			polygonBackgroundColors = value;
			OnPropertyChanged(nameof(PolygonBackgroundColors));
		}
	}

	public VectorLayer()
	{
		// Keys are values of the previously chosen field, so they are cleared whenever
		// PolygonBackgroundField actually changes; the setter only raises on a real change.
		PropertyChanged += (_, e) =>
		{
			if (e.PropertyName == nameof(PolygonBackgroundField))
				PolygonBackgroundColors.Clear();
		};
	}

	public abstract List<string> GetUniquePolygonBackgroundFieldValues();

	public override LayerSource SourceType => LayerSource.Vector;

	protected IStyle CreateStyle(Point center, string epsg)
	{
		StyleCollection resultStyle = new StyleCollection();
		// A width of zero or less gives a null pen, which is then shared by point outlines, lines
		// and polygon outlines alike.
		Pen pen = StrokeWidth > 0 ? new Pen
		{
			Color = StrokeColor.ToMapsui(StrokeOpacity),
			Width = StrokeWidth,
			PenStyle = PenStyle
		} : null;
		Mapsui.Styles.Color fillColor = FillColor.ToMapsui(FillOpacity);
		Brush fill = new Brush { Color = fillColor, FillStyle = FillStyle };

		StyleCollection pointStyle = new StyleCollection
		{
			new SymbolStyle
			{
				// Scale is relative to Mapsui's default symbol width, so SymbolSize is given in
				// the same units as that width.
				SymbolScale = SymbolSize / SymbolStyle.DefaultWidth,
				Outline = pen,
				Fill = fill
			}
		};
		pointStyle.Enabled = true;
		pointStyle.MaxVisible = double.MaxValue;

		// Adds a fixed-size dot after the main symbol, outlined and filled with the stroke colour,
		// the fill using FillOpacity rather than StrokeOpacity.
		if (SymbolCenter)
		{
			pointStyle.Add(new SymbolStyle
			{
				SymbolScale = 3 / SymbolStyle.DefaultWidth,
				Outline = new Pen
				{
					Color = StrokeColor.ToMapsui(StrokeOpacity),
					Width = StrokeWidth
				},
				Fill = new Brush
				{
					Color = StrokeColor.ToMapsui(FillOpacity)
				}
			});
		}

		VectorStyle vectorStyle = new VectorStyle
		{
			Line = pen,
			Outline = pen,
			Fill = fill
		};

		// Per-value fills apply only when the chosen field exists in the data columns; otherwise
		// every polygon gets the single FillColor.
		if (!string.IsNullOrEmpty(PolygonBackgroundField) && DataColumns.Contains(PolygonBackgroundField))
		{
			// Styles are built once from the current colour dictionary; later edits to the colours
			// take effect only after CreateStyle is called again.
			Dictionary<string, IStyle> backgroundStyles = new();
			foreach (KeyValuePair<string, Color> entry in PolygonBackgroundColors)
			{
				Brush fillBackground = new Brush { Color = entry.Value.ToMapsui(FillOpacity), FillStyle = FillStyle };
				VectorStyle backgroundStyle = new VectorStyle
				{
					Line = pen,
					Outline = pen,
					Fill = fillBackground
				};
				backgroundStyles.Add(entry.Key, backgroundStyle);
			}

			// The theme delegate runs for each feature when drawn and picks its style by geometry
			// type.
			resultStyle.Add(new Mapsui.Styles.Thematics.ThemeStyle(x =>
			{
				if (x.Geometry is Point or MultiPoint)
					return pointStyle;

				if (x.Geometry is Polygon or MultiPolygon or Quad)
				{
					// Rechecked because the lambda reads the live properties at draw time; if the
					// field has since changed or vanished, polygons fall back to vectorStyle.
					if (!string.IsNullOrEmpty(PolygonBackgroundField) && DataColumns.Contains(PolygonBackgroundField))
					{
						// A missing attribute is looked up as an empty string. For example, a
						// feature whose value is "A" with an entry "A" gets that colour at
						// FillOpacity, and values without an entry get the default fill.
						string attributeValue = x[PolygonBackgroundField]?.ToString() ?? "";
						if (backgroundStyles.ContainsKey(attributeValue))
							return backgroundStyles[attributeValue];
					}
				}
				return vectorStyle;
			}));
		}
		else
		{
			resultStyle.Add(new Mapsui.Styles.Thematics.ThemeStyle(x =>
			{
				if (x.Geometry is Point or MultiPoint)
					return pointStyle;
				return vectorStyle;
			}));
		}

		// Labels are added last so they are a separate style after the theme, and only when the
		// label column exists.
		if (LabelEnabled && DataColumns != null && DataColumns.Contains(LabelField))
		{
			LabelStyle labelStyle = new LabelStyle
			{
				LabelColumn = LabelField,
				ForeColor = LabelColor.ToMapsui(LabelOpacity),
				BackColor = null,
				Halo = new Pen(LabelBorderColor.ToMapsui(LabelOpacity), 1),
				Font = new Mapsui.Styles.Font { FontFamily = "Arial", Size = LabelFontSize },
				HorizontalAlignment = GetLabelHorizontalAlignment(),
				VerticalAlignment = GetLabelVerticalAlignment(),
				Offset = GetLabelOffset(),
				MinVisible = LabelMinScale.HasValue ? GlobalSphericalMercator.ScaleToResolution(LabelMinScale.Value, center, epsg, 96) : 0,
				MaxVisible = LabelMaxScale.HasValue ? GlobalSphericalMercator.ScaleToResolution(LabelMaxScale.Value, center, epsg, 96) : double.MaxValue
			};
			resultStyle.Add(labelStyle);
		}

		return resultStyle;
	}

	/// <summary>
	/// Position 0 right-aligns the label and 3 left-aligns it; all other positions centre it
	/// horizontally.
	/// </summary>
	private LabelStyle.HorizontalAlignmentEnum GetLabelHorizontalAlignment()
	{
		return LabelPosition switch
		{
			0 => LabelStyle.HorizontalAlignmentEnum.Right,
			3 => LabelStyle.HorizontalAlignmentEnum.Left,
			_ => LabelStyle.HorizontalAlignmentEnum.Center
		};
	}

	/// <summary>
	/// Position 1 aligns to the bottom and 4 to the top; all other positions centre it vertically.
	/// </summary>
	private LabelStyle.VerticalAlignmentEnum GetLabelVerticalAlignment()
	{
		return LabelPosition switch
		{
			1 => LabelStyle.VerticalAlignmentEnum.Bottom,
			4 => LabelStyle.VerticalAlignmentEnum.Top,
			_ => LabelStyle.VerticalAlignmentEnum.Center
		};
	}

	/// <summary>
	/// Pushes the label away from the anchor on the side that its alignment selects. For example,
	/// position 3 with distance 5 gives left alignment and offset (5, 0); a distance of zero or
	/// less always gives no offset.
	/// </summary>
	private Offset GetLabelOffset()
	{
		if (LabelDistance > 0)
		{
			return LabelPosition switch
			{
				0 => new Offset(-LabelDistance, 0),
				1 => new Offset(0, -LabelDistance),
				3 => new Offset(LabelDistance, 0),
				4 => new Offset(0, LabelDistance),
				_ => new Offset()
			};
		}
		return new Offset();
	}

	public void SaveVectorFilesToDatabase()
	{
		// Does nothing when Path does not point to an existing file, leaving any earlier
		// VectorFile unchanged.
		if (File.Exists(Path))
		{
			string fileName = System.IO.Path.GetFileNameWithoutExtension(Path);
			DirectoryInfo parentDir = new DirectoryInfo(System.IO.Path.GetDirectoryName(Path));
			List<FileInfo> files;
			if (this is ShapefileLayer)
			{
				files = new List<FileInfo>();
				// Collects every sibling file with the same base name and a listed extension, so
				// the whole shapefile set travels together; other layer types pack just the single
				// file.
				foreach (FileInfo fileInfo in parentDir.GetFiles(fileName + ".*"))
				{
					if (SHAPEFILE_EXTENSIONS.Contains(fileInfo.Extension.ToLower()))
						files.Add(fileInfo);
				}
			}
			else
				files = parentDir.GetFiles(System.IO.Path.GetFileName(Path)).ToList();

			using (MemoryStream archiveStream = new MemoryStream())
			{
				using (ZipArchive archive = new ZipArchive(archiveStream, ZipArchiveMode.Create))
				{
					foreach (FileInfo file in files)
					{
						// Entries are stored flat under their plain file names, which extraction
						// later relies on to find the main file under Path's name.
						archive.CreateEntryFromFile(file.FullName, file.Name);
					}
				}
				// Read only after the archive is disposed, because the zip's central directory is
				// written on dispose and the bytes would be incomplete before that.
				VectorFile = archiveStream.ToArray();
			}
		}
	}

	public void ExtractVectorFilesToTempFolder()
	{
		// Each call creates a new folder, so extracting again never overwrites an earlier copy.
		string tempFolder = CalroNia.Wpf.Tools.Io.CreateTempFolder(Program.TempDir);
		string filename = System.IO.Path.GetFileName(Path);
		string path = System.IO.Path.Combine(tempFolder, filename);
		// Needs VectorFile to hold bytes; FilePath calls this only when packed data exists.
		File.WriteAllBytes(path + ".zip", VectorFile);
		// Extraction throws if a target file already exists; the new folder only contains the zip,
		// whose name differs from the entry names.
		ZipFile.ExtractToDirectory(path + ".zip", tempFolder);
		// Points at the extracted file with Path's file name, which matches the main archive
		// entry.
		_tempPath = path;
	}
}
