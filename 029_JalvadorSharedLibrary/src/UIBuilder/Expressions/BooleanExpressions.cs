/*
 * Evaluates a list of UISetupCondition entries as one live boolean for the UI builder. The top
 * container splits the conditions into runs of neighbouring entries that share an operator, with
 * Not read as Or. A run of one becomes a ConditionContainer, and a longer run becomes a
 * ConditionsGroup that combines its members with that operator. The top Value is true only when
 * every run is true. Change events flow upward: the item manager notifies a ConditionContainer,
 * which notifies its group, which clears its cached result and notifies the top container, which
 * raises its own ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary.UIBuilder.Configuration;

namespace Jalvador.SharedLibrary.UIBuilder.Expressions
{
    /// <summary>
    /// Common base for every node of the condition tree: it exposes the current Value and a
    /// ValueChanged event that the node above subscribes to.
    /// </summary>
    public abstract class BooleanExpressionsContainerBase<T> : IExpressionContainer<bool>, IDisposable where T : class
    {
        public abstract bool Value { get; }

        public event EventHandler ValueChanged;

        protected void NotifyValueChanged()
        {
            // With no subscribers the null-conditional call does nothing.
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public abstract void Dispose();
    }

    public class BooleanExpressionsContainer<T> : BooleanExpressionsContainerBase<T> where T : class
    {
        List<BooleanExpressionsContainerBase<T>> _expressionContainers = new List<BooleanExpressionsContainerBase<T>>();
        public BooleanExpressionsContainer(IEnumerable<UISetupCondition> conditions, SharedLibrary.UIBuilder.View.UIBuilders.IUIBuilderDataContext<T> dataContext, SharedLibrary.UIBuilder.View.UIBuilders.IUIBuilderItemManager<T> itemManager)
        {
            // A single condition needs no grouping, whatever its operator.
            if (conditions.Count() == 1)
            {
                AddExpression(new ConditionContainer<T>(conditions.First(), dataContext, itemManager));
            }
            else if (conditions.Any())
            {
                // Example of the grouping: operators And, And, Or, Not on c1 to c4 give a group
                // (c1 And c2) and a group (c3 Or c4), so Value is (c1 && c2) && (c3 || c4).
                UISetupCondition.LogicalOperator currentOperator = conditions.First().Operator;
                List<UISetupCondition> tmp = new List<UISetupCondition>();
                UISetupCondition.LogicalOperator conditionOperator;
                foreach (UISetupCondition condition in conditions)
                {
                    conditionOperator = condition.Operator == UISetupCondition.LogicalOperator.Not ? UISetupCondition.LogicalOperator.Or : condition.Operator;
                    // An operator change closes the current run and starts a new one with the
                    // incoming condition.
                    if (conditionOperator != currentOperator)
                    {
                        if (tmp.Count == 1)
                        {
                            AddExpression(new ConditionContainer<T>(tmp.First(), dataContext, itemManager));
                        }
                        else if (tmp.Count > 0) // a first condition of Not (read as Or) closes an empty run
                        {
                            AddExpression(new ConditionsGroup<T>(tmp.Select(item => new ConditionContainer<T>(item, dataContext, itemManager)), currentOperator));
                        }
                        currentOperator = conditionOperator;
                        tmp.Clear();
                    }
                    tmp.Add(condition);
                }
                // The last run is flushed after the loop, because inside the loop only an operator
                // change closes a run.
                if (tmp.Count == 1)
                {
                    AddExpression(new ConditionContainer<T>(tmp.First(), dataContext, itemManager));
                }
                else if (tmp.Count > 0)
                {
                    AddExpression(new ConditionsGroup<T>(tmp.Select(item => new ConditionContainer<T>(item, dataContext, itemManager)), currentOperator));
                }
            }
        }

        private void AddExpression(BooleanExpressionsContainerBase<T> exp)
        {
            // Subscribing here relays each child's change as a change of the whole expression.
            exp.ValueChanged += Expression_ValueChanged;
            _expressionContainers.Add(exp);
        }

        private void Expression_ValueChanged(object sender, EventArgs e)
        {
            NotifyValueChanged();
        }

        public override bool Value
        {
            get
            {
                // Find stops at the first false child; with no children, as for an empty condition
                // list, the result is true.
                return _expressionContainers.Find(x => !x.Value) == null;
            }
        }

        public override void Dispose()
        {
            // Disposes every run, which in turn detaches the leaf nodes from their items.
            _expressionContainers.ForEach(e => e.Dispose());
            _expressionContainers.Clear();
        }



        /// <summary>
        /// Leaf node: it reads the item that the data context returns for the condition and is true
        /// when the item's current string value is one of the condition's Values. The change
        /// handler is attached in the constructor and detached only in Dispose, so each instance
        /// must be disposed to release the item.
        /// </summary>
        internal class ConditionContainer<V> : BooleanExpressionsContainerBase<V> where V : class
        {
            private T _item;
            private SharedLibrary.UIBuilder.View.UIBuilders.IUIBuilderItemManager<T> _itemManager;
            private UISetupCondition _condition;
            internal ConditionContainer(UISetupCondition condition, SharedLibrary.UIBuilder.View.UIBuilders.IUIBuilderDataContext<T> dataContext, SharedLibrary.UIBuilder.View.UIBuilders.IUIBuilderItemManager<T> itemManager)
            {
                _item = dataContext.GetItem(condition);
                _itemManager = itemManager;
                _condition = condition;
                _itemManager.AttachValueChangeHandler(_item, Value_Changed);
            }
            private void Value_Changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                NotifyValueChanged();
            }

            public override bool Value
            {
                get
                {
                    string value = _itemManager.GetItemValue(_item);
                    return _condition.Values.Contains(value);
                }
            }

            public override void Dispose()
            {
                _itemManager.DetachValueChangeHandler(_item, Value_Changed);
                _item = null;
                _itemManager = null;
            }
        }

        internal class ConditionsGroup<V> : BooleanExpressionsContainerBase<V> where V : class
        {
            private UISetupCondition.LogicalOperator _booleanOperator;
            /// <summary>
            /// Cached result; null means it must be recomputed on the next read.
            /// </summary>
            private bool? _value;
            private List<ConditionContainer<V>> _conditions;
            internal ConditionsGroup(IEnumerable<ConditionContainer<V>> conditions, UISetupCondition.LogicalOperator op)
            {
                _booleanOperator = op;
                _conditions = conditions.ToList();
                foreach (ConditionContainer<V> item in _conditions)
                {
                    item.ValueChanged += Condition_ValueChanged;
                }
            }

            private void Condition_ValueChanged(object sender, EventArgs e)
            {
                // Dropping the cache makes the next Value read recompute from the children instead
                // of returning the old result.
                _value = null;
                NotifyValueChanged();
            }

            public override bool Value
            {
                get
                {
                    if (!_value.HasValue)
                    {
                        // Only Or and And are handled here, as grouping turns Not into Or; a run of
                        // conditions without an operator (None) reads as Or, as the UI builder reads it.
                        if (_booleanOperator == UISetupCondition.LogicalOperator.Or || _booleanOperator == UISetupCondition.LogicalOperator.None)
                            _value = _conditions.Find(x => x.Value) != null;
                        else if (_booleanOperator == UISetupCondition.LogicalOperator.And)
                            _value = _conditions.Find(x => !x.Value) == null;
                    }
                    return _value.Value;
                }
            }

            public override void Dispose()
            {
                // Each child is unhooked from this group and then disposed, which also detaches it
                // from its item.
                foreach (ConditionContainer<V> item in _conditions)
                {
                    item.ValueChanged -= Condition_ValueChanged;
                    item.Dispose();
                }
                _conditions.Clear();
            }
        }
    }
}
