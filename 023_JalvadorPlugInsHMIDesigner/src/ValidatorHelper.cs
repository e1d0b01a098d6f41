using System.Windows;
using Jalvador.HMIComponents.Editor;
using System.Windows.Media;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// These attached properties are marked Inherits, so a value set on the properties control
    /// reaches the editor controls inside it without being set on each one.
    /// </summary>
    class ValidatorHelper
    {
        #region --- Validator ---

        public static readonly DependencyProperty ValidatorProperty =
            DependencyProperty.RegisterAttached("Validator", typeof(IValidatorInEditorContext), typeof(ValidatorHelper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits ));

        public static IValidatorInEditorContext GetValidator(DependencyObject obj)
        {
            return obj.GetValue(ValidatorProperty) as IValidatorInEditorContext;
        }

        public static void SetValidator(DependencyObject obj, IValidatorInEditorContext value)
        {
            obj.SetValue(ValidatorProperty, value);
        }

        #endregion

        #region --- ControlNameContext ---
        public static readonly DependencyProperty ControlNameContextProperty =
            DependencyProperty.RegisterAttached("ControlNameContext", typeof(INamed), typeof(ValidatorHelper), 
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static INamed GetControlNameContext(DependencyObject obj)
        {
            return obj.GetValue(ControlNameContextProperty) as INamed;
        }

        public static void SetControlNameContext(DependencyObject obj, INamed value)
        {
            obj.SetValue(ControlNameContextProperty, value);
        }

        /// <summary>
        /// Walks the visual parents from the given element and returns the nearest non-null
        /// context. It returns null when no ancestor has one.
        /// </summary>
        public static INamed FindControlNameContext(DependencyObject treeLeaf)
        {
            INamed result = null;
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
