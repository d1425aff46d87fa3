/*
 * Base for per-collection image caches. The constructor makes a temp folder named after the
 * collection GUID, and subclasses return image paths for marker and cluster settings. The
 * protected lock serialises folder setup and clearing, and subclasses can use it too.
 */
using Calvobex.GoogleMap.DisplaySettings.Markers;

using System;
using System.IO;

internal abstract class TempImageCache
{
	internal const string PngExtension = ".png";

	protected readonly object lockObject;
	private readonly Guid id;

	protected readonly string cacheDirectory;

	internal abstract string GetMarkerImagePath(MarkerDisplaySettings settings);

	internal abstract string GetImagePath(ClusterDisplaySettings settings);

	protected TempImageCache(Guid collectionID)
	{
		lockObject = new object();
		id = collectionID;

		lock (lockObject)
		{
			try
			{
				cacheDirectory = Path.GetTempPath() + id.ToString();
				if (!Directory.Exists(cacheDirectory))
					Directory.CreateDirectory(cacheDirectory);
			}
			catch { cacheDirectory = string.Empty; }
		}
	}

	internal void ClearCache()
	{
		lock (lockObject)
		{
			try
			{
				DirectoryInfo directory = new DirectoryInfo(cacheDirectory);
				FileInfo[] files = directory.GetFiles();
				// Only top-level files are deleted and subfolders stay. The first failure stops
				// the loop and leaves the remaining files.
				for (int i = 0; i < files.Length; i++)
					files[i].Delete();
			}
			catch { }
		}
	}

	/// <summary>
	/// The horizontal and vertical parts of a radius drawn at an angle (degrees) on a marker image.
	/// </summary>
	internal static void SineCosine(double angle, double radius, out double x, out double y)
	{
		// For example, an angle of 60 and a radius of 2 give x = 1 and y ≈ 1.732.
		double radians = angle * System.Math.PI / 180.0;
		x = radius * System.Math.Cos(radians);
		y = radius * System.Math.Sin(radians);
	}
}
