/*
 * Represents a value choice whose expected values are read from the parameters themselves rather
 * than fixed by configuration, so it mirrors what the parameters currently hold. It watches a
 * shared collection of static choices and each added parameter. On a collection change or a value
 * change it re-reads its components, but only while static choices exist and none of them is
 * selected. When a parameter's state is not yet valid, the refresh stops, waits for that
 * parameter's state-change event, then retries. SuspendRefresh returns a scope that blocks these
 * refreshes until it is disposed.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    internal class DynamicValueContainer<T> : ValueContainer<T> where T : class
    {
        #region Privates
        private readonly ObservableCollection<ValueContainer<T>> _staticValues;
        private bool _suspendRefresh;
        /// <summary>
        /// True while a state-change handler is attached for a parameter whose value could not be
        /// read yet; it keeps RefreshValues from attaching a second handler.
        /// </summary>
        private bool _waitForValue;
        #endregion Privates

        #region Ctors
        public DynamicValueContainer(string id, ObservableCollection<ValueContainer<T>> values, IUIBuilderItemManager<T> itemManager) : base(id, itemManager)
        {
            _staticValues = values;
            _staticValues.CollectionChanged += StaticValues_CollectionChanged;
        }
        #endregion Ctors

        #region Events Handling

        private void StaticValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshValues();
        }

        #endregion Events Handling

        /// <summary>
        /// The base handlers only re-raise IsSelected; this extra handler re-reads the component
        /// values whenever this parameter's value changes.
        /// </summary>
        public override void AddCompoundValue(UISetupParameter basicSetupParameter, T pn, UISetupParameterValue parameterValue)
        {
            base.AddCompoundValue(basicSetupParameter, pn, parameterValue);
            ItemManager.AttachValueChangeHandler(pn, new PropertyChangedEventHandler(ParameterValue_PropertyChanged));
        }

        private void ParameterValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ItemManager.IsValueChanged(e)) RefreshValues();
        }

        internal void RefreshValues()
        {
            if (_suspendRefresh)
                return;

            // With no static choices nothing is refreshed. When any static choice is selected, the
            // components keep their last values.
            if (_staticValues.Any())
            {
                //Has static value selected ?
                if (!_staticValues.Any(item => item.IsSelected))
                {
                    // Every component is a DynamicValueComponent because CreateValueComponent is
                    // overridden below. The loop stops at the first component whose state is
                    // invalid, so later components stay unrefreshed and no change is raised until
                    // Parameter_ValueStateChanged calls back here. Example: with components A and
                    // B where B is invalid, A is re-read, a handler is attached to B, and Text
                    // stays stale.
                    foreach (DynamicValueComponent<T> dynamicValue in Values)
                    {
                        if (!dynamicValue.RefreshValues())
                        {
                            if (!_waitForValue)
                            {
                                ItemManager.AttachValueStateChangeHandler(dynamicValue.Parameter, new EventHandler(Parameter_ValueStateChanged));
                            }
                            _waitForValue = true;
                            return;
                        }
                    }
                    NotifyPropertyChanged(nameof(Text));
                    NotifyPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// Detaches itself before retrying, so it runs once per wait; if the retry fails again,
        /// RefreshValues attaches it anew.
        /// </summary>
        private void Parameter_ValueStateChanged(object sender, EventArgs e)
        {
            var par = sender as T;
            ItemManager.DetachValueStateChangeHandler(par, new EventHandler(Parameter_ValueStateChanged));
            _waitForValue = false;

            RefreshValues();
        }

        /// <summary>
        /// Unlike the base, this adds the localized customer-setting prefix, joins every component
        /// text including empty ones, and recomputes the result on each read instead of caching it.
        /// </summary>
        public override string Text
        {
            get
            {
                return Localizable.StrCustomerSetting_ + string.Join(", ", Values.Select(item => item.Text));
            }
        }

        #region Protected Methods
        /// <summary>
        /// Ignores parameterValue, because the expected value and text come from the parameter
        /// itself.
        /// </summary>
        protected override ValueComponent<T> CreateValueComponent(UISetupParameter basicSetupParameter, T pn, UISetupParameterValue parameterValue, IUIBuilderItemManager<T> itemManager)
        {
            return new DynamicValueComponent<T>(basicSetupParameter, pn, itemManager);
        }

        /// <summary>
        /// The handlers added in AddCompoundValue are detached before base.Dispose clears Values;
        /// in the other order the loop would find no values and the handlers would stay attached.
        /// </summary>
        public override void Dispose()
        {
            foreach (var value in Values)
            {
                ItemManager.DetachValueChangeHandler(value.Parameter, new PropertyChangedEventHandler(ParameterValue_PropertyChanged));
            }
            _staticValues.CollectionChanged -= StaticValues_CollectionChanged;

            base.Dispose();
        }
        #endregion Protected Methods

        /// <summary>
        /// The scope sets a single flag, not a counter, so disposing any scope re-enables refreshes
        /// even if another is still open. Resuming does not run a refresh by itself.
        /// </summary>
        internal IDisposable SuspendRefresh()
        {
            return new SuspendValueRefresh(this);
        }

        private class SuspendValueRefresh : IDisposable
        {
            private DynamicValueContainer<T> _dynamicValueContainer;
            internal SuspendValueRefresh(DynamicValueContainer<T> dvc)
            {
                _dynamicValueContainer = dvc;
                _dynamicValueContainer._suspendRefresh = true;
            }

            public void Dispose()
            {
                var dv = _dynamicValueContainer;
                _dynamicValueContainer = null;
                if (dv != null)
                    dv._suspendRefresh = false;
            }
        }

        protected class DynamicValueComponent<P> : ValueComponent<P> where P : class
        {
            #region Privates
            private IUIBuilderItemManager<P> _itemManager;
            private string _setupParameterValue;
            private string _text;
            #endregion Privates

            #region Properties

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
            #endregion Properties

            #region Ctor
            internal DynamicValueComponent(UISetupParameter bsp, P pn, IUIBuilderItemManager<P> itemManager) : base(bsp, pn, itemManager)
            {
                _itemManager = itemManager;
                RefreshValues();
            }
            #endregion Ctor

            #region Internal Methods
            /// <summary>
            /// Returns false without touching the cached value and text when the state does not
            /// validate, so they keep the previous snapshot, or null right after construction.
            /// IsSelected compares the live value to this snapshot, so the component counts as
            /// selected until its parameter changes.
            /// </summary>
            internal bool RefreshValues()
            {
                if (!_itemManager.ValidateStates(new[] { Parameter })) return false;
                _setupParameterValue = _itemManager.GetItemValue(Parameter);
                _text = _itemManager.GetNameValue(Parameter);

                return true;
            }
            #endregion Internal Methods
        }
    }
}
