/*
 * Mirrors the features of a map's JavaScript data layer in a C# list and drives that layer through
 * a bridge. Outgoing calls (adding paths, removing features, setting or reverting styles, reading
 * the default style) pass JSON strings or indexes to script snippets through Bridge.InvokeMember.
 * Incoming callbacks (AddFeature, ReportRemovedFeature and the Raise methods) receive a feature as
 * geometry JSON, an id and a properties JSON list. They rebuild it with CreateFeature, then either
 * update Features or look the feature up there before invoking the matching handler delegate.
 * Features and the serializer are state shared by both directions.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Calvobex.GoogleMap.DataLayers;
using Calvobex.GoogleMap.DataLayers.Geometries;
using Calvobex.GoogleMap.Events;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.GeoData.Extensions;

internal partial class DataLayer
{
	/// <summary>
	/// Raised by AddFeature after a parsed feature has been appended to Features. It is invoked
	/// without a null check, so it must be set before additions are reported.
	/// </summary>
	internal FeatureClickHandler FeatureAdded
	{
		get
		{
			return this.featureAdded;
		}
		set
		{
			this.featureAdded = value;
		}
	}

	/// <summary>
	/// Raised by ReportRemovedFeature with the rebuilt feature; Features is not changed on that
	/// path.
	/// </summary>
	internal FeatureClickHandler FeatureRemoved
	{
		get
		{
			return this.featureRemoved;
		}
		set
		{
			this.featureRemoved = value;
		}
	}

	/// <summary>
	/// Receives the stored feature equal to the clicked one, its index in Features, the event's x/y
	/// and lat/lng, and the mouse button.
	/// </summary>
	internal FeatureMouseHandler FeatureClick
	{
		get
		{
			return this.featureClick;
		}
		set
		{
			this.featureClick = value;
		}
	}

	/// <summary>
	/// Like the handlers below, this is invoked by its Raise method only after a matching stored
	/// feature is found, and it receives that feature and its index.
	/// </summary>
	internal FeatureDragHandler FeatureDoubleClick
	{
		get
		{
			return this.featureDoubleClick;
		}
		set
		{
			this.featureDoubleClick = value;
		}
	}

	internal FeatureDragEndHandler FeatureMouseDown
	{
		get
		{
			return this.featureMouseDown;
		}
		set
		{
			this.featureMouseDown = value;
		}
	}

	internal FeatureDragEndHandler FeatureMouseOut
	{
		get
		{
			return this.featureMouseOut;
		}
		set
		{
			this.featureMouseOut = value;
		}
	}

	internal FeatureDragEndHandler FeatureMouseOver
	{
		get
		{
			return this.featureMouseOver;
		}
		set
		{
			this.featureMouseOver = value;
		}
	}

	internal FeatureDragEndHandler FeatureMouseUp
	{
		get
		{
			return this.featureMouseUp;
		}
		set
		{
			this.featureMouseUp = value;
		}
	}

	/// <summary>
	/// Set only by the constructor; every script call in this class goes through it.
	/// </summary>
	internal BridgeBase Bridge
	{
		get
		{
			return this.bridge;
		}
		private set
		{
			this.bridge = value;
		}
	}

	/// <summary>
	/// The Raise methods report positions in this list, so its order is the index that handlers
	/// see.
	/// </summary>
	internal List<DataFeature> Features { get; private set; }

	/// <summary>
	/// Initializes a new instance of the DataLayer class.
	/// </summary>
	public DataLayer(BridgeBase bridge)
	{
		this.Bridge = bridge;
		this.Features = new List<DataFeature>();
	}

	internal void NotifyInfo(string parameters)
	{
		// The JSON string becomes the argument of a script lambda that hands it to map.data.add;
		// ShowPath sends path JSON this way.
		this.Bridge.InvokeMember("(data => map.data.add(data))", new object[]
		{
			parameters
		});
	}

	internal void NotifyWarning(string parameters)
	{
		// Counterpart to NotifyInfo: the JSON goes to map.data.remove. RemoveFeature sends one
		// serialized feature here.
		this.Bridge.InvokeMember("(data => map.data.remove(data))", new object[]
		{
			parameters
		});
	}

	internal void RemoveAllFeatures()
	{
		// Walks from the end so each RemoveAt leaves the indexes still to visit unchanged; with 3
		// features it removes 2, then 1, then 0. Each step sends its own remove call.
		for (int i = this.Features.Count - 1; i >= 0; i--)
		{
			this.RemoveFeature(i);
		}
	}

	internal void RemoveFeature(int index)
	{
		// An out-of-range index throws from the list indexer before the list or the map is
		// touched. The feature leaves Features first, then its serialized form is sent for
		// removal.
		DataFeature feature = this.Features[index];
		this.Features.RemoveAt(index);
		this.NotifyWarning(this.SerializeFeature(feature));
	}

	internal void ShowPath(List<Path> paths)
	{
		bool isNull = paths == null;
		// A null or empty list sends nothing to the script.
		if (isNull || paths.Count <= 0)
		{
			return;
		}
		string pathsJson = PathExtensions.ToJsonList(paths);
		this.NotifyInfo(pathsJson);
	}

	internal string SerializeFeatures()
	{
		// Wraps the whole Features list into one feature collection object before serializing.
		return this.serializer.Serialize(FeatureCollectionExtensions.ToFeatureCollection(this.Features));
	}

	internal string SerializeFeature(DataFeature feature)
	{
		return this.serializer.Serialize(feature.ToDictionary());
	}

	internal void SetFeatureStyle(int featureIndex, StyleOptions options)
	{
		// The index is passed as the caller supplies it and is not checked against Features; the
		// style travels as a JSON string.
		this.Bridge.InvokeMember("map.data.overrideStyle", new object[]
		{
			featureIndex,
			JsonHelper.Serialize<SerializableStyle>(SerializableStyle.FromStyleOptions(options))
		});
	}

	internal void SetDefaultStyle(StyleOptions options)
	{
		this.Bridge.InvokeMember("map.data.setStyle", new object[]
		{
			JsonHelper.Serialize<SerializableStyle>(SerializableStyle.FromStyleOptions(options))
		});
	}

	internal void SetFeatureIndex(int index)
	{
		BridgeBase bridgeBase = this.Bridge;
		// Calls map.data.revertStyle with the index as its only argument; no list state changes.
		string functionName = "map.data.revertStyle";
		object[] args = new object[]
		{
			index
		};
		bridgeBase.InvokeMember(functionName, args);
	}

	internal StyleOptions GetDefaultStyle()
	{
		// The script stringifies the current default style; a null or empty result yields a new
		// StyleOptions instead of being deserialized.
		string style = (string)this.Bridge.InvokeMember("(() => JSON.stringify(map.data.getStyle()))();");
		return !string.IsNullOrEmpty(style) ? JsonHelper.Deserialize<StyleOptions>(style) : new StyleOptions();
	}

	/// <summary>
	/// Parses the text into the serializer's generic form of dictionaries and arrays and hands it
	/// to the dynamic overload. Text that fails to parse gives null, as does any geometry that
	/// overload cannot read.
	/// </summary>
	private Geometry RetrieveGeometry(string extendedGeometryJsonStr)
	{
		dynamic extendedGeometry;
		try
		{
			extendedGeometry = this.serializer.Deserialize<object>(extendedGeometryJsonStr);
		}
		catch
		{
			return null;
		}
		return this.RetrieveGeometry(extendedGeometry);
	}

	/// <summary>
	/// Coordinates are objects with lat and lng keys, nested by type: one object for Point, a list
	/// for MultiPoint and LineString, a list of lists for MultiLineString and Polygon (one inner
	/// list per ring or line), and three levels for MultiPolygon. An unlisted type, a missing key
	/// or a value that cannot be cast makes the whole result null.
	/// </summary>
	private Geometry RetrieveGeometry(dynamic extendedGeometry)
	{
		Geometry result = null;
		try
		{
			// The type value is cast straight to the enum; if the runtime cannot convert it, the
			// catch below returns null.
			EGeometryType geometryType = (EGeometryType)extendedGeometry["type"];
			if (!(geometryType == EGeometryType.Point))
			{
				if (!(geometryType == EGeometryType.MultiPoint))
				{
					if (!(geometryType == EGeometryType.LineString))
					{
						if (!(geometryType == EGeometryType.MultiLineString))
						{
							if (!(geometryType == EGeometryType.Polygon))
							{
								if (!(geometryType == EGeometryType.MultiPolygon))
								{
									if (geometryType == EGeometryType.GeometryCollection)
									{
										List<Geometry> geometries = new List<Geometry>();
										// Here coordinates holds whole nested geometries, each
										// parsed recursively; a member that fails adds a null
										// entry instead of failing the collection.
										foreach (dynamic member in extendedGeometry["coordinates"])
										{
											geometries.Add(this.RetrieveGeometry(member));
										}
										result = new GeometryCollection(geometries);
									}
								}
								else
								{
									List<Polygon> polygons = new List<Polygon>();
									foreach (dynamic polygonCoordinates in extendedGeometry["coordinates"])
									{
										List<LinearRing> rings = new List<LinearRing>();
										foreach (dynamic ringCoordinates in polygonCoordinates)
										{
											List<LatLng> ringPoints = new List<LatLng>();
											foreach (dynamic coordinate in ringCoordinates)
											{
												double lat = (double)coordinate["lat"];
												double lng = (double)coordinate["lng"];
												ringPoints.Add(new LatLng(lat, lng));
											}
											rings.Add(new LinearRing(new Path(ringPoints)));
										}
										polygons.Add(new Polygon(rings));
									}
									result = new MultiPolygon(polygons);
								}
							}
							else
							{
								List<LinearRing> rings = new List<LinearRing>();
								foreach (dynamic ringCoordinates in extendedGeometry["coordinates"])
								{
									List<LatLng> ringPoints = new List<LatLng>();
									foreach (dynamic coordinate in ringCoordinates)
									{
										double lat = (double)coordinate["lat"];
										double lng = (double)coordinate["lng"];
										ringPoints.Add(new LatLng(lat, lng));
									}
									rings.Add(new LinearRing(new Path(ringPoints)));
								}
								result = new Polygon(rings);
							}
						}
						else
						{
							List<LineString> lineStrings = new List<LineString>();
							foreach (dynamic lineCoordinates in extendedGeometry["coordinates"])
							{
								List<LatLng> linePoints = new List<LatLng>();
								foreach (dynamic coordinate in lineCoordinates)
								{
									double lat = (double)coordinate["lat"];
									double lng = (double)coordinate["lng"];
									linePoints.Add(new LatLng(lat, lng));
								}
								lineStrings.Add(new LineString(new Path(linePoints)));
							}
							result = new MultiLineString(lineStrings);
						}
					}
					else
					{
						List<LatLng> linePoints = new List<LatLng>();
						foreach (dynamic coordinate in extendedGeometry["coordinates"])
						{
							double lat = (double)coordinate["lat"];
							double lng = (double)coordinate["lng"];
							linePoints.Add(new LatLng(lat, lng));
						}
						result = new LineString(new Path(linePoints));
					}
				}
				else
				{
					List<Point> points = new List<Point>();
					foreach (dynamic coordinate in extendedGeometry["coordinates"])
					{
						double lat = (double)coordinate["lat"];
						double lng = (double)coordinate["lng"];
						points.Add(new Point(lat, lng));
					}
					result = new MultiPoint(points);
				}
			}
			else
			{
				// Point is the only case where coordinates is a single object; for example lat 1.5
				// and lng 2 give Point(1.5, 2.0).
				double lat = (double)extendedGeometry["coordinates"]["lat"];
				double lng = (double)extendedGeometry["coordinates"]["lng"];
				result = new Point(lat, lng);
			}
		}
		catch
		{
			result = null;
		}
		return result;
	}

	private DataFeature CreateFeature(string extendedGeometryJsonStr, string id, string properties)
	{
		// A feature is produced only when its geometry parses; otherwise callers get null and drop
		// the event.
		Geometry geometry = this.RetrieveGeometry(extendedGeometryJsonStr);
		bool isMissing = geometry == null;
		DataFeature result;
		if (isMissing)
		{
			result = null;
		}
		else
		{
			DataFeature dataFeature = new DataFeature
			{
				Geometry = geometry,
				Id = id
			};
			try
			{
				// Pairs with a null or empty key are skipped. An exception while reading or adding
				// stops the loop silently, and the pairs already added are kept, so a feature is
				// still returned.
				foreach (StringPair property in JsonExtensions.FromJsonList(properties))
				{
					bool hasKey = !string.IsNullOrEmpty(property.Key);
					if (hasKey)
					{
						dataFeature.Properties.Add(property.Key, property.Value);
					}
				}
			}
			catch
			{
			}
			result = dataFeature;
		}
		return result;
	}

	internal void AddFeature(string extendedGeometryJsonStr, string id, string properties)
	{
		// The handler receives the same instance that is now stored at the end of Features.
		DataFeature dataFeature = this.CreateFeature(extendedGeometryJsonStr, id, properties);
		bool isNull = dataFeature == null;
		if (!isNull)
		{
			this.Features.Add(dataFeature);
			this.FeatureAdded(dataFeature);
		}
	}

	internal void ReportRemovedFeature(string extendedGeometryJsonStr, string id, string properties)
	{
		// The feature is rebuilt only to be reported; Features is left unchanged here.
		DataFeature dataFeature = this.CreateFeature(extendedGeometryJsonStr, id, properties);
		bool isNull = dataFeature == null;
		if (!isNull)
		{
			this.FeatureRemoved(dataFeature);
		}
	}

	internal void RaiseMouseClick(string extendedGeometryJsonStr, string id, string properties, double x, double y, double lat, double lng, MouseButtonOption buttonOption)
	{
		// The rebuilt feature is a new object, so it is matched against stored ones with
		// DataFeature.Equals, and the handler gets the stored instance and its index.
		DataFeature dataFeature = this.CreateFeature(extendedGeometryJsonStr, id, properties);
		bool isNull = dataFeature == null;
		if (isNull)
		{
			return;
		}
		// Only the first equal feature is reported; if none matches, the event is dropped.
		for (int i = 0; i < this.Features.Count; i++)
		{
			bool differs = !this.Features[i].Equals(dataFeature);
			if (!differs)
			{
				this.FeatureClick(this.Features[i], i, x, y, lat, lng, buttonOption);
				break;
			}
		}
	}

	internal void RaiseDoubleClick(string extendedGeometryJsonStr, string id, string properties, double x, double y, double lat, double lng)
	{
		DataFeature dataFeature = this.CreateFeature(extendedGeometryJsonStr, id, properties);
		bool isNull = dataFeature == null;
		if (isNull)
		{
			return;
		}
		// Same lookup as RaiseMouseClick, with no mouse button argument.
		for (int i = 0; i < this.Features.Count; i++)
		{
			bool differs = !this.Features[i].Equals(dataFeature);
			if (!differs)
			{
				this.FeatureDoubleClick(this.Features[i], i, x, y, lat, lng);
				break;
			}
		}
	}

	internal void RaiseMouseDown(string extendedGeometryJsonStr, string id, string properties, double x, double y, double lat, double lng)
	{
		DataFeature dataFeature = this.CreateFeature(extendedGeometryJsonStr, id, properties);
		bool isNull = dataFeature == null;
		if (isNull)
		{
			return;
		}
		// Same first-match lookup; the handler gets the stored feature and its index.
		for (int i = 0; i < this.Features.Count; i++)
		{
			bool differs = !this.Features[i].Equals(dataFeature);
			if (!differs)
			{
				this.FeatureMouseDown(this.Features[i], i, x, y, lat, lng);
				break;
			}
		}
	}

	internal void RaiseMouseOut(string extendedGeometryJsonStr, string id, string properties, double x, double y, double lat, double lng)
	{
		DataFeature dataFeature = this.CreateFeature(extendedGeometryJsonStr, id, properties);
		bool isNull = dataFeature == null;
		if (isNull)
		{
			return;
		}
		// Same first-match lookup as the other Raise methods.
		for (int i = 0; i < this.Features.Count; i++)
		{
			bool differs = !this.Features[i].Equals(dataFeature);
			if (!differs)
			{
				this.FeatureMouseOut(this.Features[i], i, x, y, lat, lng);
				break;
			}
		}
	}

	internal void RaiseMouseOver(string extendedGeometryJsonStr, string id, string properties, double x, double y, double lat, double lng)
	{
		DataFeature dataFeature = this.CreateFeature(extendedGeometryJsonStr, id, properties);
		bool isNull = dataFeature == null;
		if (isNull)
		{
			return;
		}
		// Same first-match lookup as the other Raise methods.
		for (int i = 0; i < this.Features.Count; i++)
		{
			bool differs = !this.Features[i].Equals(dataFeature);
			if (!differs)
			{
				this.FeatureMouseOver(this.Features[i], i, x, y, lat, lng);
				break;
			}
		}
	}

	internal void RaiseMouseUp(string extendedGeometryJsonStr, string id, string properties, double x, double y, double lat, double lng)
	{
		DataFeature dataFeature = this.CreateFeature(extendedGeometryJsonStr, id, properties);
		bool isNull = dataFeature == null;
		if (isNull)
		{
			return;
		}
		// Same first-match lookup as the other Raise methods.
		for (int i = 0; i < this.Features.Count; i++)
		{
			bool differs = !this.Features[i].Equals(dataFeature);
			if (!differs)
			{
				this.FeatureMouseUp(this.Features[i], i, x, y, lat, lng);
				break;
			}
		}
	}

	private FeatureClickHandler featureAdded;

	private FeatureClickHandler featureRemoved;

	private FeatureMouseHandler featureClick;

	private FeatureDragHandler featureDoubleClick;

	private FeatureDragEndHandler featureMouseDown;

	private FeatureDragEndHandler featureMouseOut;

	private FeatureDragEndHandler featureMouseOver;

	private FeatureDragEndHandler featureMouseUp;

	/// <summary>
	/// Shared by parsing incoming geometry and serializing outgoing features.
	/// </summary>
	private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

	private BridgeBase bridge;
}
