/*
 * Builds a radio-button list for one parameter's value choices, or for several parameters merged
 * into one list with AddMergeParameter. Build gathers the choices of all the parameters into a
 * values source. It then creates one button per choice, each bound to the shared SelectedId of a
 * binding source that also acts as the converter. When the user checks a button, its id goes to
 * the source, and the SourceUpdated handler writes the parameters through the data context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    internal class RadioButtonBuilder<T> : UIBuilderForParameter<T> where T : class
    {
        #region Privates
        private MultiParametersValuesSource<T> _valuesSource;
        /// <summary>
        /// The constructor's parameter is always first, and merged parameters follow in the order
        /// they were added.
        /// </summary>
        private readonly List<UISetupParameter> _parameters = new List<UISetupParameter>();
        #endregion Privates

        public RadioButtonBuilder(UIBuilderContext context, UISetupParameter parameter, IConditionsContainer conditionsContainer, IUIBuilderItemManager<T> itemManager) : base(context, parameter, conditionsContainer, itemManager)
        {
            _parameters.Add(parameter);
        }

        public void AddMergeParameter(UISetupParameter parameter)
        {
            _parameters.Add(parameter);
        }

        public override void Validate(IUIBuilderDataContext<T> dataContext)
        {
            // The base validation covers only the first parameter and runs only when nothing is
            // merged; when parameters are merged, each of them, the first included, is validated individually.
            if (_parameters.Count == 1)
                base.Validate(dataContext);
            else
                _parameters.ForEach(item => dataContext.Validate(item));
        }


        public override void Build(IAddChild panel, IUIBuilderDataContext<T> dataContext, IElementsSizeMonitor sizeMonitor)
        {
            // Created anew on each Build and handed to the context for disposal, so its lifetime
            // follows the built view.
            _valuesSource = new MultiParametersValuesSource<T>(_parameters, dataContext, _itemManager);
            Context.RegisterForDispose(_valuesSource);

            var sp = new StackPanel
            {
                Orientation = Orientation.Vertical
            };

            // A single parameter gets a titled group box with its dependencies applied. Merged
            // parameters produce a bare stack panel with no header and no dependencies.
            if (_parameters.Count == 1)
            {
                var parameter = _parameters.First();
                var item = dataContext.GetItem(parameter);
                var border = CreateBorderContainer(item);
                var groupBox = new GroupBox
                {
                    Content = sp,
                    Header = _itemManager.GetGroupDisplayName(item)
                };
                border.Child = groupBox;
                panel.AddChild(border);
                ApplyDependencies(Context, parameter, ConditionsContainer, new[] { groupBox }, null, dataContext, _itemManager);
            }
            else
            {
                panel.AddChild(sp);
            }

            // A fresh group name per Build makes these buttons mutually exclusive only among
            // themselves, whatever other radio groups share the window.
            var guid = Guid.NewGuid().ToString();
            var radioButtonBindingSource = new RadioButtonBindingSource<T>(dataContext, _valuesSource.Values);
            Context.RegisterForDispose(radioButtonBindingSource);

            foreach (var value in _valuesSource.Values)
            {
                var rb = new RadioButton
                {
                    GroupName = guid,
                    Content = value.Text
                };

                // The converter parameter carries this button's id. Convert checks the button when
                // SelectedId is that same object, and ConvertBack writes the id back only when the
                // button becomes checked.
                var binding = new Binding(nameof(RadioButtonBindingSource<T>.SelectedId))
                {
                    Converter = radioButtonBindingSource,
                    ConverterParameter = value.Id,
                    NotifyOnSourceUpdated = true,
                    Source = radioButtonBindingSource
                };

                rb.SetBinding(RadioButton.IsCheckedProperty, binding);
                // SourceUpdated is raised only because NotifyOnSourceUpdated is set on the
                // binding, and it is what triggers writing the parameters.
                Binding.AddSourceUpdatedHandler(rb, radioButtonBindingSource.SourceUpdatedHandler);
                sp.Children.Add(rb);
            }
        }

        public override IEnumerable<UISetupParameter> GetBuilderParameters()
        {
            return _parameters;
        }

        protected class RadioButtonBindingSource<P> : BindingSource<P>, IValueConverter where P : class
        {
            private IUIBuilderDataContext<P> _dataContext;
            public RadioButtonBindingSource(IUIBuilderDataContext<P> dataContext, IEnumerable<ValueContainer<P>> values) : base(values)
            {
                _dataContext = dataContext;
            }

            internal void SourceUpdatedHandler(object sender, System.Windows.Data.DataTransferEventArgs rgs)
            {
                if (_dataContext != null)
                {
                    WriteParameters(_dataContext);
                }
            }

            #region IValueConverter Members
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value == parameter;
            }

            /// <summary>
            /// Unchecking returns Binding.DoNothing, so the button being cleared does not overwrite
            /// SelectedId; only the newly checked button pushes its id.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var val = (bool)value;
                if (!val)
                    return System.Windows.Data.Binding.DoNothing;

                return parameter;
            }
            #endregion

            /// <summary>
            /// With the data context dropped, a SourceUpdated event arriving after disposal does
            /// nothing.
            /// </summary>
            public override void Dispose()
            {
                base.Dispose();
                _dataContext = null;
            }
        }
    }
}
