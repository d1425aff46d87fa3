/*
 * Renders marker and cluster icons to PNG files in a cache directory and returns their paths. The
 * two classes have the same bodies. Each file name is the hash of the settings' string,
 * BuildSettingsString or Describe, written as eight hex digits, so equal strings share one file
 * and a file is drawn only when it is absent. Null settings or any failure returns an empty
 * string.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using Calvobex.GoogleMap.DisplaySettings.Markers;

internal class MarkerIconCache : TempImageCache {
	public MarkerIconCache(Guid id) : base(id) { }

	#region [Methods]
	internal override string GetMarkerImagePath(MarkerDisplaySettings settings) {
		if(settings == null) {
			return string.Empty;
		}

		string p = string.Empty;
		// The lock spans both the existence check and the save, so two callers cannot render and
		// write the same file at once.
		lock (lockObject) {
			try {
				// "X8" pads to eight digits and writes negative hashes in two's complement: a hash
				// of 255 gives "000000FF", and -1 gives "FFFFFFFF".
				p = string.Format("{0}\\{1}{2}", cacheDirectory, settings.BuildSettingsString().GetHashCode().ToString("X8"), PngExtension);

				if(!System.IO.File.Exists(p)) {//do not re-explore the same bitmap with same setting again if already rendered
					double s = MarkerMetrics.GetRadius(settings.Size);
					double h = MarkerMetrics.GetOffset(settings.Size);
					// The bitmap is radius wide and offset tall, the same extents the pin Draw
					// code fills, so the shape reaches the bitmap's edges without being clipped.
					using (var bitmap = new Bitmap((int)s, (int)h)) {
						bitmap.MakeTransparent();//"transparent background"
						using (var g = Graphics.FromImage(bitmap)) {
							g.SmoothingMode = SmoothingMode.HighQuality;
							settings.Draw(g);
						}
						bitmap.Save(p, ImageFormat.Png);
					}
				}
			} catch(Exception ex) {
				// Clearing the path means the caller gets an empty string rather than a path to a
				// missing or half-written file.
				p = string.Empty;
			}
		}
		return p;
	}

	internal override string GetImagePath(ClusterDisplaySettings labelSettings) {
		if(labelSettings == null) {
			return string.Empty;
		}

		string p = string.Empty;
		lock (lockObject) {
			try {
				p = string.Format("{0}\\{1}{2}", cacheDirectory, labelSettings.Describe().GetHashCode().ToString("X8"), PngExtension);

				if(!System.IO.File.Exists(p)) {//do not re-explore the same bitmap with same setting again if already rendered
					// Cluster icons are square, with the side length taken from the cluster size's
					// scale.
					double s = ClusterSizeTable.GetScale(labelSettings.ClusterSize);
					using (var bitmap = new Bitmap((int)s, (int)s)) {
						bitmap.MakeTransparent();//"transparent background"
						using (var g = Graphics.FromImage(bitmap)) {
							g.SmoothingMode = SmoothingMode.HighQuality;
							labelSettings.Draw(g);
						}
						bitmap.Save(p, ImageFormat.Png);
					}
				}
			} catch(Exception ex) {
				p = string.Empty;
			}
		}
		return p;
	}
	#endregion
}

/// <summary>
/// The bodies here match MarkerIconCache line for line, so the same settings give the same file
/// name and the same drawing.
/// </summary>
internal class PinIconCache : TempImageCache {
	public PinIconCache(Guid id) : base(id) { }

	#region [Methods]
	internal override string GetMarkerImagePath(MarkerDisplaySettings settings) {
		if(settings == null) {
			return string.Empty;
		}

		string p = string.Empty;
		lock (lockObject) {
			try {
				p = string.Format("{0}\\{1}{2}", cacheDirectory, settings.BuildSettingsString().GetHashCode().ToString("X8"), PngExtension);

				if(!System.IO.File.Exists(p)) {//do not re-explore the same bitmap with same setting again if already rendered
					double s = MarkerMetrics.GetRadius(settings.Size);
					double h = MarkerMetrics.GetOffset(settings.Size);
					using (var bitmap = new Bitmap((int)s, (int)h)) {
						bitmap.MakeTransparent();//"transparent background"
						using (var g = Graphics.FromImage(bitmap)) {
							g.SmoothingMode = SmoothingMode.HighQuality;
							settings.Draw(g);
						}
						bitmap.Save(p, ImageFormat.Png);
					}
				}
			} catch(Exception ex) {
				p = string.Empty;
			}
		}
		return p;
	}

	internal override string GetImagePath(ClusterDisplaySettings labelSettings) {
		if(labelSettings == null) {
			return string.Empty;
		}

		string p = string.Empty;
		lock (lockObject) {
			try {
				p = string.Format("{0}\\{1}{2}", cacheDirectory, labelSettings.Describe().GetHashCode().ToString("X8"), PngExtension);

				if(!System.IO.File.Exists(p)) {//do not re-explore the same bitmap with same setting again if already rendered
					double s = ClusterSizeTable.GetScale(labelSettings.ClusterSize);
					using (var bitmap = new Bitmap((int)s, (int)s)) {
						bitmap.MakeTransparent();//"transparent background"
						using (var g = Graphics.FromImage(bitmap)) {
							g.SmoothingMode = SmoothingMode.HighQuality;
							labelSettings.Draw(g);
						}
						bitmap.Save(p, ImageFormat.Png);
					}
				}
			} catch(Exception ex) {
				p = string.Empty;
			}
		}
		return p;
	}
	#endregion
}
