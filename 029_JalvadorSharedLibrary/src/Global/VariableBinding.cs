using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.Global
{
    /// <summary>
    /// The base class for all variable bindings. Holds index and basic manipulations with binding. Also represents
    /// group of variables that can be bound to given points (bindings).
    /// </summary>
    public abstract class VariableBinding : NotifyPropertyChangedBase, IComparable
    {
        public const int InvalidPointIndex = -1;

        protected VariableBindingFactory _factory;
        private int _index = InvalidPointIndex;
        private List<string> _issues;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="factory">The factory that creates this instance.</param>
        protected VariableBinding(VariableBindingFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Applies this binding to given variable.
        /// </summary>
        /// <returns>The binding that was replaced.</returns>
        public abstract VariableBinding ApplyTo(IBindingTarget var);
        /// <summary>
        /// Visitor pattern accept method.
        /// </summary>
        /// <param name="visitor">The visitor that accepts visit.</param>
        public abstract void Accept(IVariableBindingVisitor visitor);
        /// <summary>
        /// Returns the human readable binding.
        /// </summary>
        /// <param name="localized">True - localized, false - global memory value.</param>
        /// <returns>The string description of the binding.</returns>
        public abstract string ToString(bool localized);
        /// <summary>
        /// Generates the from that can be sent to controller including the binding
        /// using its global memory value. Used in global.var data file generation.
        /// </summary>
        /// <returns>The string description of the binding in global memory value form.</returns>
        public abstract string ToGlobalData();

        /// <summary>
        /// Proxy to language independent binding.
        /// </summary>
        public ResourceKey ImageKey
        {
            get { return _factory.ImageKey; }
        }
        /// <summary>
        /// Proxy to language independent title.
        /// </summary>
        public string Title
        {
            get { return _factory.Title; }
        }
        /// <summary>
        /// Proxy to language shared memory flag.
        /// </summary>
        public bool IsSharedMemory
        {
            get { return _factory.IsSharedMemory; }
        }
        /// <summary>
        /// Proxy to embedded shared memory profile name.
        /// </summary>
        public string ProfileName
        {
            get { return _factory.ProfileName; }
        }
        /// <summary>
        /// Proxy to binding variable type.
        /// </summary>
        public BindingType VariableBindingType
        {
            get { return _factory.VariableBindingType; }
        }
        /// <summary>
        /// Proxy to binding variable class.
        /// </summary>
        public BindingClass VariableBindingClass
        {
            get { return _factory.VariableBindingClass; }
        }
        /// <summary>
        /// Proxy to binding factory.
        /// </summary>
        public VariableBindingFactory Factory
        {
            get { return _factory; }
        }
        /// <summary>
        /// Proxy to factory support for arrays
        /// </summary>
        public virtual bool SupportsArrays
        {
            get { return _factory.SupportsArrays; }
        }
        /// <summary>
        /// Returns the generic variable binding index.
        /// </summary>
		public int Index
		{
			get { return _index; }
			set
			{
				if (value != _index)
				{
                    _index = value;
                    NotifyPropertyChanged("Index");
                    NotifyPropertyChanged("IsComplete");
				}
			}
		}
        /// <summary>
        /// Returns that this binding is auto binding.
        /// </summary>
        public bool IsAuto
        {
            // Any binding of class Global counts as auto whatever its type, so it is always
            // complete and is skipped by the hard-coded range checks.
            get { return VariableBindingType == BindingType.VR_AUTO || VariableBindingType == BindingType.Table_Auto || VariableBindingClass == BindingClass.Global; }
        }
        /// <summary>
        /// Loads instance from given match as such (not from profile).
        /// </summary>
        /// <param name="result">Match result to use.</param>
        /// <returns>True if loaded, false otherwise.</returns>
        public virtual bool LoadFrom(Match result)
        {
            if (!result.Groups["index"].Success)
                return false;
            // int.Parse throws if the captured index group is not a valid integer; only a missing
            // group returns false.
            Index = int.Parse(result.Groups["index"].Value);
            return true;
        }
        /// <summary>
        /// Loads the binding from given vaiable. Global variables and bindings (as well as )
        /// shared memory ones can't have bindings.
        /// </summary>
        /// <param name="var">Variable to load binding from.</param>
        public virtual void LoadFrom(IBindingTarget var)
        {
            // A null var gives an empty profile, which resets Index to -1. The next statement then
            // dereferences var, so a null var still fails there.
            string profile = var != null ? var.EmbeddedProfile : string.Empty;
            LoadFrom(profile);

            ///
            /// The first call (LoadFrom(profile)) does populates Index property, but does not
            /// call to IBindingManager object to allocate index in it. Therefore call for manager
            /// directly in case of index is not -1.
            ///
            if (Index != VariableBinding.InvalidPointIndex && !var.IsGlobal)
            {
                // The manager is asked to allocate only when the profile yielded an index, and
                // never for a global variable.
                IBindingManager manager = var.Manager.Project.GetBindingManager(this.VariableBindingType);
                manager?.AllocateBinding(var);
            }
        }
        /// <summary>
        /// Loads the binding from given profile.
        /// </summary>
        /// <param name="profile">Profile name to load binding from.</param>
        public virtual void LoadFrom(string profile)
        {
            if (string.IsNullOrEmpty(profile))
            {
                Index = InvalidPointIndex;
                return;
            }
            try
            {
                // Any parse failure, whether from a missing INDEX token or a non-numeric value,
                // leaves the binding unset at -1 instead of throwing.
                this.Index = VariableBinding.ParseProfileValue(profile, "INDEX");
            }
            catch (Exception)
            {
                Index = InvalidPointIndex;
            }
        }
        /// <summary>
        /// Clones given binding.
        /// </summary>
        /// <param name="manager">The Global data mnager.</param>
        /// <returns>Cloned binding.</returns>
        public virtual VariableBinding Clone(GlobalDataManager manager)
        {
            // The clone copies only the profile and Index. Issues and subclass fields such as the
            // bit index are not carried over.
            var clone = Factory.CreateBinding(ProfileName, manager);
            clone.Index = Index;
            return clone;
        }
        /// <summary>
        /// Checks that binding can be applied to given type.
        /// </summary>
        /// <param name="typeDefinition">Type to be checked for support.</param>
        /// <returns>True if supported, false otherwise.</returns>
        public virtual bool SupportsType(TypeDefinition typeDefinition)
        {
            return _factory.SupportsType(typeDefinition);
        }
        /// <summary>
        /// Gets supported types by this binding.
        /// </summary>
        /// <param name="types">Types list to get supported types from.</param>
        /// <returns>List of type names supported by this binding.</returns>
        public virtual IEnumerable<string> GetSupportedTypes(SortedDictionary<string, TypeDefinition> types)
        {
            return _factory.GetSupportedTypes(types);
        }
        /// <summary>
        /// Indicates that this binding is complete. Auto biding is complete by definition.
        /// </summary>
        public virtual bool IsComplete
        {
            // Auto bindings are complete even while Index is -1.
            get { return IsAuto || Index != VariableBinding.InvalidPointIndex; }
        }
        /// <summary>
        /// Indicates that this binding has issues after check.
        /// </summary>
        public bool HasIssues
        {
            // _issues is either null or non-empty, because SetIssues never stores an empty list,
            // so a null check is enough.
            get { return _issues != null; }
        }
        /// <summary>
        /// Binding issues.
        /// </summary>
        public IEnumerable<string> Issues
        {
            get { return _issues; }
        }
        #region Static API
        /// <summary>
        /// Parses given name as global binding and returns instance on it.
        /// </summary>
        /// <param name="binding">The string to be parsed as binding.</param>
        /// <returns>Instance of  global binding. Null if given string is not a global binding.</returns>
        public static VariableBinding ParseBinding(string binding, bool isAuto, GlobalDataManager manager)
        {
            string bindingType = "";
            string index = "";
            string subbit = "";
            bool bindingFlag = false;
            bool subBitFlag = false;

            BindingType result = BindingType.None;
            ///
            /// The assumed format of a binding string is:
            /// BindingName ([()] Optional)
            /// ---or---
            /// BindingName(Index) 
            /// ---or---
            /// BindingName(Index).SubBit 
            /// ---or---
            /// BindingName
            /// ---or---
            /// BindingName.SubBit
            /// 
            /// Where:
            /// BindingName should be concatenated into bindingType
            /// Index should be concatenated into index
            /// SubBit should be concatenated into subbit
            ///
            if (string.IsNullOrEmpty(binding))
            {
                // With a null bindingType no type matches, so null or empty input returns null.
                bindingType = null;
            }
            else
            {
                // Each character goes into the name until '(' is seen, into the index until ')' or
                // '.', and into the subbit after the first '.'. "VR(12).3" gives "VR", "12" and
                // "3". The '.' itself is added to bindingType if there was no '(', so "VR.3" gives
                // the name "VR.3".
                for (int i = 0; i < binding.Length; i++)
                {
                    if (!bindingFlag && binding[i] != '(')
                        bindingType = bindingType + binding[i];
                    if (bindingFlag && !subBitFlag && binding[i] != ')' && binding[i] != '.')
                        index = index + binding[i];
                    if (subBitFlag)
                        subbit = subbit + binding[i];
                    if (binding[i] == '(')
                        bindingFlag = true;
                    if (binding[i] == '.')
                        subBitFlag = true;
                }
            }
            ///
            /// Now since we have everything extracted we 
            /// can detect the type and if there is index number.
            ///
            result = BindingType.None;
            // Each type accepts a short controller token, the localized name, or the enum name.
            if (bindingType == "AIN" || bindingType == Localizable.AnalogInput || bindingType == BindingType.AnalogInput.ToString())
            {
                result = BindingType.AnalogInput;
            }
            else if (bindingType == "AOUT" || bindingType == Localizable.AnalogOutput || bindingType == BindingType.AnalogOutput.ToString())
            {
                result = BindingType.AnalogOutput;
            }
            else if (bindingType == "IN" || bindingType == Localizable.DigitalInput || bindingType == BindingType.DigitalInput.ToString())
            {
                result = BindingType.DigitalInput;
            }
            else if (bindingType == "OP" || bindingType == Localizable.DigitalOutput || bindingType == BindingType.DigitalOutput.ToString())
            {
                result = BindingType.DigitalOutput;
            }
            else if (bindingType == "READ_OP" || bindingType == Localizable.DigitalOutputReadout || bindingType == BindingType.DigitalOutputReadout.ToString())
            {
                result = BindingType.DigitalOutputReadout;
            }
            else if (bindingType == "GLOBAL")
            {
                result = BindingType.Global;
            }
			else if (bindingType == "VR" && binding.Contains(".") || bindingType == "VR_BIT")
			{
				result = BindingType.VR_BIT;
			}
			else if (bindingType == "TABLE" && binding.Contains(".") || bindingType == "TABLE_BIT")
			{
				result = BindingType.TABLE_BIT;
			}
			else if (bindingType == "VR" && isAuto)
            {
                result = BindingType.VR_AUTO;
            }
            else if (bindingType == "VR")
            {
                result = BindingType.VR;
            }
            else if (bindingType == "TABLE" && isAuto)
            {
                result = BindingType.Table_Auto;
            }
            else if (bindingType == "TABLE")
            {
                result = BindingType.Table;
            }
			else if (bindingType == "Auto")
			{
				result = BindingType.VR_AUTO;
			}
            else
            {
                return null;
            }
            ///
            /// Now let's check if we have an index.
            ///
            if (!string.IsNullOrEmpty(index))
            {
                var test = GlobalBindingsSupportedBy.GetGlobalBindingIsSupportedBy(manager?.Project?.Controller, null);
                var ret = VariableBindingFactory.GetFactoryFor(result, test);
                // For auto bindings the profile name is the parsed name with "_Auto" appended, for
                // example "VR_Auto".
                var binder = ret.CreateBinding(isAuto ? bindingType + "_Auto" : bindingType, manager);
                int index2;
                // A non-numeric index leaves the created binding at its default index; no error is
                // raised.
                if (int.TryParse(index, out index2))
                {
                    binder.Index = index2;
                }
                int bit;
                // The bit number is applied only to the table-bit and VR-bit binding kinds; for
                // any other kind it is ignored.
                if (int.TryParse(subbit, out bit))
                {
                    switch (binder)
                    {
                        case VariableBindingTableBit tableBit:
                            tableBit.BitIndex = bit;
                            break;
                        case VariableBindingVRBit vrBit:
                            vrBit.BitIndex = bit;
                            break;
                    }
                }
                ///
                /// Finally return our global binding.
                ///
                return binder;
            }
			else
			{
				///
				/// In this case we can not return global bindings since it requires index.
				///
				return null;
			}
        }
        /// <summary>
        /// Helper method used to parse the embedded profile and extract the value.
        /// </summary>
        /// <param name="profile">The profile to be parsed.</param>
        /// <param name="value">The value that needs to be parsed, i.e.: id (Index), tsk (Index for the task).</param>
        /// <returns>Integer</returns>
        public static int ParseProfileValue(string profile, string value)
        {
            if (string.IsNullOrEmpty(profile))
                throw new ApplicationException(Localizable.StrEmptyProfile);
            // Tokens are separated by single spaces and matched by prefix, so the first token that
            // starts with the requested name wins. "INDEX=5" gives 5.
            string[] tokens = profile.Split(' ');
            foreach (string token in tokens)
            {
                if (token.StartsWith(value))
                {
                    // The name is cut off, then '=' and the surrounding whitespace are trimmed. A
                    // non-numeric remainder makes int.Parse throw.
                    return int.Parse(token.Substring(value.Length).Trim('=').Trim());
                }
            }
            throw new ApplicationException(Localizable.StrTokenNotFound);
        }
        #endregion // Static API
        /// <summary>
        /// /Compare this binding to another.
        /// </summary>
        /// <param name="obj">The other binding to compare to.</param>
        /// <returns>Comparison of the binding indexes; 1 if the other binding is null.</returns>
        public virtual int CompareTo(object obj)
        {
            if (obj == null)
                return 1;
            // A non-null object that is not a VariableBinding gives null here, and the comparison
            // then throws.
            VariableBinding binding = obj as VariableBinding;
            return this.Index.CompareTo(binding.Index);
        }
        /// <summary>
        /// Sets binding issues after check.
        /// </summary>
        /// <param name="issues">Issues to set.</param>
        public void SetIssues(IEnumerable<string> issues)
        {
            // A null or empty issue set clears the issues and notifies only if issues were present
            // before, so repeated clears raise no events.
            if (null != issues && issues.Count() > 0)
            {
                _issues = new List<string>();
                _issues.AddRange(issues);
                NotifyPropertyChanged("HasIssues");
                NotifyPropertyChanged("Issues");
            }
            else if (null != _issues)
            {
                _issues = null;
                NotifyPropertyChanged("HasIssues");
                NotifyPropertyChanged("Issues");
            }
        }
    }
}
