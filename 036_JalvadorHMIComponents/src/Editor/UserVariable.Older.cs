/*
 * Editor-side user variable tied to a content host, with per-host copying and an IsStyled flag
 * that raises change notifications.
 */
using System;
using Jalvador.TGDLib;
using Jalvador.BaseLib;
using Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents.Editor
{
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    // This is the editor user variable class, binding between editor variables and HMIEditorControl versions
    public partial class UserVariable : UserVariableBase
    {
        /// <summary>
        /// The string overload resolves the type name first; a null result makes the main
        /// constructor throw.
        /// </summary>
        public UserVariable(ContentHost host, string name, string typeName, object value) : this(host, name, TypeFromString(typeName), value) { }
        public UserVariable(ContentHost host, string name, Type type, object value) : base(name, type, value)
        {
            if (type == null)
                throw new ArgumentException(Localizable.StrVariableTypeNotRecognizedOrNull);

            Host = host;
        }

        /// <summary>
        /// Copies the variable for another host. The binding and action list are cloned so the two
        /// variables do not share them, while the value is passed over as it is.
        /// </summary>
        internal UserVariable CloneFor(ContentHost contentHost)
        {
            var result = new UserVariable(contentHost, Name, this.Type, this.Value);
            if (_binding != null) result._binding = _binding.Clone();
            if (this.ActionList != null)
            {
                result.ActionList = this.ActionList.Clone();
            }
            return result;
        }

        /// <summary>
        /// Raises the IsStyled notification only when the value actually changes.
        /// </summary>
        public bool IsStyled
        {
            get { return _isStyled; }
            set
            {
                if (_isStyled != value)
                {
                    _isStyled = value;
                    NotifyPropertyChanged("IsStyled");
                }
            }
        }
    }
}
