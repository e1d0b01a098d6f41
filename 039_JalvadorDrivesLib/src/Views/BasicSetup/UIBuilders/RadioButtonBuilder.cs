/*
 * Builds one radio-button group for one or more merged basic-setup parameters. Parameters are
 * collected in the constructor and through AddMergeParameter, and each is validated against the
 * module. On Build, a shared values source and a binding source are created and registered with
 * the context for disposal. Then one RadioButton is added for each value container. A single
 * parameter is wrapped in a bordered GroupBox headed by its number and name, while merged
 * parameters go straight into the given panel. Each button's IsChecked is bound to the binding
 * source, which also acts as its converter and writes changes back to the module.
 */
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal class RadioButtonBuilder : UIBuilderForParameter
    {
        #region Members
        /// <summary>
        /// The constructor's parameter is always first in this list. Parameters added with
        /// AddMergeParameter are only covered if added before Validate and Build, since both read
        /// this list.
        /// </summary>
        private readonly List<BasicSetupParameter> _parameters = new List<BasicSetupParameter>();
        /// <summary>
        /// Assigned only in Build, so it is null until Build has run.
        /// </summary>
        MultiParametersValuesSource _valuesSource;
        #endregion

        public RadioButtonBuilder(UIBuilderContext context, BasicSetupParameter parameter) : base(context, parameter)
        {
            _parameters.Add(parameter);
        }

        public void AddMergeParameter(BasicSetupParameter parameter)
        {
            _parameters.Add(parameter);
        }

        public override void Validate(Module module)
        {
            // With a single parameter the base validation covers it; otherwise each merged
            // parameter, the first included, is checked.
            if (_parameters.Count == 1)
            {
                base.Validate(module);
            }
            else
            {
                for (int i = 0; i < _parameters.Count; ++i)
                {
                    ValidateParameter(_parameters[i], module);
                }
            }
        }

        public override void Build(IAddChild panel, Module module)
        {
            // A new values source is made for each Build call, and the context owns its disposal.
            _valuesSource = new MultiParametersValuesSource(_parameters, module);
            Context.RegisterForDispose(_valuesSource);

            StackPanel contentPanel = new StackPanel {Orientation = Orientation.Vertical};
            if (_parameters.Count == 1)
            {
                BasicSetupParameter bas = _parameters.First();
                Parameter parameter = UIBuilderParametersHelper.GetParameter(bas.Id, bas.Index, module);

                Border border = CreateBorderContainer(parameter);
                GroupBox groupBox = new GroupBox() {Content = contentPanel, Header = parameter.DisplayNO + " " + parameter.DisplayName};
                border.Child = groupBox;
                panel.AddChild(border);

                // Dependences go on the GroupBox, so they affect the whole radio group; merged
                // parameters get no such call here.
                ApplyDependences(bas, groupBox, null, module);
            }
            else
            {
                panel.AddChild(contentPanel);
            }

            // A random GUID as group name keeps these buttons mutually exclusive only with each
            // other, so buttons from other builders never join this group.
            string groupName = Guid.NewGuid().ToString();
            RadioButtonBindingSource radioGroupBindingSource = new RadioButtonBindingSource(module, _valuesSource.Values);
            Context.RegisterForDispose(radioGroupBindingSource);

            foreach (ValueContainer container in _valuesSource.Values)
            {
                RadioButton radioButton = new RadioButton
                                              {
                                                  GroupName = groupName,
                                                  Content = container.Text
                                              };
                // Convert compares SelectedId with this button's container Id, so only the
                // matching button shows as checked. Checking a button sends its Id back as the new
                // SelectedId through ConvertBack.
                Binding bi = new Binding("SelectedId")
                                 {
                                     Converter = radioGroupBindingSource,
                                     ConverterParameter = container.Id,
                                     NotifyOnSourceUpdated = true,
                                     Source = radioGroupBindingSource
                                 };

                radioButton.SetBinding(RadioButton.IsCheckedProperty, bi);

                // This handler fires only because NotifyOnSourceUpdated is set; it pushes each
                // user selection to the module.
                Binding.AddSourceUpdatedHandler(radioButton, radioGroupBindingSource.SourceUpdatedHandler);

                contentPanel.Children.Add(radioButton);
            }
        }

        public override IEnumerable<BasicSetupParameter> GetBuilderParameters()
        {
            return _parameters;
        }

        protected class RadioButtonBindingSource : BindingSource, IValueConverter
        {
            private Module _module;

            public RadioButtonBindingSource(Module module, IEnumerable<ValueContainer> values) : base(values)
            {
                _module = module;
            }

            internal void SourceUpdatedHandler(object sender, DataTransferEventArgs rgs)
            {
                if (_module != null)
                {
                    WriteParameters(_module);
                }
            }


            #region IValueConverter

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return (value == parameter);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A button that becomes unchecked returns DoNothing, so it does not overwrite the
                // Id just written by the newly checked button.
                if (!(bool) value)
                {
                    return Binding.DoNothing;
                }

                return parameter;
            }

            #endregion

            public override void Dispose()
            {
                base.Dispose();
                // With _module cleared, later SourceUpdated events reach the null check in
                // SourceUpdatedHandler and write nothing.
                _module = null;
            }
        }
    }
}
