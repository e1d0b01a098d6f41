/*
 * Holds a KeyHookList as the editor value for any property whose type name passes IsKeyHooksType.
 * RegisterMe puts MyCreator into the property host's creator registry, and MyCreator builds a host
 * only for such type names. Every value passed in or out (FromTGDValue, ToTGDValue, Clone and
 * ConstructValue for the list type itself) is a clone, so hosts and callers never share a list.
 * Validation always succeeds, and path lookup and tree walks are passed on to the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Jalvador.BaseLib;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents.Editor
{
    public class ValueHostKeyHooks : ValidatableBase, IValueHost
    {
        #region Properties

        private string _propType;
        public string PropType
        {
            get { return _propType; }
        }

        public const string KeyHooks_PropertyName = "KeyHooks";
        private TGDData.KeyHookList _keyHooks;
        /// <summary>
        /// Notifies only when a different value is assigned.
        /// </summary>
        public TGDData.KeyHookList KeyHooks
        {
            get { return _keyHooks; }
            set
            {
                if(_keyHooks != value)
                {
                    _keyHooks = value;
                    NotifyPropertyChanged(KeyHooks_PropertyName);
                }
            }
        }

        #endregion

        #region Constructor, RegisterMe

        /// <summary>
        /// Throws for any type name that fails IsKeyHooksType.
        /// </summary>
        private ValueHostKeyHooks(string propType)
        {
            if (!propType.IsKeyHooksType())
                throw new ArgumentException(Properties.Localizable.StrUnsupportedType, "propType");
            _propType = propType;
        }

        static public void RegisterMe()
        {
            // MyCreator is registered with Int32.MaxValue as its first argument.
            ContentHost.PropertyHost.RegisterValueHostCreator(Int32.MaxValue, MyCreator);
        }
        static private IValueHost MyCreator(IPropertyHost propertyHost)
        {
            // For any other type name MyCreator returns null and builds nothing.
            if (propertyHost.TypeName.IsKeyHooksType())
                return new ValueHostKeyHooks(propertyHost.TypeName);
            return null;
        }
        #endregion

        public object ConstructValue(IControlContext context)
        {
            // A null list gives a null runtime value whatever the target type is.
            if (_keyHooks == null)
                return null;
            if (_propType == typeof(TGDData.KeyHookList).FullName)
                return _keyHooks.Clone();
            // Any other type is resolved by name; if it can't be resolved the value is null.
            var t = LoadedAssembly.ResolveType(null, _propType);
            if (t == null)
                return null;
            var conv = TypeDescriptor.GetConverter(t);
            // The list is written as an XML string and read back through the type's converter. A
            // type without a string converter gets a default instance that doesn't contain the
            // hooks.
            if (conv != null && conv.CanConvertFrom(typeof(string)))
            {
                string s = KeyHooks.WriteToXmlString();
                return conv.ConvertFromString(s);
            }
            return Activator.CreateInstance(t);
        }

        public IValueHost Clone(HMIEditor editor)
        {
            return new ValueHostKeyHooks(_propType)
            {
                KeyHooks = _keyHooks?.Clone()
            };
        }
        public void FromTGDValue(ITGDValueHolder tgdValue, HMIEditor editor)
        {
            // Anything that isn't a KeyHookList, including null, leaves KeyHooks null.
            KeyHooks = (tgdValue as TGDData.KeyHookList)?.Clone();
        }

        public ITGDValueHolder ToTGDValue()
        {
            return _keyHooks?.Clone();
        }

        public bool OnExternalImageUpdated(Image oldImage, Image newImage)
        {
            // This host holds no images, so an image update never affects it.
            return false;
        }
        public override IEnumerable<string> PrivateValidationErrors
        {
            get { return null; }
        }

        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            // Logs the validation under a fixed label and always reports success.
            this.DmpValidation("Key hooks");
            return true;
        }

        public IPathNode NextPathNode(SearchPath.Node node)
        {
            // With no list there is no next node.
            return _keyHooks == null ? null : ((IPathNode)_keyHooks).NextPathNode(node);
        }

        public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
        {
            // With no list the walk continues, as if there were no children.
            if (_keyHooks == null)
                return TraverseResult.Continue;
            return _keyHooks.WalkChildren(handler, location);
        }
    }
}
