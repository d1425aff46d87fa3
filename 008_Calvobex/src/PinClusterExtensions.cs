/*
 * Sends pin and cluster data for a clusterable pin collection to the map host, using
 * `collection.Layer.Host.InvokeMember` with the layer `Id` as the first argument of every call.
 * `PushPinOptions` reads the pin's display settings to get its marker image, label position, font
 * size and text colour, builds one cluster image per `EClusterSize`, and sends all of it with the
 * pin's coordinates and state flags. `PushPinLabel` works out the same label data and sends it for
 * a pin already known by index. The other methods each forward one value, flag or coordinate pair.
 * The only shared state is the two integers read once from `ResourceTable`.
 */
using Calvobex.GoogleMap.DisplaySettings.Clusters;
using Calvobex.GoogleMap.DisplaySettings.Markers;
using Calvobex.GoogleMap.DisplaySettings.Markers.Pins;
using Calvobex.GoogleMap.Features.Collections.MarkerCollections.PinCollections;
using System;
using System.Drawing;

internal static class PinClusterExtensions
{
	/// <summary>
	/// Read once when the type is initialised, and added to the font size only when the label is
	/// not at the default text position.
	/// </summary>
	private static readonly int TextPositionPadding = ResourceTable.GetInt(3);
	/// <summary>
	/// Read once and passed as the last argument to `LabelLayout.ComputeLabelPosition` for labels
	/// placed off the default position.
	/// </summary>
	private static readonly int LabelOffset = ResourceTable.GetInt(0);

	/// <summary>
	/// Describes a pin to the host in full: where it is, what it looks like, how its label sits,
	/// how clusters look, and its interaction and visibility state.
	/// </summary>
	internal static void PushPinOptions(this ClusterablePin1Collection collection, Pin1MarkerState pin)
	{
		// The settings for the pin's current display mode give the image, size, text colour and
		// text position used below.
		Pin1DisplaySettings settings = pin.GetDisplaySettings(((DisplayStateBase)pin).DisplayMode);
		string imagePath = BridgeBase.ScriptBridge.GetMarkerImagePath((MarkerDisplaySettings)settings);
		int fontSize = MarkerMetrics.GetLabelHeight(settings.Size);
		using (Font font = new Font(MarkerDisplaySettings.KeyPrefix, (float)fontSize))
		{
			using (Bitmap bitmap = new Bitmap(ResourceTable.GetInt(3), ResourceTable.GetInt(3)))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.MeasureString(pin.Feature.Text, font);
				}
			}
		}
		Point point;
		// A nonzero `TextPosition` places the label with `LabelLayout`, using the padded font size
		// and the marker radius for the size. Zero uses the fixed anchor point for that size.
		if ((int)settings.TextPosition != 0)
		{
			fontSize += TextPositionPadding;
			point = LabelLayout.ComputeLabelPosition(MarkerDisplaySettings.KeyPrefix, fontSize, pin.Feature.Text, (int)MarkerMetrics.GetRadius(settings.Size), LabelOffset);
		}
		else
		{
			point = Pin1DisplaySettings.GetAnchorPoint(settings.Size);
		}
		// Each image goes into the slot equal to the enum's integer value, so the values must run
		// from zero without gaps. For example, values 0, 1 and 2 fill slots 0 to 2, but a value of
		// 3 in a three-member enum would throw an out-of-range exception.
		Array values = Enum.GetValues(typeof(EClusterSize));
		string[] clusterImages = new string[values.Length];
		foreach (EClusterSize clusterSize in values)
		{
			clusterImages[(int)clusterSize] = BridgeBase.ScriptBridge.GetImagePath(collection.Layer.ClusterColors[(int)clusterSize]);
		}
		// The argument order is positional and must match what the host-side function expects. The
		// font size sent is the padded value when a text position is set, followed by a suffix
		// string.
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 59858), new object[]
		{
			collection.Layer.Id,
			pin.Feature.Lat,
			pin.Feature.Lng,
			imagePath,
			point.X,
			point.Y,
			ColorConverter.ToHexString(settings.TextColor),
			MarkerDisplaySettings.KeyPrefix,
			fontSize + StringDecryptor.DecryptString("", 61380),
			pin.Feature.Text,
			pin.Feature.Description,
			JsonHelper.Serialize<string[]>(clusterImages),
			JsonHelper.Serialize<int[]>(ClusterSizeTable.SizeCodes),
			true,
			collection.Layer.ClusterInspectable,
			collection.Layer.ClusterClickable,
			pin.Active,
			((DisplayStateBase)pin).IsOutlined,
			pin.IsFilled,
			pin.IsClickable,
			pin.IsDraggable,
			((DisplayStateBase)pin).Opacity,
			pin.IsVisible
		});
	}

	/// <summary>
	/// Sends the label, image and text data again for the pin at `index`, without coordinates,
	/// cluster data or state flags.
	/// </summary>
	internal static void PushPinLabel(this ClusterablePin1Collection collection, int index, Pin1MarkerState pin)
	{
		Pin1DisplaySettings settings = pin.GetDisplaySettings(((DisplayStateBase)pin).DisplayMode);
		string imagePath = BridgeBase.ScriptBridge.GetMarkerImagePath((MarkerDisplaySettings)settings);
		int fontSize = MarkerMetrics.GetLabelHeight(settings.Size);
		using (Font font = new Font(MarkerDisplaySettings.KeyPrefix, (float)fontSize))
		{
			using (Bitmap bitmap = new Bitmap(ResourceTable.GetInt(3), ResourceTable.GetInt(3)))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.MeasureString(pin.Feature.Text, font);
				}
			}
		}
		Point point;
		if ((int)settings.TextPosition != 0)
		{
			fontSize += TextPositionPadding;
			point = LabelLayout.ComputeLabelPosition(MarkerDisplaySettings.KeyPrefix, fontSize, pin.Feature.Text, (int)MarkerMetrics.GetRadius(settings.Size), LabelOffset);
		}
		else
		{
			point = Pin1DisplaySettings.GetAnchorPoint(settings.Size);
		}
		// The size sent here is worked out again from `settings.Size`, so the padding added to
		// `fontSize` above does not reach this call.
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 62713), new object[]
		{
			collection.Layer.Id,
			index,
			imagePath,
			point.X,
			point.Y,
			ColorConverter.ToHexString(settings.TextColor),
			MarkerDisplaySettings.KeyPrefix,
			MarkerMetrics.GetLabelHeight(settings.Size) + StringDecryptor.DecryptString("", 62021),
			pin.Feature.Text,
			pin.Feature.Description
		});
	}

	/// <summary>
	/// These forwarders each send the layer `Id`, the pin index and one value. They do no checks,
	/// so the host receives whatever index is given.
	/// </summary>
	internal static void SendPinIntFlag(this ClusterablePin1Collection collection, int index, bool value)
	{
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 63222), new object[] { collection.Layer.Id, index, value });
	}

	internal static void SendPinDisplayFlag(this ClusterablePin1Collection collection, int index, bool value)
	{
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 58390), new object[] { collection.Layer.Id, index, value });
	}

	internal static void SendPinHoverFlag(this ClusterablePin1Collection collection, int index, bool value)
	{
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 57462), new object[] { collection.Layer.Id, index, value });
	}

	/// <summary>
	/// Has no index, so the value applies to the layer as a whole.
	/// </summary>
	internal static void SendPinBoolFlag(this ClusterablePin1Collection collection, bool value)
	{
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 63479), new object[] { collection.Layer.Id, value });
	}

	/// <summary>
	/// Has no index, so the integer applies to the layer as a whole.
	/// </summary>
	internal static void SendPinIntValue(this ClusterablePin1Collection collection, int value)
	{
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 63551), new object[] { collection.Layer.Id, value });
	}

	internal static void SendPinSelectionFlag(this ClusterablePin1Collection collection, int index, bool value)
	{
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 61577), new object[] { collection.Layer.Id, index, value });
	}

	internal static void SendPinIntPair(this ClusterablePin1Collection collection, int index, int value)
	{
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 63249), new object[] { collection.Layer.Id, index, value });
	}

	internal static void SendPinLayerFlag(this ClusterablePin1Collection collection, int index, bool value)
	{
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 58108), new object[] { collection.Layer.Id, index, value });
	}

	internal static void SendPinEnabledFlag(this ClusterablePin1Collection collection, int index, bool value)
	{
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 61042), new object[] { collection.Layer.Id, index, value });
	}

	/// <summary>
	/// Sends a new position for one pin as latitude and then longitude, in that order.
	/// </summary>
	internal static void SendPinCoordinates(this ClusterablePin1Collection collection, int index, double lat, double lng)
	{
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 63391), new object[] { collection.Layer.Id, index, lat, lng });
	}

	/// <summary>
	/// Sends only the layer `Id` and an index, with no value.
	/// </summary>
	internal static void SendPinIndex(this ClusterablePin1Collection collection, int index)
	{
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 60314), new object[] { collection.Layer.Id, index });
	}

	/// <summary>
	/// Sends only the layer `Id`, so it acts on the whole layer.
	/// </summary>
	internal static void SendPinReset(this ClusterablePin1Collection collection)
	{
		collection.Layer.Host.InvokeMember(StringDecryptor.DecryptString("", 61462), new object[] { collection.Layer.Id });
	}
}
