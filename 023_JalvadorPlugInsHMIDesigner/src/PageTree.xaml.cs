using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.HMIComponents;
using Jalvador.PlugIns.HMIDesigner.Properties;
using System.Security.Cryptography;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    internal class PageItemDescriptor : SubItemDescriptor
    {
        public PageItemDescriptor(ResourceKey iconKey, string friendlyName, bool itemNameIsFileName, Func<IProject, string, ProgramStorage_t? /*only for programs*/, IEnumerable<IItemDescriptorBase>, SelectItemGroupInfo, ISubItem> creator, List<string> fileExtensions, Func<IProject, string, string, ProgramStorage_t? /*only for programs*/, SelectItemGroupInfo, ISubItem> importer)
            : base(iconKey, friendlyName, itemNameIsFileName, creator, importer, fileExtensions, (ProjectItemTypeCapabilities)3903)
        {
        }

        public override bool CanBeItemName(IProject project, IItemBase item, string name, out string failure)
        {
            var rootItem = project.GetAttachedObject("HMI_RootItemObject") as RootItem;

            if (rootItem != null)
            {
                // A null result means the name is allowed; any other value is the message shown to
                // the user.
                failure = rootItem.CanBePageName(name);
            }
            else
            {
                // Without the attached root object no page name can be checked, so the name is
                // rejected with a generic internal error instead of being accepted.
                failure = Localizable.ErrInternal;
            }

            // The method returns true only when no failure message was set.
            return failure == null;
        }
    }

    /// <summary>
    /// Display converter for program variables; it works one way only, since ConvertBack always
    /// returns UnsetValue.
    /// </summary>
    public class ProgramVariableNameConverter : Singleton<ProgramVariableNameConverter>, IValueConverter
    {
        /// <summary>
        /// Modifies the source data before passing it to the target for display in the UI.
        /// </summary>
        /// <param name="value">The source data being passed to the target.</param>
        /// <param name="targetType">The <see cref="T:System.Type" /> of data expected by the target dependency property.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">The culture of the conversion.</param>
        /// <returns>The value to be passed to the target dependency property.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var variable = value as VariableEntry;

            if (variable == null)
            {
                // UnsetValue for a non-variable lets the binding fall back to its default instead
                // of showing a wrong type.
                return DependencyProperty.UnsetValue;
            }

            // A zero length marks a scalar variable, which is shown by its bare name.
            if (variable.length == 0)
            {
                return variable.name;
            }

            // A length without dimension sizes is shown in brackets, e.g. name "buf" with length 8
            // gives "buf (8)".
            if (variable.dimension_size == null)
            {
                return string.Format("{0} ({1})", variable.name, variable.length);
            }

            // Variables with dimension sizes are shown through the shared indexed-name formatting,
            // so this list matches names produced elsewhere.
            return MCSourceToProgramVariable.GetIndexedName(variable.name, true, variable.dimension_size);
        }

        /// <summary>
        /// Modifies the target data before passing it to the source object.  This method is called only in <see cref="F:System.Windows.Data.BindingMode.TwoWay" /> bindings.
        /// </summary>
        /// <param name="value">The target data being passed to the source.</param>
        /// <param name="targetType">The <see cref="T:System.Type" /> of data expected by the source object.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">The culture of the conversion.</param>
        /// <returns>The value to be passed to the source object.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Edits in the UI never flow back to the variable.
            return DependencyProperty.UnsetValue;
        }
    }
}
