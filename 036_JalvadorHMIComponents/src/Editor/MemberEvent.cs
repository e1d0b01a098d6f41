/*
 * A named member event paired with an optional EventActionList, raising a change notification only
 * when a different list is assigned. Clone copies the name and clones the list when one is set,
 * and Equals compares names and then the actions in order by their TGDString text. As a path node
 * it exposes the list under the single child name "@Actions", both for path lookup and for tree
 * walks.
 */
using System.Collections.Generic;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents.Editor
{
    public class MemberEvent : ValidatableBase, IPathNode
    {
        private EventActionList _actionList;
        private string _name;

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets or sets the action list.
        /// </summary>
        /// <value>The action list.</value>
        public EventActionList ActionList
        {
            get { return _actionList; }
            set
            {
                if (_actionList != value)
                {
                    _actionList = value;
                    NotifyPropertyChanged("ActionList");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has actions.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has actions; otherwise, <c>false</c>.
        /// </value>
        public bool HasActions
        {
            // Both a null list and a list with zero actions count as having no actions.
            get { return _actionList != null && _actionList.Actions.Count > 0; }
        }

        #region public methods

        public MemberEvent(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Empties the current list in place instead of replacing it, so the ActionList setter and
        /// its notification are not involved.
        /// </summary>
        public void Clear()
        {
            _actionList.Actions.Clear();
        }

        public MemberEvent Clone()
        {
            MemberEvent newEvent = new MemberEvent(Name);
            if (_actionList != null)
            {
                newEvent.ActionList = this.ActionList.Clone();
            }
            return newEvent;
        }

        /// <summary>
        /// A null list and an empty list are treated alike: two events named "Click", one with no
        /// list and one with zero actions, compare equal.
        /// </summary>
        public bool Equals(MemberEvent other)
        {
            if (this.Name != other.Name)
            {
                return false;
            }
            if ((this.ActionList == null || this.ActionList.Actions.Count == 0) !=
                (other.ActionList == null || other.ActionList.Actions.Count == 0))
            {
                // only one of them has actions
                return false;
            }
            if (this.ActionList == null || this.ActionList.Actions.Count == 0)
            {
                // no actions on either side
                return true;
            }
            if (this.ActionList.Actions.Count != other.ActionList.Actions.Count)
            {
                // different number of actions
                return false;
            }
            // The counts are known to match here, so stepping both enumerators together pairs each
            // action with the one at the same position; the same actions in a different order
            // compare unequal.
            var en1 = this.ActionList.Actions.GetEnumerator();
            var en2 = other.ActionList.Actions.GetEnumerator();
            while (en1.MoveNext())
            {
                en2.MoveNext();
                var a1 = en1.Current;
                var a2 = en2.Current;
                if (a1.TGDString != a2.TGDString)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region validation

        public override IEnumerable<string> PrivateValidationErrors
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Records the name through DmpValidation and always reports the node as valid.
        /// </summary>
        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            this.DmpValidation(Name);
            return true;
        }

        #endregion
        #region IPathNode
        public IPathNode NextPathNode(SearchPath.Node node)
        {
            // "@Actions" is the only child name resolved; any other name yields null.
            if (node.NodeName == "@Actions")
            {
                return ActionList;
            }
            return null;
        }


        public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
        {
            TraverseResult result = TraverseResult.Continue;
            SearchPath.Node addedAttrNode = null;
            if (ActionList != null)
            {
                if (addedAttrNode == null)
                {
                    addedAttrNode = location.SafeAdd("@Actions");
                }
                result = handler(ActionList, location);
                if (result == TraverseResult.Stop)
                {
                    return result;
                }
            }
            if (addedAttrNode != null)
            {
                location.SafeRemoveLast();
            }
            return result;
        }

        #endregion
    }
}
