/*
 * Turns a list of setup parameters, each with candidate values, into a flat list of selectable
 * value combinations for the given module. It also keeps one extra dynamic entry that mirrors the
 * drive's current values. The constructor builds the dynamic entry first, then RefreshValues calls
 * MergeValues, which starts one container per value of the first parameter and attaches values of
 * later parameters by matching ValueGroup. Values can be hidden by filters whose conditions read
 * other parameters or encoder info; each value read this way is subscribed once, and a
 * DisplayValue change on it rebuilds the whole list. Dispose removes those subscriptions and
 * disposes every container.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal class MultiParametersValuesSource : IDisposable
    {
        /// <summary>
        /// Single entry describing the drive's current settings; it sits in Values only after
        /// AddDynamicValue has inserted it.
        /// </summary>
        public DynamicValueContainer DynamicValue { get; private set; }

        public IEnumerable<ValueContainer> Values
        {
            get
            {
                return _values;
            }
        }

        private readonly ObservableCollectionEx<ValueContainer> _values = new ObservableCollectionEx<ValueContainer>();
        private readonly List<Models.BasicSetup.BasicSetupParameter> _parameters;
        private readonly Models.Module _module;
        /// <summary>
        /// Values read by filter conditions, each held once so its PropertyChanged handler is
        /// attached once and can be removed in Dispose.
        /// </summary>
        private readonly List<IValue> _sbscriptions = new List<IValue>();

        internal MultiParametersValuesSource(IEnumerable<Models.BasicSetup.BasicSetupParameter> parameters, Models.Module module)
        {
            _parameters = parameters.ToList();
            _module = module;
            // The dynamic entry must exist before RefreshValues, which suspends its refresh while
            // the list is rebuilt.
            DynamicValue = CreateDynamicItem(_parameters, _module);
            RefreshValues();
        }

        private void RefreshValues()
        {
            var valuesList = new List<ValueContainer>();
            MergeValues(_module, valuesList, _parameters);

            // The dynamic entry is left out here because it is reused, not disposed. Clear below
            // also removes it from the list, so after a rebuild it appears again only through
            // AddDynamicValue.
            var previousValues = _values.Where(item => !ReferenceEquals(item, this.DynamicValue)).ToList();
            // Each Clear and Add raises CollectionChanged, which would make the dynamic entry
            // recompute on every step. Suspending it and refreshing once after the block avoids
            // those partial states.
            using (this.DynamicValue.SuspendRefres())
            {
                _values.Clear();
                previousValues.ForEach(item => { item.Dispose(); });
                valuesList.ForEach(item => _values.Add(item));
            }

            DynamicValue.RefreshValues();
        }

        /// <summary>
        /// Example: first parameter values A (group g1), B (g2) and C (no group) give containers 1,
        /// 2 and 3. A second parameter with X (g1), Y (g1) and Z (no group) joins X and Y to
        /// container 1. X goes into 1 itself, Y into clone 4 inserted after 1, and Z gets its own
        /// container 5. Container 2 keeps only B since nothing matches g2.
        /// </summary>
        private void MergeValues(Models.Module module, List<ValueContainer> values, List<Models.BasicSetup.BasicSetupParameter> parameters)
        {
            values.Clear();
            // Running counter for container ids, shared by new containers and clones so ids stay
            // unique within one merge.
            var valueIdx = 0;
            if (parameters.Any())
            {
                var parameter = parameters.First();
                var pn = UIBuilderParametersHelper.GetParameter(parameter.Id, parameter.Index, module);

                // If the first parameter is not found on the module, the result stays empty.
                if (pn != null)
                {
                    foreach (var v in GetFilteredValues(parameter, module))
                    {

                        var vc = new ValueContainer((++valueIdx).ToString(CultureInfo.InvariantCulture));
                        vc.AddCompoundValue(parameter, pn, v);
                        values.Add(vc);
                    }
                    for (int i = 1; i < parameters.Count; i++)
                    {
                        var currentParameter = parameters[i];
                        pn = UIBuilderParametersHelper.GetParameter(currentParameter.Id, currentParameter.Index, module);
                        var vs = GetFilteredValues(currentParameter, module);
                        // Only grouped values combine with existing containers; ungrouped ones
                        // become separate entries below.
                        var independentValues = vs.Where(item => !string.IsNullOrWhiteSpace(item.ValueGroup)).ToList();

                        var q = values.Where(item => !string.IsNullOrWhiteSpace(item.ValueGroup))
                                      .Join(independentValues,
                                            vc => vc.ValueGroup,
                                            v => v.ValueGroup,
                                            (vc, v) => new { vc, v }).ToList();

                        // Each matched container may take one new value in place; any further
                        // match for the same container needs a clone.
                        var availableForChanage = q.Select(item => item.vc).Distinct().ToList();

                        q.Select(item =>
                        {
                            ValueContainer vc = null;
                            if (availableForChanage.Contains(item.vc))
                            {
                                vc = item.vc;
                                availableForChanage.Remove(item.vc);
                            }
                            else
                            {
                                // The clone is made before the current parameter's component is
                                // added to the original, because ToList below finishes this whole
                                // projection before any AddCompoundValue runs. Inserting right
                                // after the original keeps related combinations adjacent.
                                vc = item.vc.Clone((++valueIdx).ToString(CultureInfo.InvariantCulture));
                                values.Insert(values.IndexOf(item.vc) + 1, vc);
                            }
                            return new { vc, item.v };
                        })
                        .ToList()
                        .ForEach(item =>
                        {
                            item.vc.AddCompoundValue(currentParameter, pn, item.v);
                        });

                        var dependantValues = vs.Where(item => string.IsNullOrWhiteSpace(item.ValueGroup)).ToList();

                        dependantValues
                                .ForEach(item =>
                                {
                                    var vc = new ValueContainer((++valueIdx).ToString(CultureInfo.InvariantCulture));
                                    vc.AddCompoundValue(currentParameter, pn, item);
                                    values.Add(vc);
                                });
                    }
                }
            }
        }

        /// <summary>
        /// Example: two values share filter F, one with FilterValue true and one with false. F is
        /// evaluated once and cached, and exactly one of the two is returned.
        /// </summary>
        protected IEnumerable<BasicSetupParameterValue> GetFilteredValues(BasicSetupParameter parameter, Models.Module module)
        {
            // With no filters the parameter's own sequence is returned as is, and FilterId values
            // are not checked.
            if (parameter.ValuesFilters.Count == 0)
            {
                return parameter.Values;
            }

            List<BasicSetupParameterValue> values = new List<BasicSetupParameterValue>();

            var evaluatedFilters = new Dictionary<string, bool>();

            foreach (BasicSetupParameterValue value in parameter.Values)
            {
                if (String.IsNullOrWhiteSpace(value.FilterId))
                {
                    values.Add(value);
                }
                else
                {
                    if (evaluatedFilters.TryGetValue(value.FilterId, out bool filterValue))
                    {
                        if (filterValue == value.FilterValue)
                        {
                            values.Add(value);
                        }
                    }
                    else
                    {
                        bool newFilterValue = EvaluateFilter(value.FilterId, parameter, module);
                        if (newFilterValue == value.FilterValue)
                        {
                            values.Add(value);
                        }
                        evaluatedFilters.Add(value.FilterId, newFilterValue);
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Groups are OR-ed: the filter holds when any group holds, and is false when no filter has
        /// this id. Once a group holds, the short-circuit skips the remaining groups, so their
        /// values are not subscribed.
        /// </summary>
        private bool EvaluateFilter(string filterId, BasicSetupParameter parameter, Models.Module module)
        {
            bool isFilterValueMet = false;
            var filter = parameter.ValuesFilters.FirstOrDefault(item => item.FilterId == filterId);
            if (filter != null)
            {
                foreach (var group in UIBuilderConditionsHelper.GroupConditions(filter.Conditions))
                {
                    isFilterValueMet = isFilterValueMet || EvaluateConditionGroup(group, module);
                }
            }
            return isFilterValueMet;
        }

        /// <summary>
        /// Conditions within a group are AND-ed, and an empty group yields false. A condition type
        /// not handled here leaves the result unchanged.
        /// </summary>
        private bool EvaluateConditionGroup(IList<BasicSetupCondition> conditions, Models.Module module)
        {
            var result = conditions.Any();
            foreach (var condition in conditions)
            {
                switch (condition.TypeOfCondition)
                {
                    case BasicSetupCondition.ConditionType.ParameterValues:
                        {
                            var pn = UIBuilderParametersHelper.GetParameter(condition.ObjectId, condition.ObjectIndex, module);
                            if (pn == null)
                            {
                                result = false;
                                // Ends the switch case only; the loop goes on with the next
                                // condition, but the result stays false.
                                break;
                            }
                            // Subscription happens before the check, so a group that has already
                            // failed still watches this value and is re-evaluated when it changes.
                            SubscribeForChanges(pn.Value);
                            result = result && condition.Values.Any(item => item == pn.Value.DisplayValue);
                        }
                        break;
                    case BasicSetupCondition.ConditionType.InfoEncoderValue:
                        {
                            // ObjectId is parsed as an unsigned integer, so this condition type
                            // needs a numeric id; a non-numeric one makes uint.Parse throw.
                            var info = UIBuilderEncoderHelper.GetEncoderInfo(uint.Parse(condition.ObjectId), (uint)condition.ObjectIndex, module);
                            SubscribeForChanges(info.Value);
                            result = result && condition.Values.Any(item => item == info.Value.DisplayValue);
                        }
                        break;
                }
            }
            return result;
        }

        private void SubscribeForChanges(IValue value)
        {
            if (_sbscriptions.Contains(value))
            {
                return;
            }
            value.PropertyChanged += Value_PropertyChanged;
            _sbscriptions.Add(value);
        }

        /// <summary>
        /// Any change of a watched DisplayValue rebuilds the whole list, since filters may now
        /// admit different values.
        /// </summary>
        private void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayValue")
            {
                RefreshValues();
            }
        }

        /// <summary>
        /// The dynamic entry gets one component per parameter with no chosen value; its components
        /// read the parameter's current value instead.
        /// </summary>
        private DynamicValueContainer CreateDynamicItem(IList<Models.BasicSetup.BasicSetupParameter> parameters, Models.Module module)
        {
            var dynamicValue = new DynamicValueContainer("DynamicItem", this._values);

            foreach (var p in parameters)
            {
                var pn = UIBuilderParametersHelper.GetParameter(p.Id, p.Index, module);
                dynamicValue.AddCompoundValue(p, pn, null);
            }
            dynamicValue.RefreshValues();
            return dynamicValue;
        }

        /// <summary>
        /// Returns true only when the entry was inserted, at the top; a call while it is already
        /// present does nothing.
        /// </summary>
        internal bool AddDynamicValue()
        {
            if (!this._values.Contains(this.DynamicValue))
            {
                this._values.Insert(0, this.DynamicValue);
                return true;
            }
            return false;
        }

        #region IDisposable Members

        public void Dispose()
        {
            var valueSubscriptons = _sbscriptions.ToList();
            _sbscriptions.Clear();
            valueSubscriptons.ForEach(item => item.PropertyChanged -= Value_PropertyChanged);

            // The dynamic entry is excluded here and disposed separately, because it may or may
            // not be in the list at this point.
            _values.Where(item => !ReferenceEquals(item, this.DynamicValue)).ToList().ForEach(item => item.Dispose());
            this.DynamicValue.Dispose();
            _values.Clear();
        }

        #endregion
    }
}
