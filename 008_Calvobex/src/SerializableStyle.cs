/*
 * Turns StyleOptions into a shape for Newtonsoft.Json. The attributes give the private fields
 * lower camel case keys such as fillColor, and colors are held as hex text from ColorConverter.
 * FromStyleOptions builds an instance by copying all five style values from a StyleOptions.
 */
#region Namespaces
using Newtonsoft.Json;
#endregion

internal class SerializableStyle
{
	/// <summary>
	/// The attribute is on the private field, not the property, so it is the field's value that is
	/// written under this key.
	/// </summary>
	[JsonProperty(PropertyName = "fillColor")]
	private string _FillColorText;

	public string FillColorText
	{
		get
		{
			return _FillColorText;
		}

		set
		{
			_FillColorText = value;
		}
	}

	[JsonProperty(PropertyName = "fillOpacity")]
	private double _FillOpacity;

	public double FillOpacity
	{
		get
		{
			return _FillOpacity;
		}
		set
		{
			_FillOpacity = value;
		}
	}

	[JsonProperty(PropertyName = "strokeColor")]
	private string _StrokeColorText;

	public string StrokeColorText
	{
		get
		{
			return _StrokeColorText;
		}
		set
		{
			_StrokeColorText = value;
		}
	}

	[JsonProperty(PropertyName = "strokeOpacity")]
	private double _StrokeOpacity;

	public double StrokeOpacity
	{
		get
		{
			return _StrokeOpacity;
		}
		set
		{
			_StrokeOpacity = value;
		}
	}

	[JsonProperty(PropertyName = "strokeWeight")]
	private int _StrokeWeight;

	public int StrokeWeight
	{
		get
		{
			return _StrokeWeight;
		}
		set
		{
			_StrokeWeight = value;
		}
	}

	public static SerializableStyle FromStyleOptions(Calvobex.GoogleMap.DataLayers.StyleOptions options)
	{
		// A null options gives null rather than a default style.
		if(options == null)
			return null;

		SerializableStyle result = new SerializableStyle();
		// Both colors become hex strings, while the opacities and stroke weight are copied
		// unchanged.
		result.FillColorText = ColorConverter.ToHexString(options.FillColor);
		result.FillOpacity = options.FillOpacity;
		result.StrokeColorText = ColorConverter.ToHexString(options.StrokeColor);
		result.StrokeOpacity = options.StrokeOpacity;
		result.StrokeWeight = options.StrokeWeight;

		return result;
	}
}
