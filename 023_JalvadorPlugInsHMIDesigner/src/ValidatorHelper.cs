/*
 * Provides list validation and WPF attached properties that carry editor context down the element
 * tree. Validator, ControlNameContext and BindingHolder are registered with Inherits, so a value
 * set on a container reaches its descendants without being set on each one. FindControlNameContext
 * also walks visual parents explicitly, for elements the inherited value may not reach.
 * CheckAllValid stops at the first invalid item in a list.
 */
using System.Windows;
using Jalvador.HMIComponents.Editor;
using System.Windows.Media;
using Jalvador.BaseLib;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.PlugIns.HMIDesigner
{
    static class ValidatorHelper
    {
        #region --- Lists ---

        /// <summary>
        /// The first invalid item of a list (null when all are valid); errorMessage tells its first
        /// error. With shaking the item shows the error again (it is validated anew).
        /// </summary>
        public static T CheckAllValid<T>(this DependencyObject owner, IEnumerable<T> items, bool shaking, out string errorMessage) where T : class, TGDLib.IValid
        {
            errorMessage = null;
            // A null list counts as all valid and leaves errorMessage null.
            if (items == null)
                return null;
            foreach (var item in items)
            {
                // Only ValidatableNode items can be asked to fire their validation event; other
                // IValid items are only checked.
                if (shaking && item is HMIComponents.ValidatableNode node)
                    node.FireValidationEvent();
                if (!item.IsValid)
                {
                    // The null-conditional operator leaves errorMessage null when the item has no
                    // error list.
                    errorMessage = item.PrivateValidationErrors?.FirstOrDefault();
                    return item;
                }
            }
            return null;
        }

        #endregion

        #region --- Validator ---

        /// <summary>
        /// Inherits lets a validator set on a control, for example the properties panel, reach the
        /// editors inside it.
        /// </summary>
        public static readonly DependencyProperty ValidatorProperty =
            DependencyProperty.RegisterAttached("Validator", typeof(IValidatorInEditorContext), typeof(ValidatorHelper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits ));

        public static IValidatorInEditorContext GetValidator(this DependencyObject obj)
        {
            return obj.GetValue(ValidatorProperty) as IValidatorInEditorContext;
        }

        public static void SetValidator(DependencyObject obj, IValidatorInEditorContext value)
        {
            obj.SetValue(ValidatorProperty, value);
        }

        #endregion

        #region --- ControlNameContext ---
        /// <summary>
        /// An INamed naming context that is inherited down the tree; code that sets it also clears
        /// it by setting null.
        /// </summary>
        public static readonly DependencyProperty ControlNameContextProperty =
            DependencyProperty.RegisterAttached("ControlNameContext", typeof(INamed), typeof(ValidatorHelper), 
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static INamed GetControlNameContext(this DependencyObject obj)
        {
            return obj.GetValue(ControlNameContextProperty) as INamed;
        }

        public static void SetControlNameContext(DependencyObject obj, INamed value)
        {
            obj.SetValue(ControlNameContextProperty, value);
        }

        public static INamed FindControlNameContext(DependencyObject treeLeaf)
        {
            INamed result = null;
            // Goes up through visual parents and returns the nearest non-null value.
            // VisualTreeHelper.GetParent throws when an object in the chain is not a Visual or
            // Visual3D.
            for (DependencyObject deb = treeLeaf; deb != null; deb = VisualTreeHelper.GetParent(deb))
            {
                result = ValidatorHelper.GetControlNameContext(deb);
                if (result != null)
                    return result;
            }
            return null;
        }
        #endregion

        #region --- Binding property ---

        /// <summary>
        /// Inherited like the other two properties, so descendants can read the holder set on an
        /// ancestor.
        /// </summary>
        public static readonly DependencyProperty BindingHolderProperty =
            DependencyProperty.RegisterAttached("BindingHolder", typeof(IBindingHolder), typeof(ValidatorHelper),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static IBindingHolder GetBindingHolder(DependencyObject obj)
        {
            return obj.GetValue(BindingHolderProperty) as IBindingHolder;
        }

        public static void SetBindingHolder(DependencyObject obj, IBindingHolder value)
        {
            obj.SetValue(BindingHolderProperty, value);
        }


        #endregion
    }
}
