/*
 * Base for marker settings identified only by a name fixed at construction. Name's setter is
 * private, so only the constructor sets it. Equality, hashing and the settings string are all
 * derived from it.
 */
using System.Text;

namespace Calvobex.GoogleMap.DisplaySettings.Markers
{
	public abstract class LegacyMarkerDisplaySettings : DisplaySettings.IDisplaySettings
	{
		private string name;

		/// <summary>
		/// Initializes the class' values based on the given values
		/// </summary>
		/// <param name="obj">A reference to another DisplaySettings class, whose settings will be copied</param>
		public abstract void CopyFrom(object obj);

		internal string Name
		{
			get
			{
				return name;
			}
			private set
			{
				name=value;
			}
		}

		protected LegacyMarkerDisplaySettings(string name)
		{
			Name=name;
		}

		/// <summary>
		/// Whether to objects are equal
		/// </summary>
		/// <param name="obj">The object to compare to</param>
		/// <returns>True if the objects are the same</returns>
		public override bool Equals(object obj)
		{
			// Returns false for null and for any object that is not a MarkerDisplaySettings.
			MarkerDisplaySettings marker=obj as MarkerDisplaySettings;
			if(marker==null) return false;

			return Name==marker.Name;
		}

		/// <summary>
		/// An integer based on contents of the object
		/// </summary>
		/// <returns>An integer based on contents of the object</returns>
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		internal virtual string BuildSettingsString()
		{
			// Returns just the name. Because the method is virtual, a subclass may override it to
			// add its own settings.
			StringBuilder builder=new StringBuilder();
			builder.Append(Name);
			return builder.ToString();
		}
	}
}
