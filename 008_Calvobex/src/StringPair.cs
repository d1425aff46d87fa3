/// <summary>
/// A structure to hold a key-value pair of strings.
/// </summary>
internal class StringPair
{
	private string _Key;

	/// <summary>
	/// Get or set the Key.
	/// </summary>
	public string Key
	{
		get
		{
			return _Key;
		}
		set
		{
			_Key = value;
		}
	}

	private string _Value;

	/// <summary>
	/// Get or set the Value. 
	/// </summary>
	public string Value
	{
		get
		{
			return _Value;
		}
		set
		{
			_Value = value;
		}
	}

	public StringPair()
	{
		this.Key = string.Empty;
		this.Value = string.Empty;
	}
}
