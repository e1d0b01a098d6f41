using Jalvador.BaseLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary.Properties;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Parameters Manager
    /// </summary>
    /// <remarks>
    /// If IModifiable instance is not null, It's notified in the timing of the value modified.
    /// You can reset the saved state.
    /// </remarks>
    public class ParameterRegistry : NotifyPropertyChangedBase
	{
		#region virtual function

        /// <summary>
        /// Register a parameter
        /// </summary>
        /// <param name="f"></param>
        /// <param name="reportState">If not null, be notified to reset saved state if parameter value is modified.</param>
		virtual public void RegisterParameter(ParameterField f, IModifiable reportState)
		{
			// Registering a duplicate Name is silently ignored, and the first ReportModified
			// stays. Only Name is checked, so a twin name clashing with an existing name is still
			// added.
			if(!_registeredNames.Contains(f.Name))
			{
				_registeredParameters.Add(f);
				_registeredNames.Add(f.Name);
                if (f.HasTwinName)
                {
                    // Twin names are looked up too, so they can be set and queried like primary
                    // names.
                    _registeredNames.Add(f.TwinName);
                }
                f.ReportModified = reportState;
            }
		}

        /// <summary>
        /// Registered parameters
        /// </summary>
		public IReadOnlyList<ParameterField> RegisteredParameters
		{
			get
			{
				// This is the live list, so code holding it sees later registrations.
				return _registeredParameters;
			}
		}

        /// <summary>
        /// Check if specified parameter is registered
        /// </summary>
        /// <param name="name">parameter name</param>
        /// <returns>True if registered</returns>
		public bool HasRegisteredParameter(string name)
		{
			return _registeredNames.Contains(name);
		}

        /// <summary>
        /// Set parameter value by name
        /// </summary>
        /// <param name="parameterName">registered parameter name</param>
        /// <param name="value">parameter value as string</param>
        /// <returns>true if succeeded</returns>
        virtual public bool SetRegisteredParameterValue(string parameterName, string value)
        {
            if (string.IsNullOrEmpty(parameterName) || !_registeredNames.Contains(parameterName))
            {
                return false;
            }
            // Cannot be null, since every name in the set came from a registered parameter. The
            // first match wins if a name is shared.
            var pf = _registeredParameters.FirstOrDefault(x => x.Name == parameterName || x.TwinName == parameterName);
            pf.ValueAsString = value;
            return true;
        }
        #endregion

        #region public utility functions

        /// <summary>
        /// Copy parameters values
        /// </summary>
        /// <param name="src">values source</param>
        public void CopyRegisteredParametersValues(ParameterRegistry src)
        {
            using (var iter = src.RegisteredParameters.GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    var otherParameter = iter.Current;
                    // Matches on any pairing of name and twin name, so a field still matches when
                    // the source lists the pair in the other order.
                    var thisPF = _registeredParameters.FirstOrDefault(x => x.IsSameParameter(otherParameter));
                    if (thisPF != null)
                    {
                        thisPF.CopyValueFrom(otherParameter);
                    }
                }
            }
        }

        #endregion

        #region private members

        /// <summary>
        /// Kept in registration order, which is the order RegisteredParameters returns.
        /// </summary>
        private List<ParameterField> _registeredParameters = new List<ParameterField>(32);
        private HashSet<string> _registeredNames = new HashSet<string>();

		#endregion
	}
}
