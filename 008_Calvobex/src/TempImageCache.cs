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
				for (int i = 0; i < files.Length; i++)
					files[i].Delete();
			}
			catch { }
		}
	}
}
