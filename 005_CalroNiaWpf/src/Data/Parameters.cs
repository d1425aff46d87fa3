/*
 * Collects name/value pairs that DAL.GetCommand turns into SQL markers and DbParameter objects.
 * The nested Parameter type lets several pairs be passed to one constructor.
 */
using System.Collections;
using System.Collections.Generic;

namespace CalroNia.Wpf.Data
{
	public class Parameters
	{
		public class Parameter
		{
			private readonly string _name;
			private readonly object _value;

			public Parameter(string name, object value)
			{
				_name = name;
				_value = value;
			}

			public string Name
			{
				get { return _name; }
			}

			public object Value
			{
				get { return _value; }
			}
		}

		private Dictionary<string, object> parameters;

		public Parameters()
		{
			parameters = new Dictionary<string, object>();
		}

		public Parameters(string name, object value)
			: this()
		{
			parameters.Add(name, value);
		}

		public Parameters(params Parameter[] parameters)
			: this()
		{
			foreach (var param in parameters)
			{
				Add(param.Name, param.Value);
			}
		}

		/// <summary>
		/// Names must be unique: Dictionary.Add throws on a repeated name, including in the
		/// constructors.
		/// </summary>
		public void Add(string name, object value)
		{
			parameters.Add(name, value);
		}

		/// <summary>
		/// Returns the live dictionary itself, not a copy.
		/// </summary>
		public IDictionary Collection
		{
			get { return parameters; }
		}
	}
}
