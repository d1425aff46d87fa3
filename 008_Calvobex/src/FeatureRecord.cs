/// <summary>
/// Pairs a geometry string with an integer sort order, both internal read-write properties.
/// </summary>
internal class FeatureRecord
{
	private int _SortOrder;

	internal int SortOrder
	{
		get
		{
			return _SortOrder;
		}

		set
		{
			_SortOrder = value;
		}
	}

	private string _Geometry;

	internal string Geometry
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

}
