/*
 * Turns a UISetupConfiguration into a PageBuilder by building a tree of SectionBuilders from the
 * configured groups and filling each section with child builders chosen by each parameter's
 * presentation type. GenerateBuilder first creates sections for every group with a blank
 * ParentGroupId and, recursively, for their descendants. It then walks the parameters bucketed by
 * GroupId and attaches each bucket to its section. The builders list holds only root sections:
 * FindGroupBuilder searches it depth-first, and GetOrCreateSectionBuilder links a new section
 * under an existing ancestor or adds the new chain as a root. IsValid runs the same generation and
 * reports any exception instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Jalvador.SharedLibrary.UIBuilder.View.UIBuilders;

namespace Jalvador.SharedLibrary.UIBuilder.View
{
    public static class UIBuildersBuilder
    {
        public static PageBuilder<T> GenerateBuilder<T>(UIBuilderContext context, IConditionsContainer conditionsContainer, IUIBuilderItemManager<T> itemManger) where T : class
        {
            // Without a configuration there is nothing to build, and null is returned.
            if (context.Configuration == null) { return null; }

            List<SectionBuilder<T>> builders = new();
            Dictionary<string, List<UISetupParameter>> parameters = GroupParameters(context.Configuration);

            // First handle top level groups
            foreach (var group in context.Configuration.Groups.Where(g => string.IsNullOrWhiteSpace(g.ParentGroupId)).ToArray())
            {
                // Creating the group tree first gives every configured group a section, even one
                // with no parameters, and nests children under their parents before any parameter
                // is placed.
                AddBuilderForGroup(group.GroupId, builders, conditionsContainer, itemManger, context);
            }

            // Add remaining
            foreach (KeyValuePair<string, List<UISetupParameter>> parametersGroup in parameters)
            {
                // GUID keys made for ungrouped parameters never match a group id, so those buckets
                // take the else branch with a null group.
                UISetupParameterGroup parameterGroup = context.Configuration.Groups.FirstOrDefault(item => item.GroupId == parametersGroup.Key);
                if (parameterGroup != null)
                {
                    SectionBuilder(builders, context, conditionsContainer, parametersGroup.Value, parameterGroup, itemManger);
                }
                else
                {
                    // Seconds if group do not exist, ignore grouping
                    SectionBuilder(builders, context, conditionsContainer, parametersGroup.Value, null, itemManger);
                }
            }

            return new PageBuilder<T>(context, conditionsContainer, builders, itemManger);
        }

        private static void AddBuilderForGroup<T>(string groupId, List<SectionBuilder<T>> builders, IConditionsContainer conditionsContainer, IUIBuilderItemManager<T> itemManger, UIBuilderContext context) where T : class
        {
            // GetOrCreateSectionBuilder returns null only when a non-blank id names no configured
            // group, and in that case the whole subtree is skipped.
            if (GetOrCreateSectionBuilder(builders, groupId, conditionsContainer, itemManger, context) != null)
            {
                var childGroups = context.Configuration.Groups.Where(g => g.ParentGroupId == groupId).ToList();

                foreach (UISetupParameterGroup childGroup in childGroups)
                {
                    AddBuilderForGroup(childGroup.GroupId, builders, conditionsContainer, itemManger, context);
                }
            }
        }

        /// <summary>
        /// Returns true only if generation and Validate both finish without throwing; otherwise it
        /// returns false and puts the caught exception in validationException.
        /// </summary>
        public static bool IsValid<T>(UISetupConfiguration configuration, IConditionsContainer conditionsContainer, IUIBuilderDataContext<T> dataContext, IUIBuilderItemManager<T> itemManger, out Exception validationException) where T : class
        {
            bool success = false;
            validationException = null;
            try
            {
                // The context is disposed when the try block ends, which happens after validation
                // has run.
                using var context = new UIBuilderContext(configuration);
                GenerateBuilder<T>(context, conditionsContainer, itemManger).Validate(dataContext);
                success = true;
            }
            catch (Exception ex)
            {
                validationException = ex;
            }
            return success;
        }

        private static SectionBuilder<T> GetOrCreateSectionBuilder<T>(List<SectionBuilder<T>> builders, string groupId, IConditionsContainer conditionsContainer, IUIBuilderItemManager<T> itemManger, UIBuilderContext context) where T : class
        {
            // An existing section anywhere in the tree is reused, so each group id gets at most
            // one section.
            SectionBuilder<T> foundGroupBuilder = FindGroupBuilder(builders, groupId);
            if (foundGroupBuilder != null)
            {
                return foundGroupBuilder;
            }

            SectionBuilder<T> builder;
            // A null id, which is what ungrouped parameters pass, gets a root section with no
            // group; later null-id calls find this same section because FindGroupBuilder compares
            // a null Group's id equal to null.
            if (string.IsNullOrWhiteSpace(groupId))
            {
                builder = new SectionBuilder<T>(context, conditionsContainer, null, itemManger);
                builders.Add(builder);

                return builder;
            }
            else
            {
                var groupInfo = context.Configuration.Groups.FirstOrDefault(g => g.GroupId == groupId);
                if (groupInfo != null)
                {
                    builder = new SectionBuilder<T>(context, conditionsContainer, groupInfo, itemManger);

                    var firstBuilder = builder;
                    // Climbs the parent chain, wrapping each new section in a new parent until an
                    // existing ancestor is found. For example, with A as root, B under A and C
                    // under B, and only A built: requesting C creates C and then B holding C,
                    // attaches B under A, and returns C.
                    while (!string.IsNullOrWhiteSpace(groupInfo.ParentGroupId))
                    {
                        var parentBuilder = FindGroupBuilder(builders, groupInfo.ParentGroupId);
                        if (parentBuilder == null)
                        {
                            groupInfo = context.Configuration.Groups.FirstOrDefault(g => g.GroupId == groupInfo.ParentGroupId);
                            if (groupInfo == null)
                            {
                                // A parent id that names no configured group ends the climb, and
                                // the chain built so far becomes a root.
                                break;
                            }

                            var parent = new SectionBuilder<T>(context, conditionsContainer, groupInfo, itemManger);
                            parent.AddBuilder(builder);
                            builder = parent;
                        }
                        else
                        {
                            parentBuilder.AddBuilder(builder);
                            // Returns the section for the requested group, not the top of the
                            // chain that was just attached.
                            return firstBuilder;
                        }
                    }

                    // No existing ancestor was found, so the topmost section created becomes a new
                    // root.
                    builders.Add(builder);

                    return firstBuilder;
                }
                // An id missing from the configuration yields no section, and callers get null.
                return null;
            }
        }

        private static SectionBuilder<T> FindGroupBuilder<T>(List<SectionBuilder<T>> builders, string groupId) where T : class
        {
            foreach (SectionBuilder<T> builder in builders)
            {
                // Returns the first match in depth-first order; a null id matches a section whose
                // Group is null.
                if (builder.Group?.GroupId == groupId)
                {
                    return builder;
                }
                else
                {
                    // Only children that are SectionBuilders are searched, so parameter builders
                    // are skipped.
                    var child = FindGroupBuilder(builder.Children.OfType<SectionBuilder<T>>().ToList(), groupId);
                    if (child != null)
                    {
                        return child;
                    }
                }
            }
            return null;
        }

        private static Dictionary<string, List<UISetupParameter>> GroupParameters(UISetupConfiguration configuration)
        {
            // Parameters sharing a GroupId end up in one list, in configuration order.
            Dictionary<string, List<UISetupParameter>> dictionary = new Dictionary<string, List<UISetupParameter>>();

            foreach (var parameter in configuration.Parameters)
            {
                List<UISetupParameter> g = null;
                if (string.IsNullOrWhiteSpace(parameter.GroupId))
                {
                    // Each parameter without a GroupId gets its own list under a fresh GUID key,
                    // so ungrouped parameters never share a list.
                    g = new List<UISetupParameter>();
                    dictionary.Add(key: Guid.NewGuid().ToString(), value: g);
                }
                else if (!dictionary.TryGetValue(parameter.GroupId, out g))
                {
                    g = new List<UISetupParameter>();
                    dictionary.Add(key: parameter.GroupId, value: g);
                }
                g.Add(parameter);
            }

            return dictionary;
        }

        /// <summary>
        /// Creates the child builders for one bucket of parameters and appends them to the bucket's
        /// section, creating that section if needed.
        /// </summary>
        private static SectionBuilder<T> SectionBuilder<T>(List<SectionBuilder<T>> builders, UIBuilderContext context, IConditionsContainer conditionsContainer, List<UISetupParameter> parameters, UISetupParameterGroup group, IUIBuilderItemManager<T> itemManager) where T : class
        {
            List<IUIBuilder<T>> childBuilder = new();

            // UISetupParameter with same GroupId are passed together because some have the same class
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    // Check to which type it belongs to 
                    switch (parameter.Presentation.Presentation)
                    {
                        // Presentation types without a case here produce no builder, so those
                        // parameters are not shown.
                        case UISetupParameterPresentation.PresentationType.RadioButtons:
                            // MergeValues folds the parameter into the immediately preceding
                            // builder when that builder is a RadioButtonBuilder, and otherwise
                            // starts a new one; only the last builder is checked, so parameters
                            // must be adjacent in the list to merge.
                            if (parameter.MergeValues)
                            {
                                var last = childBuilder.LastOrDefault() as RadioButtonBuilder<T>;
                                if (last == null)
                                {
                                    childBuilder.Add(new RadioButtonBuilder<T>(context, parameter, conditionsContainer, itemManager));
                                }
                                else
                                {
                                    last.AddMergeParameter(parameter);
                                }
                            }
                            else
                            {
                                childBuilder.Add(new RadioButtonBuilder<T>(context, parameter, conditionsContainer, itemManager));
                            }
                            break;
                        case UISetupParameterPresentation.PresentationType.DirectNumber:
                            childBuilder.Add(new DirectNumberBuilder<T>(context, parameter, conditionsContainer, itemManager));
                            break;
                        case UISetupParameterPresentation.PresentationType.DropDown:
                            // The same merge rule applies as for radio buttons: a DropDownBuilder
                            // must be the last builder added for the merge to happen.
                            if (parameter.MergeValues)
                            {
                                var last = childBuilder.LastOrDefault() as DropDownBuilder<T>;
                                if (last == null)
                                {
                                    childBuilder.Add(new DropDownBuilder<T>(context, parameter, conditionsContainer, itemManager));
                                }
                                else
                                {
                                    last.AddMergeParameter(parameter);
                                }
                            }
                            else
                            {
                                childBuilder.Add(new DropDownBuilder<T>(context, parameter, conditionsContainer, itemManager));
                            }
                            break;
                        case UISetupParameterPresentation.PresentationType.Graphic:
                            childBuilder.Add(new GraphicsBuilder<T>(context, parameter, conditionsContainer, itemManager));
                            break;
                        case UISetupParameterPresentation.PresentationType.Reserved:
                            childBuilder.Add(new ReservedBuilder<T>(context, parameter, conditionsContainer, itemManager));
                            break;
                        case UISetupParameterPresentation.PresentationType.Label:
                            childBuilder.Add(new LabelBuilder<T>(context, parameter, conditionsContainer, itemManager));
                            break;
                        case UISetupParameterPresentation.PresentationType.FunctionEvaluation:
                            childBuilder.Add(new LabelFunctionBuilder<T>(context, parameter, conditionsContainer, itemManager));
                            break;
                        case UISetupParameterPresentation.PresentationType.DataTemplate:
                            childBuilder.Add(new DataTemplateBuilder<T>(context, parameter, conditionsContainer, itemManager));
                            break;
                        case UISetupParameterPresentation.PresentationType.DropDownTemplate:
                            childBuilder.Add(new DropDownTemplateBuilder<T>(context, parameter, conditionsContainer, itemManager));
                            break;
                    }
                }
            }

            // With a null group, every ungrouped bucket and every bucket with an unknown group
            // lands in the one section that has a null group.
            SectionBuilder<T> sb = GetOrCreateSectionBuilder(builders, group?.GroupId, conditionsContainer, itemManager, context);
            // The children are handed to the section in the order their parameters appear in the
            // list.
            childBuilder.ForEach(b => {
                sb.AddBuilder(b);
            });

            return sb;
        }
    }
}
