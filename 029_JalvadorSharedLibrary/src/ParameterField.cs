/*
 * Extends the numeric field ValueField_D with a parameter name and an optional twin name. The
 * limits go both to the base constructor and, through the private Initialize, to the base
 * Initialize together with the feature name. IsSameParameter guards CopyValueFrom so that values
 * only move between fields of the same parameter. AddBASCommand writes one assignment line per
 * name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    [DebuggerDisplay("Name = {Name}, Value = {value}")]
    public class ParameterField : ValueField_D
    {
        string _parameterName;
        string _twinParameterName;

        public ParameterField(string paramName, char minLimitType, double minValue, double maxValue, char maxLimitType = default, string featureSupportName = null)
            : base(minLimitType, minValue, maxValue, maxLimitType)
        {
            Initialize(paramName, null, minLimitType, minValue, maxValue, maxLimitType, featureSupportName);
        }

        public ParameterField(string paramName, string twinParameterName, char minLimitType, double minValue, double maxValue, char maxLimitType = default, string featureSupportName = null)
            : base(minLimitType, minValue, maxValue, maxLimitType)
        {
            Initialize(paramName, twinParameterName, minLimitType, minValue, maxValue, maxLimitType, featureSupportName);
        }

        /// <summary>
        /// The name is checked first, so an empty name throws before any limits or names are
        /// stored.
        /// </summary>
        private void Initialize(string paramName, string twinParameterName, char minLimitType, double minValue, double maxValue, char maxLimitType, string featureSupportName = null)
        {
            if (string.IsNullOrEmpty(paramName))
            {
                throw new ArgumentException("paramName");
            }

            Initialize(minLimitType, minValue, maxValue, maxLimitType, featureSupportName);

            _parameterName = paramName;
            _twinParameterName = twinParameterName;
        }

        public string Name
        {
            get
            {
                return _parameterName;
            }
        }

        public string TwinName
        {
            get
            {
                return _twinParameterName;
            }
        }

        public bool HasTwinName
        {
            get { return !string.IsNullOrEmpty(_twinParameterName); }
        }

        /// <summary>
        /// Copy contents(plus isDefault flag) from other.
        /// </summary>
        /// <param name="other">Source</param>
        public virtual void CopyValueFrom(ParameterField other)
        {
            // Only values of the same parameter can be copied.
            if (!IsSameParameter(other))
            {
                // A mismatch throws instead of copying, so the base copy only ever runs for a
                // matching parameter.
                throw new ApplicationException(Localizable.StrParameterNameMismatch);
            }
            base.CopyValueFrom(other);
        }

        /// <summary>
        /// True when the two fields name the same parameter: any pairing of name and twin name
        /// matches, so a pair listed in the other order still does.
        /// </summary>
        public bool IsSameParameter(ParameterField other)
        {
            // The HasTwinName guard stops a missing twin on both sides from matching as null
            // equals null. Name == other.TwinName compares against null when the other field has
            // no twin, and that is false for a non-empty Name.
            return Name == other.Name || Name == other.TwinName || (HasTwinName && (TwinName == other.Name || TwinName == other.TwinName));
        }

        public virtual void AddBASCommand(StringBuilder output)
        {
            // When HasError is set, the literal text ' Not set replaces the number. Otherwise "G"
            // with the invariant culture always writes '.' as the decimal separator, so a value of
            // 1.5 gives a line such as A = 1.5.
            string value = HasError ? "' Not set" : Value.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
            output.AppendFormat("{0} = {1}", Name, value);
            output.AppendLine();
            // The twin receives the same value text on its own line.
            if (!string.IsNullOrEmpty(TwinName))
            {
                output.AppendFormat("{0} = {1}", TwinName, value);
                output.AppendLine();
            }
        }
    }
}
