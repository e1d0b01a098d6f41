/*
 * Shows one functionality's settings and UI components for editing and writes them back as XML.
 * The constructor stores the functionality and its description, but DataContext is only set in
 * FromXml, so FromXml must run before the page shows any data. Static converters and the expand
 * command are exposed as properties for the XAML bindings. Property changes of UI component items
 * are passed on through OnPreviewUIElementChange so that a host can preview them.
 */
#region using


using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;

#endregion

namespace Jalvador.SharedLibrary.Functionalities
{
    /// <summary>
    ///     Interaction logic for FunctioinalityConfigurationPage.xaml
    /// </summary>
    public partial class FunctioinalityConfigurationPage : UserControl, IFunctionalitySettingsPage
    {
        #region Fields

        /// <summary>
        /// Registered without metadata, so the default value is false.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(FunctioinalityConfigurationPage));

        /// <summary>
        /// Backs the command that toggles the details pane of the selected row in the UI component
        /// grid.
        /// </summary>
        private static RoutedCommand _cmd_ExpadUIComponentDetailsCommand = new RoutedCommand("ExpandUIComponentDetailsCommands",
                                                                                             typeof(FunctioinalityConfigurationPage));
        private static FunctionMultiConverter _keysToFunctionalitiesConverter =
            new FunctionMultiConverter
            {
                Forward = ForwardCoversion
            };
        private static CollectionToListCollectionConverter _toGroupCollectionConverter = new CollectionToListCollectionConverter();
        /// <summary>
        /// The bound value must be non-null, because ToString is called on it before the target
        /// name lookup.
        /// </summary>
        private static FunctionConverter _targetToNameConverter =
            new FunctionConverter
            {
                Forward = (value, parameter) => MWTarget.GetTargetName(value.ToString())
            };

        #endregion

        #region Commands

        private void SelectFunctionalityUIComponent(object functionalityUIComponent)
        {
            __dgUIComponents.SelectedItem = functionalityUIComponent;
        }

        private void SelectFunctionalityUIComponent(int idx)
        {
            __dgUIComponents.SelectedIndex = idx;
        }

        public static RoutedCommand Cmd_ExpadUIComponentDetailsCommand => _cmd_ExpadUIComponentDetailsCommand;

        /// <summary>
        /// When no row container exists for the selected index, for example a row that has not been
        /// generated, nothing changes.
        /// </summary>
        private void Cmd_ExpadUIComponentDetailsCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            DataGridRow row = __dgUIComponents.ItemContainerGenerator.ContainerFromIndex(__dgUIComponents.SelectedIndex) as DataGridRow;

            if (row != null)
                row.DetailsVisibility = row.DetailsVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Members

        public static FunctionMultiConverter KeysToFunctionalitiesConverter => _keysToFunctionalitiesConverter;

        /// <summary>
        /// Expects the key list in values[0] and the FunctionalityItem in values[1]; if either has
        /// another type, the result is null. Example: settings with keys A, B, C and keys C, A give
        /// the settings A, then C.
        /// </summary>
        private static IEnumerable<IFunctionalitySettings> ForwardCoversion(object[] values)
        {
            IEnumerable<IFunctionalitySettings> result = null;
            var functionalityKeys = values[0] as IEnumerable<string>;
            var functionalityItem = values[1] as FunctionalityItem;

            // Join keeps settings in the order of Settings and drops keys with no matching
            // setting; a null key list leaves the result null.
            if (functionalityItem != null && functionalityKeys != null)
                result = functionalityItem.Settings.Join(functionalityKeys, item => item.Key, funcKey => funcKey, (toolFunc, key) => toolFunc)
                                          .ToList()
                ;

            return result;
        }

        public static CollectionToListCollectionConverter ToGroupCollectionConverter => _toGroupCollectionConverter;

        public static FunctionConverter TargetToNameConverter => _targetToNameConverter;

        /// <summary>
        ///     Define the is readonly property.
        /// </summary>
        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// False when the description, its UIComponents, or any item in that collection is missing;
        /// HasSettings applies the same test to Settings.
        /// </summary>
        public bool HasUIElements =>
            FunctionalityDescription != null && FunctionalityDescription.UIComponents != null && FunctionalityDescription.UIComponents.Any();

        public bool HasSettings => FunctionalityDescription != null && FunctionalityDescription.Settings != null && FunctionalityDescription.Settings.Any();

        #endregion

        public FunctioinalityConfigurationPage(IFunctionality functionality, FunctionalityItem description)
        {
            Functionality = functionality;
            FunctionalityDescription = description;
            InitializeComponent();
        }

        protected FunctionalityItem FunctionalityDescription { get; }

        public IFunctionality Functionality { get; private set; }

        /// <summary>
        /// Selects the grid row of the UI component whose UIElement is the given object; with no
        /// match, the current selection is kept.
        /// </summary>
        public void UpdateSelection(object uiElement)
        {
            IFunctionalityUIComponent uiComponentItem = FunctionalityDescription.UIComponents.FirstOrDefault(item => item.UIElement == uiElement);

            if (uiComponentItem != null)
                SelectFunctionalityUIComponent(uiComponentItem);
        }

        #region Save/Load/Convert

        /// <summary>
        /// Saved values are merged, not swapped in. The XML is read into a separate
        /// FunctionalityItem, and ApplySettings copies accessibility and visual order onto existing
        /// entries with matching keys, so saved entries with unknown keys are dropped. An absent or
        /// childless element leaves the description as built and only sets the DataContext.
        /// </summary>
        public void FromXml(XElement element)
        {
            if (element != null && element.HasElements)
            {
                var newFunctionalityItem = new FunctionalityItem();
                newFunctionalityItem.FromXml(element);
                FunctionalityDescription.ApplySettings(newFunctionalityItem);
            }

            DataContext = FunctionalityDescription;
        }

        /// <summary>
        /// Passes onlySettings as true, so nested configuration items write their settings-only
        /// form.
        /// </summary>
        public XElement ToXml(string elementName)
        {
            return FunctionalityDescription.ToXml(elementName, true);
        }

        #endregion

        #region Preview

        /// <summary>
        /// Forwards any property change of a UI component item as a preview notification.
        /// </summary>
        private void UIElementPropertyChangeHandler(object sender, PropertyChangedEventArgs e)
        {
            var uiComponent = sender as FunctionalityUIComponentItem;
            NotifyPreviewChanged(uiComponent);
        }

        /// <summary>
        /// Sends the component's key, target, element and accessibility in the event args; the
        /// handler is copied to a local before the null check.
        /// </summary>
        private void NotifyPreviewChanged(FunctionalityUIComponentItem uiComponent)
        {
            ChangeUIElementPreview preview = OnPreviewUIElementChange;
            if (preview != null)
                preview(this, new PreviewUIElementEventArgs(uiComponent.Key, uiComponent.Target, uiComponent.UIElement, uiComponent.IsAccessible));
        }

        public event ChangeUIElementPreview OnPreviewUIElementChange;

        #endregion

        #region Nested type: CollectionToListCollectionConverter

        public class CollectionToListCollectionConverter : IValueConverter
        {
            #region IValueConverter

            /// <summary>
            /// Wraps the bound list in a ListCollectionView grouped by the property named in the
            /// converter parameter, so the parameter must be non-null.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return new ListCollectionView(value as System.Collections.IList)
                {
                    GroupDescriptions =
                    {
                        new PropertyGroupDescription(parameter.ToString())
                    }
                };
            }

            /// <summary>
            /// Throws, so only one-way bindings can use this converter.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }

            #endregion
        }

        #endregion
    }
}
