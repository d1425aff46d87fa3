/*
 * Picks an offset for a given size from table-driven thresholds. It then passes that offset, with
 * the text, size, a table width and a static key, to LabelLayout to place the label.
 */
using System.Drawing;

internal static class PointResolver
{
	internal static Point ResolvePoint(int size, string text, out int offset)
	{
		int width = ResourceTable.GetInt(282);

		// The first threshold that size does not exceed wins, and a size above all of them takes
		// the last value.
		if (size <= ResourceTable.GetInt(7))
			offset = ResourceTable.GetInt(34);
		else if (size <= ResourceTable.GetInt(64))
			offset = ResourceTable.GetInt(35);
		else if (size <= ResourceTable.GetInt(79))
			offset = ResourceTable.GetInt(39);
		else if (size <= ResourceTable.GetInt(87))
			offset = ResourceTable.GetInt(42);
		else if (size <= ResourceTable.GetInt(110))
			offset = ResourceTable.GetInt(45);
		else
			offset = ResourceTable.GetInt(7);

		return LabelLayout.ComputeLabelPosition(LookupKey, offset, text, size, width);
	}

	internal static readonly string LookupKey = StringDecryptor.DecryptString("", 58312);
	internal static readonly string SecondaryKey = StringDecryptor.DecryptString("", 61870);
}
