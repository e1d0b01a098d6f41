using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Provides a helper to realize the <see cref="System.ComponentModel.INotifyDataErrorInfo"/> interface.
	/// </summary>
	public class NotifyDataErrorHelper
	{
		/// <summary>
		/// Both callbacks are required; the constructor throws ArgumentNullException for null.
		/// </summary>
		private Action<String> _raiseErrorsChanged;
		private Action _raiseHasErrorsChanged;

		/// <summary>
		/// Gets a value indicating whether there are any validation errors.
		/// </summary>
		public bool HasErrors
		{
			// Sets emptied by ClearError or ClearErrors stay in the map, so only non-empty sets
			// count.
			get { return _errorMap.Any(e => e.Value.Any()); }
		}

		/// <summary>
		/// Key "" holds entity-level errors, and null property names are mapped to it.
		/// </summary>
		private Dictionary<String, HashSet<String>> _errorMap = new Dictionary<String, HashSet<String>>();

		/// <summary>
		/// Initializes a new instance of the <see cref="NotifyDataErrorHelper"/> class.
		/// </summary>
		/// <param name="raiseErrorsChanged">
		/// The callback that is invoked whenever a property-specific error condition has been changed.
		/// It should be defined as: (propertyName) => ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
		/// </param>
		/// <param name="raiseHasErrorsChanged">
		/// The callback that is invoked whenever a general error condition (not specific for a particular property or field) has been changed.
		/// It should be defined as: () => NotifyPropertyChanged("HasErrors");
		/// </param>
		public NotifyDataErrorHelper(Action<String> raiseErrorsChanged, Action raiseHasErrorsChanged)
		{
			_raiseErrorsChanged = raiseErrorsChanged ?? throw new ArgumentNullException(nameof(raiseErrorsChanged));
			_raiseHasErrorsChanged = raiseHasErrorsChanged ?? throw new ArgumentNullException(nameof(raiseHasErrorsChanged));
		}

		/// <summary>
		/// Gets the validation errors for a specified property or for the entire object.
		/// </summary>
		/// <param name="propertyName">The name of the property to retrieve validation errors for; or null or <see cref="String.Empty"/>,
		/// to retrieve entity-level errors.</param>
		/// <returns>The validation errors for the property or entity.</returns>
		public IEnumerable GetErrors(String propertyName)
		{
			// Unknown names give null, not an empty sequence. A known name returns the live set
			// itself, so callers see later changes.
			if (!_errorMap.TryGetValue(propertyName ?? String.Empty, out var errorSet))
				return null;

			return errorSet;
		}

		/// <summary>
		/// Gets all validation errors.
		/// </summary>
		/// <returns>The validation errors for all properties and for the entire object.</returns>
		public IEnumerable<String> GetAllErrors()
		{
			// Lazy: adding or removing errors while this is enumerated makes the enumeration throw
			// InvalidOperationException.
			foreach (var errorSet in _errorMap.Values)
				foreach (var e in errorSet)
					yield return e;
		}

		/// <summary>
		/// Adds an error to the current <see cref="NotifyDataErrorHelper"/> instance.
		/// </summary>
		public void AddError(String errorText, [CallerMemberName] String propName = "")
		{
			// CallerMemberName supplies the calling member's name. An explicit null targets
			// entity-level errors.
			if (propName == null)
				propName = String.Empty;

			if (!String.IsNullOrEmpty(errorText))
			{
				if (!_errorMap.TryGetValue(propName, out var errorSet) || errorSet == null)
					_errorMap[propName] = errorSet = new HashSet<string>();

				// ErrorsChanged is raised only when the property goes from no errors to one.
				// Further or duplicate texts do not raise it, but the HasErrors callback runs on
				// every non-empty add.
				bool fireErrorChangeOnlyOnEmpty = errorSet.Count == 0;
				errorSet.Add(errorText);
				if (fireErrorChangeOnlyOnEmpty)
					_raiseErrorsChanged.Invoke(propName);

				_raiseHasErrorsChanged.Invoke();
			}
		}

		/// <summary>
		/// Removes an error from the current <see cref="NotifyDataErrorHelper"/> instance.
		/// </summary>
		public void ClearError(String errorText, [CallerMemberName] String propName = "")
		{
			if (propName == null)
				propName = String.Empty;

			// Both callbacks run only when the text was present. ErrorsChanged fires on every
			// removal, not only when the set becomes empty.
			if (!String.IsNullOrEmpty(errorText)
				&& _errorMap.TryGetValue(propName, out var errorSet) && errorSet != null && errorSet.Contains(errorText))
			{
				errorSet.Remove(errorText);
				_raiseErrorsChanged.Invoke(propName);
				_raiseHasErrorsChanged.Invoke();
			}
		}

		/// <summary>
		/// Adds or remove an error with to the current <see cref="NotifyDataErrorHelper"/> instance, depending on the specified condition.
		/// </summary>
		/// <param name="condition">If <c>true</c> the error is added; if <c>false</c> the error is removed.</param>
		/// <param name="errorText">The error to add or remove.</param>
		/// <param name="propName">A property name.</param>
		public void AddOrRemoveError(bool condition, String errorText, [CallerMemberName]String propName = "")
		{
			if (condition)
				AddError(errorText, propName);
			else
				ClearError(errorText, propName);
		}

		/// <summary>
		/// Removes all errors from the current <see cref="NotifyDataErrorHelper"/> instance.
		/// </summary>
		public void ClearErrors([CallerMemberName] String propName = "")
		{
			if (propName == null)
				propName = String.Empty;

			// Clearing an unknown or already empty property raises nothing. The emptied set stays
			// in the map.
			if (_errorMap.TryGetValue(propName, out var errorSet)
				&& errorSet != null && errorSet.Count > 0)
			{
				errorSet.Clear();
				_raiseErrorsChanged.Invoke(propName);
				_raiseHasErrorsChanged.Invoke();
			}
		}
	}
}
