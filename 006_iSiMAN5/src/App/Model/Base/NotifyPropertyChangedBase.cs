/*
 * Raises PropertyChanged and, for objects that are also ValidationBase, starts validation of any
 * changed property that carries a data-annotation attribute. The names of such properties are
 * found by reflection once per runtime type and cached in a static table shared by all instances.
 */
using CalroNia.Wpf.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;

namespace iSiMAN5.App.Model.Base
{
	public class NotifyPropertyChangedBase : INotifyPropertyChanged
	{
		private static readonly ConcurrentDictionary<Type, List<string>> _validationPropertiesCache = new();
		private List<string>? _validationProperties = null;

		private List<string> ValidationProperties
		{
			get
			{
				if (_validationProperties == null)
					InitValidationProperties();

				return _validationProperties!;
			}
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Validation is started but not awaited, so PropertyChanged is normally raised before
			// the property's errors are updated.
			if (this is ValidationBase vm && ValidationProperties.Contains(propertyName))
				vm.ValidateAsync(propertyName);

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void InitValidationProperties()
		{
			var type = GetType();
			if (_validationPropertiesCache.ContainsKey(type))
			{
				_validationProperties = _validationPropertiesCache[type];
			}
			else
			{
				List<string> properties = new();
				foreach (var p in type.GetProperties())
				{
					if (Attribute.IsDefined(p, typeof(ValidationAttribute), true))
						properties.Add(p.Name);
				}
				_validationProperties = properties;
				// If two instances of a new type race here, each keeps its own list and only the
				// first one is cached.
				_validationPropertiesCache.TryAdd(type, properties);
			}
		}
	}
}
