/*
 * Keeps per-property validation messages for WPF binding through INotifyDataErrorInfo, each
 * flagged as an error or a warning. The Validate overloads run data-annotation checks on the whole
 * object, on a set of properties or on one property. All of them feed ProcessValidationResults,
 * which replaces the stored messages for the checked scope, raises ErrorsChanged for each touched
 * property and recomputes Errors and IsValid. Warnings are shown like errors but don't make the
 * object invalid.
 */
using iSiMAN5.App.Controls;
using CalroNia.Wpf.Extensions;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace iSiMAN5.App.Model.Base
{
	public class ValidationBase : NotifyPropertyChangedBase, INotifyDataErrorInfo
	{
		/// <summary>
		/// Keyed by property name. It is concurrent because ValidateAsync updates it from
		/// thread-pool threads while the UI thread reads it.
		/// </summary>
		private readonly ConcurrentDictionary<string, List<(string message, bool isWarning)>> _validationErrors = new ConcurrentDictionary<string, List<(string, bool)>>();

		public bool IsValid { get { return _isValid; } protected set { if (_isValid == value) return; _isValid = value; OnPropertyChanged(nameof(IsValid)); } }

		public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;
		private void OnErrorsChanged(string propertyName) { ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName)); }

		/// <summary>
		/// With a null or empty name, returns every stored message of all properties. For a
		/// property with no entry, returns null.
		/// </summary>
		public IEnumerable? GetErrors(string? propertyName)
		{
			List<string>? errors;

			if (string.IsNullOrEmpty(propertyName))
			{
				errors = _validationErrors.Values.SelectMany(x => x).Select(y => y.message).ToList();
			}
			else
			{
				_validationErrors.TryGetValue(propertyName, out var errorMessages);
				errors = errorMessages?.Select(x => x.message).ToList();
			}

			return errors;
		}

		public bool HasErrors
		{
			get
			{
				// Counts warnings too, so an object with only warnings has HasErrors true while
				// IsValid stays true.
				return _validationErrors.Any(kv => kv.Value != null && kv.Value.Count > 0 && kv.Value.Any(x => x.message != null));
			}
		}

		public string? Errors { get { return _error; } private protected set { if (string.Equals(_error, value, StringComparison.Ordinal)) return; _error = value; OnPropertyChanged(nameof(Errors)); } }

		/// <summary>
		/// Runs on a thread-pool thread, so ErrorsChanged and the PropertyChanged events for Errors
		/// and IsValid are raised from that thread. Runs of one object take turns, so a run that
		/// read an older value cannot overwrite the results of a later one.
		/// </summary>
		public Task<bool> ValidateAsync()
		{
			return Task.Run(() => { lock (_validationErrors) return Validate(); });
		}

		public Task<bool> ValidateAsync(string propertyName)
		{
			return Task.Run(() => { lock (_validationErrors) return Validate(propertyName); });
		}

		/// <summary>
		/// Validates the model and raises property change notifications so WPF controls can refresh the display of error messages.
		/// </summary>
		/// <returns>True if valid, otherwise False.</returns>
		public bool Validate()
		{
			ValidationContext validationContext = new ValidationContext(this, null, null);
			List<ValidationResult> validationResults = new List<ValidationResult>();
			Validator.TryValidateObject(this, validationContext, validationResults, true);
			ProcessValidationResults(validationResults);

			return IsValid;
		}

		/// <summary>
		/// Validates the whole object but keeps only results that name one of the given properties.
		/// Returns false when warnings remain, unlike Validate(), which returns IsValid.
		/// </summary>
		public bool Validate(params string[] properties)
		{
			ValidationContext validationContext = new ValidationContext(this);
			List<ValidationResult> validationResults = new List<ValidationResult>();
			Validator.TryValidateObject(this, validationContext, validationResults, true);
			validationResults = validationResults.Where(x => x.MemberNames.Any(y => properties.Contains(y))).ToList();
			ProcessValidationResults(validationResults, new List<string>(properties));

			return validationResults.Count == 0;
		}

		public virtual bool Validate(string propertyName)
		{
			ValidationContext validationContext = new ValidationContext(this) { MemberName = propertyName };
			List<ValidationResult> validationResults = new List<ValidationResult>();
			// Checks only the attributes of this one property against its current value, which is
			// read by name through the GetPropertyValue extension.
			Validator.TryValidateProperty(this.GetPropertyValue(propertyName), validationContext, validationResults);
			ProcessValidationResults(validationResults, new List<string> { propertyName });

			return validationResults.Count == 0;
		}

		/// <summary>
		/// Loops through a Validation Results array and updates the stored validation errors with the new values.
		/// </summary>
		/// <param name="validationResults">Validation Results from the Validate() methods.</param>
		/// <param name="properties">Properties whose errors are refreshed. Defaults to null, which refreshes all properties.</param>
		protected internal void ProcessValidationResults(List<ValidationResult> validationResults, List<string>? properties = null)
		{
			// Remove all stale validation errors
			foreach (var kv in _validationErrors.Where(x => properties == null || properties.Contains(x.Key)).ToList())
				if (validationResults.All(r => r.MemberNames.All(m => m != kv.Key)))
				{
					// An entry in scope that no new result names is dropped; with properties null,
					// every stored entry is in scope. For example, Validate("Name") can clear Name
					// but never touches Description.
					_validationErrors.TryRemove(kv.Key, out var _);
					OnErrorsChanged(kv.Key);
				}

			// Add the new errors
			foreach (var group in validationResults.SelectMany(r => r.MemberNames, (r, m) => new { r, m }).GroupBy(g => g.m, a => a.r))
			{
				// A result that names two members is grouped under both. A member's messages are
				// replaced by the new list, not merged with it, and WarningValidationResult
				// entries are flagged as warnings.
				var errors = group.Select(r => (r.ErrorMessage, r is WarningValidationResult)).ToList();

				if (_validationErrors.ContainsKey(group.Key))
				{
					_validationErrors.TryRemove(group.Key, out var _);
				}
				_validationErrors.TryAdd(group.Key, errors!);

				OnErrorsChanged(group.Key);
			}

			// Errors and IsValid are computed over all stored entries, not only the checked scope.
			// For example, Name with one warning and Description with one error give two lines in
			// Errors and IsValid false; with only the warning, IsValid is true.
			Errors = string.Join(Environment.NewLine, _validationErrors.SelectMany(x => x.Value).Select(y => y.message).ToList());
			IsValid = !HasErrors || _validationErrors.All(kv => kv.Value != null && kv.Value.All(x => x.isWarning));
		}

		/// <summary>
		/// Drops the entries and raises ErrorsChanged, but leaves Errors and IsValid as they were
		/// until the next validation run.
		/// </summary>
		protected internal void RemoveErrors(params string[] properties)
		{
			foreach (string propertyName in properties)
			{
				_validationErrors.TryRemove(propertyName, out var _);
				OnErrorsChanged(propertyName);
			}
		}

		private bool _isValid = true;
		private string? _error;
	}
}
