/*
 * Represents one selectable option in a basic-setup list as a set of components, each pairing a
 * drive parameter with the value this option would give it. A container reports IsSelected when
 * every parameter currently shows its component's value, and re-raises IsSelected as parameter
 * values or states change. UpdateParameters applies the option to the parameters' display values,
 * and WriteParameters sends them to the drive. DynamicValueContainer instead captures the
 * parameters' present values while no option in the shared list is selected, so it can show a
 * setting no option matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Properties;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal class ValueContainer : NotifyPropertyChangedBase, IDisposable
    {
        private string _text;

        protected IEnumerable<ValueComponent> Values
        {
            get
            {
                return _values;
            }
        }

        private List<ValueComponent> _values = new List<ValueComponent>();

        public ValueContainer(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }

        /// <summary>
        /// The joined text of non-blank component texts is computed on first read and cached while
        /// non-blank; components added after that are not reflected.
        /// </summary>
        public virtual string Text
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_text))
                {
                    _text = String.Join(", ", _values.Select(item => { return item.Text; })
                                   .Where(item => !String.IsNullOrWhiteSpace(item)));
                }
                return _text;
            }
        }

        public string ValueGroup { get; private set; }

        /// <summary>
        /// The first component with a value sets ValueGroup, which MultiParametersValuesSource uses
        /// to match containers. The handler attached here is removed in Dispose.
        /// </summary>
        public virtual void AddCompoundValue(BasicSetupParameter basicSetupParameter, Parameter pn, BasicSetupParameterValue parameterValue)
        {
            if (!_values.Any() && parameterValue != null)
            {
                this.ValueGroup = parameterValue.ValueGroup;
            }
            pn.Value.PropertyChanged += ParameterValue_PropertyChanged;
            _values.Add(CreateValueComponent(basicSetupParameter, pn, parameterValue));
        }

        protected virtual ValueComponent CreateValueComponent(BasicSetupParameter basicSetupParameter, Parameter pn, BasicSetupParameterValue parameterValue)
        {
            return new ValueComponent(basicSetupParameter, pn, parameterValue.Id, parameterValue.Text);
        }

        /// <summary>
        /// A DisplayValue change may change selection directly. A State change raises IsSelected
        /// only once no parameter is New or Fetching, so listeners are not told of a selection
        /// while values are still being read.
        /// </summary>
        private void ParameterValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayValue")
            {
                NotifyPropertyChanged("IsSelected");
            }
            else if (e.PropertyName == "State" && !_values.Any(item => item.Parameter.Value.State == ValueState.New || item.Parameter.Value.State == ValueState.Fetching))
            {
                NotifyPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Sets each parameter's display value to this option's value without writing to the drive;
        /// WriteParameters does the writing.
        /// </summary>
        internal void UpdateParameters()
        {
            foreach (var vc in _values)
            {
                vc.Parameter.Value.DisplayValue = vc.SetupParameterValue;
            }
        }

        internal void WriteParameters(Models.Module module)
        {
            Jalvador.SharedLibrary.CancelableOperation.ExecuteInUIContext(
                (ICommunicationsContext oc) =>
                {
                    try
                    {
                        // A parameter with a Parent is written through the parent. Only valid
                        // values of objects the data link supports are kept, and all of them go
                        // out in one WriteMultipleValues call.
                        var parameters = _values.Select(item => item.Parameter.Parent ?? item.Parameter).Where(item => item.Value.IsValid).Where(item => module.Drive.DataLink.IsObjectSupported(item)).ToList();
                        if (parameters.Any())
                        {
                            module.Drive.DataLink.WriteMultipleValues(parameters, oc);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are reported for the module and do not escape the operation.
                        MPErrorReport.ReportError(module, ex.Message, ex);
                    }
                },
                500);
        }

        internal bool IsSelected
        {
            get
            {
                // An empty container counts as selected, since All is true when there are no
                // components.
                return _values.All(item => item.IsSelected);
            }
        }

        /// <summary>
        /// The clone gets its own list holding the same component objects and copies every other
        /// field, including the cached text and ValueGroup. It attaches its own handler, so its
        /// Dispose detaches only that one.
        /// </summary>
        internal ValueContainer Clone(string newId)
        {
            var clone = this.MemberwiseClone() as ValueContainer;
            clone._values = _values.ToList();
            clone.Id = newId;
            clone._values.ForEach(item => item.Parameter.Value.PropertyChanged += clone.ParameterValue_PropertyChanged);
            return clone;
        }
        #region IDisposable
        public virtual void Dispose()
        {
            // Detaches the handler added for each component, then drops the components so a second
            // Dispose detaches nothing.
            _values.ForEach(value => value.Parameter.Value.PropertyChanged -= ParameterValue_PropertyChanged);
            _values.Clear();
        }

        #endregion

        /// <summary>
        /// Pairs a parameter with the value and label this option stands for.
        /// </summary>
        protected class ValueComponent
        {
            internal ValueComponent(BasicSetupParameter bsp, Parameter pn, string value, string text)
                : this(bsp, pn)
            {
                SetupParameterValue = value;
                Text = text;
            }

            internal ValueComponent(BasicSetupParameter bsp, Parameter pn)
            {
                ParameterConfiguration = bsp;
                Parameter = pn;
            }

            internal BasicSetupParameter ParameterConfiguration { get; }

            internal Parameter Parameter { get; }

            internal virtual string SetupParameterValue { get; }

            internal virtual string Text { get; }

            internal bool IsSelected
            {
                get
                {
                    // A parameter not yet Sync or Modified counts as unselected, so a value still
                    // being read never matches.
                    if (Parameter.Value.State != ValueState.Sync && Parameter.Value.State != ValueState.Modified)
                    {
                        return false;
                    }
                    return Parameter.Value.DisplayValue == SetupParameterValue;
                }
            }
        }
    }

    internal class DynamicValueContainer : ValueContainer
    {
        /// <summary>
        /// Sets the suspend flag while alive. The flag is not counted, so nested suspensions end at
        /// the first Dispose.
        /// </summary>
        private class SuspendValueRefresh : IDisposable
        {
            private DynamicValueContainer _dvc;
            internal SuspendValueRefresh(DynamicValueContainer dvc)
            {
                _dvc = dvc;
                _dvc._suspendRefresh = true;
            }

            public void Dispose()
            {
                _dvc._suspendRefresh = false;
            }
        }

        private readonly System.Collections.ObjectModel.ObservableCollection<ValueContainer> _staticValues;
        private bool _suspendRefresh;
        /// <summary>
        /// True while a component waits for its parameter's state to change, so the
        /// ValueStateChanged handler is attached only once.
        /// </summary>
        private bool _waitForValue;

        public DynamicValueContainer(string id, System.Collections.ObjectModel.ObservableCollection<ValueContainer> values)
            : base(id)
        {
            _staticValues = values;
            // Any change to the shared option list triggers a refresh; the handler is removed in
            // Dispose.
            _staticValues.CollectionChanged += StaticValues_CollectionChanged;
        }

        private void StaticValues_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RefreshValues();
        }

        public override void AddCompoundValue(BasicSetupParameter basicSetupParameter, Parameter pn, BasicSetupParameterValue parameterValue)
        {
            base.AddCompoundValue(basicSetupParameter, pn, parameterValue);
            // Besides the base handler that raises IsSelected, this one refreshes the captured
            // values whenever the parameter's display value changes.
            pn.Value.PropertyChanged += ParameterValue_PropertyChanged;
        }

        private void ParameterValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayValue")
            {
                RefreshValues();
            }
        }

        internal void RefreshValues()
        {
            if (_suspendRefresh)
            {
                return;
            }
            // Captures current values only while the list has options and none of them matches the
            // drive. When an option matches, the entry keeps its last captured values.
            if (_staticValues.Any() && !_staticValues.Any(item => item.IsSelected))
            {
                foreach (DynamicValueComponent v in Values)
                {
                    // If a parameter is not yet Sync or Modified, the refresh stops, subscribes
                    // once to that parameter's state change and retries from there. Earlier
                    // components may already hold new values meanwhile.
                    if (!v.RefreshValues())
                    {
                        if (!_waitForValue)
                        {
                            v.Parameter.ValueStateChanged += Parameter_ValueStateChanged;
                        }
                        _waitForValue = true;
                        return;
                    }
                }

                NotifyPropertyChanged("Text");
                NotifyPropertyChanged("IsSelected");
            }
        }

        private void Parameter_ValueStateChanged(object sender, EventArgs e)
        {
            (sender as Parameter).ValueStateChanged -= Parameter_ValueStateChanged;
            _waitForValue = false;
            RefreshValues();
        }

        public override string Text
        {
            get
            {
                // Not cached, unlike the base, and blank component texts are kept in the join.
                return Localizable.StrCustomerSetting_ + String.Join(", ", Values.Select(item => { return item.Text; }));
            }
        }

        protected override ValueComponent CreateValueComponent(BasicSetupParameter basicSetupParameter, Parameter pn, BasicSetupParameterValue parameterValue)
        {
            // parameterValue is ignored, so the null passed for the dynamic entry is accepted.
            return new DynamicValueComponent(basicSetupParameter, pn);
        }

        #region IDisposable

        public override void Dispose()
        {
            foreach (var value in Values)
            {
                value.Parameter.Value.PropertyChanged -= ParameterValue_PropertyChanged;
            }
            _staticValues.CollectionChanged -= StaticValues_CollectionChanged;
            base.Dispose();
        }

        internal IDisposable SuspendRefres()
        {
            return new SuspendValueRefresh(this);
        }

        #endregion

        protected class DynamicValueComponent : ValueComponent
        {
            private string _setupParameterValue;
            private string _text;

            internal DynamicValueComponent(BasicSetupParameter bsp, Parameter pn)
                : base(bsp, pn)
            {
                RefreshValues();
            }

            internal override string SetupParameterValue
            {
                get
                {
                    return _setupParameterValue;
                }
            }

            internal override string Text
            {
                get
                {
                    return _text;
                }
            }

            /// <summary>
            /// Example: a parameter with DisplayNO "P1.02" showing "5" gives setup value "5" and
            /// text "P1.02=5". When the state is neither Sync nor Modified, the old values are kept
            /// and false is returned.
            /// </summary>
            internal bool RefreshValues()
            {
                if (Parameter.Value.State != ValueState.Sync && Parameter.Value.State != ValueState.Modified)
                {
                    return false;
                }
                _setupParameterValue = Parameter.Value.DisplayValue;
                _text = String.Format("{0}={1}", Parameter.DisplayNO, Parameter.Value.DisplayValue);

                return true;
            }
        }
    }
}
