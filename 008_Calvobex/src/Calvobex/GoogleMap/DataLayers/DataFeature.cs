using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvobex.GoogleMap.DataLayers
{
	/// <summary>
	/// A DataFeature is a Geometry with an ID and Properties.
	/// </summary>
	public class DataFeature
	{
		const string KEY_TYPE = "type";
		const string VALUE_FEATURE = "Feature";
		const string KEY_PROPERTIES = "properties";
		const string KEY_GEOMETRY = "geometry";

		private Calvobex.GoogleMap.DataLayers.Geometries.Geometry _Geometry;

		/// <summary>
		/// Get or set the Geometry class.
		/// </summary>
		public Calvobex.GoogleMap.DataLayers.Geometries.Geometry Geometry
		{
			get
			{
				return _Geometry;
			}
			set
			{
				_Geometry = value;
			}
		}

		private string _Id;

		/// <summary>
		/// Get or set the Id.
		/// </summary>
		public string Id
		{
			get
			{
				return _Id;
			}
			set
			{
				_Id = value;
			}
		}

		private Dictionary<string, string> _Properties;

		/// <summary>
		/// Get the property as a dictionary of key value pairs.
		/// </summary>
		public Dictionary<string, string> Properties
		{
			get
			{
				return _Properties;
			}
			private set
			{
				_Properties = value;
			}
		}

		/// <summary>
		/// Creates an empty Feature.
		/// </summary>
		public DataFeature()
		{
			Properties = new Dictionary<string, string>();
		}

		internal object ToDictionary()
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			result.Add(KEY_TYPE, VALUE_FEATURE);

			if(Properties.Count > 0)
				result.Add(KEY_PROPERTIES, Properties);

			if(Geometry != null)
				result.Add(KEY_GEOMETRY, Geometry.ToDictionary());

			return result;
		}

		/// <summary>
		/// Clears the DataFeature.
		/// </summary>
		public void Clear()
		{
			if(Geometry != null)
				Geometry.Clear();

			Properties.Clear();
		}

		public override bool Equals(object obj)
		{
			DataFeature df = obj as DataFeature;

			if(df == null || ((Geometry == null && df.Geometry != null) || (Geometry != null && df.Geometry == null)))
				return false;
			else if(Geometry != null && !Geometry.Equals(df.Geometry))
				return false;

			if(Id != df.Id)
				return false;

			if(Properties.Count != df.Properties.Count)
				return false;

			foreach(KeyValuePair<string, string> kvp in Properties)
			{
				if(!df.Properties.ContainsKey(kvp.Key))
					return false;
				else if(kvp.Value != df.Properties[kvp.Key])
					return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			int result = Properties.GetHashCode();

			if(Geometry != null)
				result ^= Geometry.GetHashCode();

			if(Id != null)
				result ^= Id.GetHashCode();

			return result;
		}
	}
}
