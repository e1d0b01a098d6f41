/*
 * Builds a combined list of value choices from several setup parameters, where each ValueContainer
 * entry carries one value from one or more parameters. Each parameter's values are first filtered
 * by its value filters, whose conditions read other items. Those items are subscribed to, and a
 * value change on any of them rebuilds the whole list. The first parameter seeds one entry per
 * value, and later parameters either extend entries that share a ValueGroup or add entries of
 * their own. A separate DynamicValue container, built over the same collection, can be put at the
 * front by AddDynamicValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    internal class MultiParametersValuesSource<T> : IDisposable where T : class
    {
        #region Fields

        private readonly List<UISetupParameter> _parameters;

        /// <summary>
        /// The live collection exposed through Values; the DynamicValue container is given this
        /// same instance at construction.
        /// </summary>
        private readonly ObservableCollectionEx<ValueContainer<T>> _values = new ObservableCollectionEx<ValueContainer<T>>();

        private readonly IUIBuilderDataContext<T> _dataContext;

        private IUIBuilderItemManager<T> _itemManager;

        /// <summary>
        /// Items whose change handler is attached, each at most once; filter evaluation adds to it
        /// and only Dispose removes entries.
        /// </summary>
        private readonly List<T> _subscriptions = new List<T>();

        #endregion
        #region Properties

        public DynamicValueContainer<T> DynamicValue { get; private set; }

        public IEnumerable<ValueContainer<T>> Values
        {
            get
            {
                return _values;
            }
        }

        #endregion
        #region Ctors

        internal MultiParametersValuesSource(IEnumerable<UISetupParameter> parameters, IUIBuilderDataContext<T> dataContext, IUIBuilderItemManager<T> itemManager)
        {
            _parameters = parameters.ToList();
            _dataContext = dataContext;
            _itemManager = itemManager;
            // The dynamic item is created before the first RefreshValues, which wraps its rebuild
            // in DynamicValue.SuspendRefresh and so needs DynamicValue to exist.
            DynamicValue = CreateDynamicItem(_parameters, _dataContext);

            RefreshValues();
        }

        #endregion
        #region Methods

        private void RefreshValues()
        {
            List<ValueContainer<T>> newValues = new List<ValueContainer<T>>();
            // The new containers are built in full before the collection is touched, so the
            // collection is empty only inside the suspended block below.
            MergeValues(_dataContext, newValues, _parameters);

            // DynamicValue is excluded because it lives across rebuilds and is disposed only by
            // Dispose; the old containers are disposed after they leave the collection.
            List<ValueContainer<T>> oldValues = _values.Where(item => !ReferenceEquals(item, DynamicValue)).ToList();

            using (DynamicValue.SuspendRefresh())
            {
                // Clear also removes DynamicValue if AddDynamicValue had inserted it, and it is
                // not re-added here, so a later AddDynamicValue call returns true again.
                _values.Clear();
                oldValues.ForEach(item => item.Dispose());

                newValues.ForEach(item => _values.Add(item));
            }

            // The dynamic container is refreshed once, after the suspension ends, rather than on
            // each removal and addition.
            DynamicValue.RefreshValues();
        }

        private void MergeValues(IUIBuilderDataContext<T> dataContext, List<ValueContainer<T>> values, List<UISetupParameter> parameters)
        {
            values.Clear();
            int valueIdx = 0;

            // No parameters, or a first parameter whose item cannot be resolved, leaves the list
            // empty.
            if (parameters.Any())
            {
                UISetupParameter firstParameter = parameters.First();

                T? everyPermutationParameter = dataContext.GetItem(firstParameter);
                if (everyPermutationParameter != null)
                {
                    foreach (UISetupParameterValue value in GetFilteredValues(firstParameter, dataContext))
                    {
                        // Ids are sequential strings shared by new containers and clones across
                        // all parameters in one pass: "1", "2", and so on.
                        ValueContainer<T> valueContainer = new ValueContainer<T>((++valueIdx).ToString(CultureInfo.InvariantCulture), _itemManager);
                        valueContainer.AddCompoundValue(firstParameter, everyPermutationParameter, value);
                        values.Add(valueContainer);
                    }

                    for (int paramIdx = 1; paramIdx < parameters.Count; ++paramIdx)
                    {
                        UISetupParameter currentParameter = parameters[paramIdx];
                        everyPermutationParameter = dataContext.GetItem(currentParameter);
                        IEnumerable<UISetupParameterValue> currentValues = GetFilteredValues(currentParameter, dataContext);
                        List<UISetupParameterValue> valuesWithCompoundVisibility = currentValues.Where(item => !string.IsNullOrWhiteSpace(item.ValueGroup)).ToList();
                        // An inner join on ValueGroup pairs each grouped value of this parameter
                        // with every container of the same group, and a grouped value that matches
                        // no container is dropped. ToList materializes the pairs, so the Insert
                        // calls below do not affect the join.
                        var boundedValues = values.Where(item => !string.IsNullOrWhiteSpace(item.ValueGroup)).Join(valuesWithCompoundVisibility, vc => vc.ValueGroup, v => v.ValueGroup, (vc, v) => new { vc = vc, v = v }).ToList();

                        // Each container's first pairing reuses that container, and each further
                        // pairing gets a clone inserted right after it. Because ToList runs the
                        // whole Select before ForEach, every Clone call happens before any
                        // AddCompoundValue of this pass.
                        List<ValueContainer<T>> availableForChange = boundedValues.Select(item => item.vc).Distinct().ToList();
                        // Example: containers 1(g) and 2(h) with values X(g), Y(g) and Z(no group)
                        // give 1 with X, clone 3 with Y inserted after 1, 2 unchanged, and a new
                        // container 4 with Z appended, in the order 1, 3, 2, 4.
                        boundedValues.Select(item =>
                        {
                            ValueContainer<T>? existingValueContainer;
                            if (availableForChange.Contains(item.vc))
                            {
                                existingValueContainer = item.vc;
                                availableForChange.Remove(item.vc);
                            }
                            else
                            {
                                existingValueContainer = item.vc.Clone((++valueIdx).ToString(CultureInfo.InvariantCulture));
                                // Each clone of a container is inserted directly after that
                                // container, so two clones end up in the reverse order of their
                                // creation.
                                values.Insert(values.IndexOf(item.vc) + 1, existingValueContainer);
                            }

                            return new
                            {
                                x = existingValueContainer,
                                v = item.v
                            };
                        }).ToList().ForEach(item =>
                        {
                            item.x.AddCompoundValue(currentParameter, everyPermutationParameter, item.v);
                        });


                        // Ungrouped values of later parameters never join existing entries; each
                        // becomes its own container at the end.
                        currentValues.Where(item => string.IsNullOrWhiteSpace(item.ValueGroup)).ToList().ForEach(item =>
                        {
                            ValueContainer<T> valueContainer = new ValueContainer<T>((++valueIdx).ToString(CultureInfo.InvariantCulture), _itemManager);
                            valueContainer.AddCompoundValue(currentParameter, everyPermutationParameter, item);
                            values.Add(valueContainer);
                        });
                    }
                }
            }
        }

        protected IEnumerable<UISetupParameterValue> GetFilteredValues(UISetupParameter parameter, IUIBuilderDataContext<T> dataContext)
        {
            // With no filters defined, the parameter's values are returned as they are.
            if (parameter.ValuesFilters.Count == 0)
            {
                return parameter.Values;
            }
            else
            {
                List<UISetupParameterValue> filteredValues = new List<UISetupParameterValue>();
                Dictionary<string, bool> filterResults = new Dictionary<string, bool>();

                foreach (UISetupParameterValue value in parameter.Values)
                {
                    // Values without a FilterId are always kept.
                    if (string.IsNullOrWhiteSpace(value.FilterId))
                    {
                        filteredValues.Add(value);
                    }
                    else
                    {
                        // Each FilterId is evaluated at most once per call and its result cached,
                        // so values sharing a filter see the same outcome. For example, two values
                        // with FilterId f and FilterValue true and false keep exactly one of them.
                        if (filterResults.TryGetValue(value.FilterId, out bool cachedResult))
                        {
                            if (cachedResult == value.FilterValue)
                            {
                                filteredValues.Add(value);
                            }
                        }
                        else
                        {
                            bool evaluationResult = EvaluateFilter(value.FilterId, parameter, dataContext);
                            if (evaluationResult == value.FilterValue)
                            {
                                filteredValues.Add(value);
                            }

                            filterResults.Add(value.FilterId, evaluationResult);
                        }
                    }
                }

                return filteredValues;
            }
        }

        private bool EvaluateFilter(string filterId, UISetupParameter parameter, IUIBuilderDataContext<T> dataContext)
        {
            bool rVal = false;

            // An unknown FilterId yields false.
            UISetupValueFilter? filter = parameter.ValuesFilters.FirstOrDefault(item => item.FilterId == filterId);
            if (filter != null)
            {
                foreach (IList<UISetupCondition> conditions in UIBuilderConditionsHelper.GroupConditions(filter.Conditions))
                {
                    // Groups are OR-ed and || short-circuits, so once a group is true, the later
                    // groups are neither evaluated nor subscribed to.
                    rVal = rVal || EvaluateConditionGroup(conditions, dataContext);
                }
            }

            return rVal;
        }

        private bool EvaluateConditionGroup(IList<UISetupCondition> conditions, IUIBuilderDataContext<T> dataContext)
        {
            // Conditions in a group are AND-ed, and an empty group is false because Any() returns
            // false for it.
            bool conditionValue = conditions.Any();

            foreach (UISetupCondition condition in conditions)
            {
                // Condition types other than these two leave the result unchanged.
                switch (condition.TypeOfCondition)
                {
                    case UISetupCondition.ConditionType.ParameterValues:
                        {
                            T item = dataContext.GetItem(condition);
                            // The subscription and the value lookup run before the && check, so
                            // every condition in an evaluated group subscribes its item even after
                            // the group has become false. A condition matches when any of its
                            // listed strings equals the item's current value exactly.
                            SubscribeForChanges(item, dataContext);
                            string paramValue = _itemManager.GetItemValue(item);

                            conditionValue = conditionValue && condition.Values.Any(value => value == paramValue);
                            break;
                        }
                    case UISetupCondition.ConditionType.InfoEncoderValue:
                        {
                            T encoder = dataContext.GetEncoder(condition);
                            SubscribeForChanges(encoder, dataContext);
                            string paramValue = _itemManager.GetItemValue(encoder);

                            conditionValue = conditionValue && condition.Values.Any(item => item == paramValue);
                            break;
                        }
                }
            }

            return conditionValue;
        }

        private void SubscribeForChanges(T item, IUIBuilderDataContext<T> dataContext)
        {
            // Keeps one item from getting the same handler attached twice.
            if (_subscriptions.Contains(item))
            {
                return;
            }

            _itemManager.AttachValueChangeHandler(item, Value_PropertyChanged);
            _subscriptions.Add(item);
        }

        private void Value_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only notifications that the item manager classifies as value changes trigger a full
            // rebuild.
            if (_itemManager.IsValueChanged(e))
            {
                RefreshValues();
            }
        }

        private DynamicValueContainer<T> CreateDynamicItem(IList<UISetupParameter> parameters, IUIBuilderDataContext<T> dataContext)
        {
            DynamicValueContainer<T> dynamicItem = new DynamicValueContainer<T>("DynamicItem", _values, _itemManager);

            foreach (UISetupParameter parameter in parameters)
            {
                T? item = dataContext.GetItem(parameter);
                // Adds each parameter's item, possibly null, with a null value rather than a
                // specific choice.
                dynamicItem.AddCompoundValue(parameter, item, null);
            }

            dynamicItem.RefreshValues();

            return dynamicItem;
        }

        internal bool AddDynamicValue()
        {
            if (!_values.Contains(DynamicValue))
            {
                // Inserted at the front at most once; the return value tells whether it was added
                // by this call.
                _values.Insert(0, DynamicValue);
                return true;
            }

            return false;
        }

        #endregion
        #region Implementation of IDisposable

        public void Dispose()
        {
            // Handlers are detached first, so no rebuild can start while the containers are being
            // disposed; the list is copied and cleared before detaching.
            List<T> subscriptions = _subscriptions.ToList();
            _subscriptions.Clear();
            subscriptions.ForEach(item => _itemManager.DetachValueChangeHandler(item, Value_PropertyChanged));

            _values.Where(item => !ReferenceEquals(item, DynamicValue)).ToList().ForEach(item => item.Dispose());
            DynamicValue.Dispose();
            _values.Clear();
        }

        #endregion
    }
}
