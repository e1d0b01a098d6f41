/*
 * Resolves a token path (root name, then member names or index groups) into a process variable.
 * The root is matched case-insensitively against the supplied variables. If none of the tokens
 * carries array indices, the variable tree is walked node by node and only a leaf node is
 * returned. If any token carries indices, a symbol string with numbered placeholders is built and
 * wrapped in an ArrayRuntimeValueProvider tied to the container's debug manager. A root that is
 * not a variable falls back to the global defines. CreateVariableFor and FindNode share one
 * enumerator, so the tokens are consumed strictly in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Factories
{
    public class ProcessVariableFactory : IProcessVariableFactory
    {
        /// <summary>
        /// Supplies the UDFB instance name and the model container (debug manager, global defines,
        /// tree lookup).
        /// </summary>
        private IItemView _view;
        /// <summary>
        /// Candidate root variables, searched again on every call. The first case-insensitive
        /// DisplayName match wins.
        /// </summary>
        private IEnumerable<IECObjectVariable> _variables;

        public ProcessVariableFactory(IItemView view, IEnumerable<IECObjectVariable> variables)
        {
            _view = view;
            _variables = variables;
        }

        /// <summary>
        /// Returns null for an empty token list, a blank root name, an unresolved UDFB instance, or
        /// a path that does not end on a leaf. Otherwise it returns a tree node, an array value
        /// provider or a global define.
        /// </summary>
        public IProcessVariable CreateVariableFor(IEnumerable<ProcessVariablePathElement> tokens)
        {
            ProcessVariablePathElement first = tokens.FirstOrDefault();

            if (first == null || string.IsNullOrWhiteSpace(first.Name))
                return null;
            string root = first.Name;
            IECObjectVariable local = _variables.FirstOrDefault(e => string.Compare(e.DisplayName, root, true) == 0);
            if (local != null)
            {
                bool translateVariablesToLocalReferences = true;
                bool skipFirstTokenInPath = false;
                // A single indexed token anywhere in the path sends the whole path through the
                // provider branch instead of the tree walk.
                if (tokens.FirstOrDefault(t => t.ArrayIndeces != null) != null)
                    translateVariablesToLocalReferences = false;
                string groupName = string.Empty;
                VariableTreeNode node = local.TreeNode;
                // If this is a UDFB variable, we need to find the UDFB instance node and its children
                if (local.Group != null && local.IsLocal && local.Group.IsUDFBGroup)
                {
                    if (string.IsNullOrEmpty(_view.InstanceData.Instance))
                        return null;
                    // For a local of a UDFB group, the walk starts from the node of the view's
                    // current instance rather than from the variable's own node.
                    node = _view.Model.Container.FindVariableTreeNode(_view.InstanceData.Instance, string.Empty, false);
                    if (node == null)
                        return null;
                    // The enumerator is left before the first token, so the root token itself is
                    // matched as a child of the instance node, or appended as ".root" in the array
                    // branch.
                    skipFirstTokenInPath = true; // We don't need to check for the first token as we already know it's the root of the local
                }
                if (local.IsLocal)
                    groupName = local.Group.DisplayName;
                using (IEnumerator<ProcessVariablePathElement> path = tokens.GetEnumerator())
                {
                    // This positions the enumerator on the root, so the next MoveNext, in FindNode
                    // or in the loop below, yields the first member token.
                    if (!skipFirstTokenInPath)
                        path.MoveNext(); // Skip the root

                    if (translateVariablesToLocalReferences)
                    {
                        VariableTreeNode local_variable_node = FindNode(node, path);
                        // A path that stops on a structure or array node yields null, because only
                        // leaves are accepted.
                        return local_variable_node != null && local_variable_node.IsLeaf ? local_variable_node : null;
                    }
                    else
                    {
                        // The same SkipToNext step that FindNode applies to each node. A null
                        // result ends with null.
                        node = node.SkipToNext();
                        if (node != null)
                        {
                            StringBuilder path_biulder = new StringBuilder();
                            List<ArrayIndexProvider> indeces = new List<ArrayIndexProvider>();

                            path_biulder.Append(node.BaseSymbolName);

                            // One counter is shared across all indexed tokens, so placeholders are
                            // numbered in the same order the providers are added to indeces.
                            // Example: base "arr", then tokens [i,j], "x", [k] gives
                            // "arr[{0},{1}].x[{2}]" with indeces i, j, k.
                            int array_index = -1;
                            while (path.MoveNext())
                            {
                                if (path.Current.ArrayIndeces != null)
                                {
                                    path_biulder.Append("[");
                                    path_biulder.Append(Jalvador.BaseLib.EnumerableToStringFormatter.Format(path.Current.ArrayIndeces, ",", i => string.Format("{{{0}}}", ++array_index)));
                                    path_biulder.Append("]");
                                    indeces.AddRange(path.Current.ArrayIndeces);
                                }
                                else
                                    path_biulder.Append(string.Format(".{0}", path.Current.Name));
                            }

                            // groupName is empty unless the variable is local, in which case it is
                            // the local group's display name.
                            return new ArrayRuntimeValueProvider(_view.Model.Container.DebugManager, path_biulder.ToString(), indeces, groupName, string.Empty, null);
                        }
                        return null;
                    }
                }
            }
            else
            {
                // The null-conditional chain yields null when the view, model or container is
                // missing. The first define whose ItemName matches the root ignoring case is
                // returned, and only the root token is considered.
                IECObjectGlobalDefines global_defines = _view?.Model?.Container?.GlobalDefines;
                if (global_defines != null)
                    foreach (IECObjectDefine define in global_defines.GlobalDefines)
                    {
                        if (string.Equals(define.ItemName, root, StringComparison.OrdinalIgnoreCase))
                            return define;
                    }
                return null;
            }
        }

        /// <summary>
        /// Recursive, and each call advances the shared enumerator by one token. When the tokens
        /// run out it returns the current node after SkipToNext. An empty name, a null node or no
        /// matching child yields null, and the first child for which MatchSymbolName succeeds is
        /// followed. Example: root, "a", "b" finds child a, then child b of a, then returns b.
        /// </summary>
        private VariableTreeNode FindNode(VariableTreeNode parent, IEnumerator<ProcessVariablePathElement> path)
        {
            parent = parent.SkipToNext();

            if (!path.MoveNext())
                return parent;
            string name = path.Current.Name;

            if (string.IsNullOrEmpty(name))
                return null;
            if (parent != null)
            {
                foreach (VariableTreeNode child in parent.SubItems)
                {
                    if (child.MatchSymbolName(name, true))
                        return FindNode(child, path);
                }
            }

            return null;
        }
    }
}
