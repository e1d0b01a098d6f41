using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>A general class that implements INotifyPropertyChanged, has a list of ParameterFields and utility functions to go with it.</summary>
    public class ParameterRegistry : NotifyPropertyChangedBase
	{
	    #region PUBLIC FEATURES

	    /// <summary>Each new control must register parameters. Registered parameters are automatically read
		/// from BASIC after connecting to the controller.</summary>
	    public virtual void RegisterParameter(ParameterField f, IModified reportState)
		{
			// The first registration of a name wins; re-registering the same name is ignored, and
			// the new reportState is not attached.
			if (!_registeredNames.Contains(f.Name))
			{
				_registeredParameters.Add(f);
				_registeredNames.Add(f.Name);
				if (f.HasTwinName)
					_registeredNames.Add(f.TwinName);
				f.ReportState = reportState;
			}
		}

		/// <summary>Read only access to the registered parameter list.</summary>
		public IReadOnlyList<ParameterField> RegisteredParameters { get { return _registeredParameters; } }

		/// <summary>See if a parameter name has been registered.</summary>
		public bool HasRegisteredParameter(string name)
		{
			return _registeredNames.Contains(name);
		}

		/// <summary>Find a registered parameter and update its value state.</summary>
		/// <remarks>This function does not raise an exception when the name is not found. It returns false.</remarks>
		public virtual bool SetRegisteredParameterValue(string parameterName, string value)
	    {
			// A name that is known, whether primary or twin, has a matching field, so pf is not
			// null below.
			if (string.IsNullOrEmpty(parameterName) || !_registeredNames.Contains(parameterName)) return false;
			// A twin name resolves to its owning field, so setting either name updates the same
			// value.
			var pf = _registeredParameters.FirstOrDefault(x => x.Name == parameterName || x.TwinName == parameterName);
		    pf.ValueAsString = value;
		    return true;
	    }

		/// <summary>Use this to copy all the values from a previously registered instance to the copy of this instance.</summary>
		public void CopyRegisteredParametersValues(ParameterRegistry src)
		{
			foreach (var fi in src.RegisteredParameters)
			{
				// Matches on any pairing of name and twin, so a field still matches when the
				// source lists the pair in the other order.
				var fo = _registeredParameters.FirstOrDefault(x => x.IsSameParameter(fi));
				// Source parameters with no counterpart here are skipped silently.
				if (fo != null)
					fo.CopyValueFrom(fi);
			}
		}

		#endregion PUBLIC FEATURES
        #region INTERNAL IMPLEMENTATION

		private List<ParameterField> _registeredParameters = new List<ParameterField>(32);
		private HashSet<string> _registeredNames = new HashSet<string>();
		#endregion INTERNAL IMPLEMENTATION

	}	// class ParameterRegistry
}
