/*
 * Models one selectable choice made of one or more components, each pairing a parameter with the
 * value it must hold for the choice to count as selected. The container subscribes to the value
 * and state changes of every component's parameter and re-raises IsSelected, which is true only
 * when all components currently match. UpdateParameters applies the choice to the parameters, and
 * WriteParameters sends them through the data context. Clone copies a choice under a new id with
 * its own subscriptions, and Dispose removes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.UIBuilder.Configuration;


namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    internal class ValueContainer<T> : NotifyPropertyChangedBase, IDisposable where T : class
    {
        #region Privates
        private IUIBuilderItemManager<T> _itemManager;
        private List<ValueComponent<T>> _values = new List<ValueComponent<T>>();
        private string _text;
        #endregion Privates

        #region Properties
        protected IEnumerable<ValueComponent<T>> Values
        {
            get
            {
                return _values;
            }
        }

        protected IUIBuilderItemManager<T> ItemManager
        {
            get
            {
                return _itemManager;
            }
        }
        #endregion Properties

        #region Constructors
        public ValueContainer(string id, IUIBuilderItemManager<T> itemManager)
        {
            Id = id;
            _itemManager = itemManager;
        }
        #endregion Constructors

        public string Id { get; private set; }
        public virtual string Text
        {
            get
            {
                // Computed lazily and kept once non-blank, so values added after the first
                // non-blank read do not change it. Example: component texts "Low", "" and "Fast"
                // give "Low, Fast".
                if (string.IsNullOrWhiteSpace(_text))
                {
                    _text = string.Join(", ", _values.Select(item => item.Text)
                                   .Where(item => !string.IsNullOrWhiteSpace(item)));
                }
                return _text;

            }
        }

        public string ValueGroup { get; private set; }

        #region Public Methods
        public virtual void AddCompoundValue(UISetupParameter basicSetupParameter, T pn, UISetupParameterValue parameterValue)
        {
            // ValueGroup comes only from the first added value, and only if that call supplies a
            // parameter value.
            if (!_values.Any() && parameterValue != null)
            {
                ValueGroup = parameterValue.ValueGroup;
            }
            _itemManager.AttachValueChangeHandler(pn, new PropertyChangedEventHandler(ValueChanged_Handler));
            _itemManager.AttachValueStateChangeHandler(pn, new EventHandler(ValueStateChanged_Handler));

            _values.Add(CreateValueComponent(basicSetupParameter, pn, parameterValue, _itemManager));
        }

        #region Protected Methods
        protected virtual ValueComponent<T> CreateValueComponent(UISetupParameter basicSetupParameter, T pn, UISetupParameterValue parameterValue, IUIBuilderItemManager<T> itemManager)
        {
            return new ValueComponent<T>(basicSetupParameter, pn, parameterValue.Id, parameterValue.Text, itemManager);
        }
        #endregion Protected Methods

        #region Events Handling
        /// <summary>
        /// Only changes that the item manager classifies as value changes re-raise IsSelected;
        /// other property changes are ignored.
        /// </summary>
        private void ValueChanged_Handler(object sender, PropertyChangedEventArgs e)
        {
            if (_itemManager.IsValueChanged(e))
            {
                NotifyPropertyChanged(nameof(IsSelected));
            }
        }

        private void ValueStateChanged_Handler(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(IsSelected));
        }

        #endregion Events Handling
        /// <summary>
        /// Sets each parameter to the value its component expects. Nothing is sent through the data
        /// context here; WriteParameters does that.
        /// </summary>
        internal void UpdateParameters()
        {
            foreach (var value in _values)
            {
                _itemManager.SetItemValue(value.Parameter, value.SetupParameterValue);
            }
        }

        internal void WriteParameters(IUIBuilderDataContext<T> dataContext)
        {
            // The write runs through CancelableOperation in the UI context, and a failure is
            // reported with the data context instead of being thrown to the caller.
            CancelableOperation.ExecuteInUIContext(oc =>
            {
                try
                {
                    dataContext.WriteItems(_values.Select(item => item.Parameter));
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(dataContext, ex.Message, ex);
                }
            }, 500);
        }

        internal bool IsSelected
        {
            get
            {
                // Every component must match, and with no components All returns true.
                return _values.All(item => item.IsSelected);
            }
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the list is replaced with a copy that still
        /// shares the component objects, and the clone's own handlers are attached for each
        /// parameter. Disposing either container then detaches only its own handlers and clears
        /// only its own list.
        /// </summary>
        internal ValueContainer<T> Clone(string newId)
        {
            var newCV = MemberwiseClone() as ValueContainer<T>;

            newCV._itemManager = _itemManager;
            newCV._values = _values.ToList();
            newCV.Id = newId;
            newCV._values.ForEach(item =>
            {
                _itemManager.AttachValueChangeHandler(item.Parameter, new PropertyChangedEventHandler(newCV.ValueChanged_Handler));
                _itemManager.AttachValueStateChangeHandler(item.Parameter, new EventHandler(newCV.ValueStateChanged_Handler));
            });

            return newCV;
        }

        public virtual void Dispose()
        {
            // Freshly created delegates can detach the handlers because delegate equality compares
            // target and method, so they match the ones attached for this instance.
            _values.ForEach(value =>
            {
                _itemManager.DetachValueChangeHandler(value.Parameter, new PropertyChangedEventHandler(ValueChanged_Handler));
                _itemManager.DetachValueStateChangeHandler(value.Parameter, new EventHandler(ValueStateChanged_Handler));
            });
            _values.Clear();
        }

        #endregion Public Methods

        /// <summary>
        /// Pairs a parameter with its expected value and display text; the three-argument
        /// constructor leaves both unset for subclasses that override them.
        /// </summary>
        protected class ValueComponent<C>
        {
            #region Privates
            private IUIBuilderItemManager<C> _itemManager;
            #endregion Privates

            #region Properties
            internal UISetupParameter ParameterConfiguration { get; }
            internal C Parameter { get; }
            internal virtual string SetupParameterValue { get; }
            internal virtual string Text { get; }
            #endregion Properties

            #region Ctor
            internal ValueComponent(UISetupParameter bsp, C pn, string value, string text, IUIBuilderItemManager<C> itemManager) : this(bsp, pn, itemManager)
            {
                SetupParameterValue = value;
                Text = text;
                _itemManager = itemManager;
            }
            internal ValueComponent(UISetupParameter bsp, C pn, IUIBuilderItemManager<C> itemManager)
            {
                ParameterConfiguration = bsp;
                Parameter = pn;
                _itemManager = itemManager;
            }
            #endregion Ctor

            #region Internal Methods
            internal bool IsSelected
            {
                get
                {
                    if (!_itemManager.ValidateStates(new[] { Parameter }))
                        return false;

                    // Compares the live value with the expected one by string equality; an invalid
                    // state counts as not selected.
                    return _itemManager.GetItemValue(Parameter) == SetupParameterValue;
                }
            }
            #endregion Internal Methods
        }
    }
}
