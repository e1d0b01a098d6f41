/*
 * Turns a basic-setup configuration into a tree of section builders under one PageBuilder.
 * Parameters are first bucketed by group id, with each ungrouped parameter in a bucket of its own,
 * and each bucket becomes a SectionBuilder whose child builders follow the parameters'
 * presentation types. Sections of groups that have a parent are hung under that parent's section,
 * building any missing ancestor chain on the way; sections without a known group or parent stay at
 * the top level. IsValid runs the same build followed by Validate, and reports any exception
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Views.BasicSetup.UIBuilders;

namespace Jalvador.DrivesLib.Views.BasicSetup
{
    static class UIBuildersBuilder
    {
        internal static PageBuilder GenerateBuilder(UIBuilderContext context)
        {
            // Without a configuration there is nothing to build, and callers get null.
            if (context.Configuration == null)
                return null;

            var topBuilder = new List<SectionBuilder>();

            foreach (var parametersGroup in GroupParameters(context.Configuration))
            {
                // A bucket key that matches no configured group, such as the generated key of an
                // ungrouped parameter, takes the else branch and becomes a top-level section with
                // no group.
                BasicSetupParameterGroup groupInfo = context.Configuration.Groups.FirstOrDefault(item => item.GroupId == parametersGroup.Key);

                if (groupInfo != null)
                {
                    // A section already made as an ancestor of an earlier group carries these
                    // parameters.
                    if (FindGroupBuilder(topBuilder, groupInfo.GroupId) != null)
                        continue;

                    var builder = SectionBuilder(context, parametersGroup.Value, groupInfo);

                    if (string.IsNullOrWhiteSpace(groupInfo.ParentGroupId))
                    {
                        topBuilder.Add(builder);
                    }
                    else
                    {
                        // If the parent id names no configured group, GetOrCreateSectionBuilder
                        // returns null and the section falls back to the top level.
                        SectionBuilder groupBuilder = GetOrCreateSectionBuilder(topBuilder, groupInfo.ParentGroupId, context.Configuration.Groups, context);
                        if (groupBuilder != null)
                            groupBuilder.AddBuilder(builder);
                        else
                            topBuilder.Add(builder);
                    }

                }
                else
                {
                    topBuilder.Add(SectionBuilder(context, parametersGroup.Value));
                }
            }

            return new PageBuilder(context, topBuilder);
        }

        /// <summary>
        /// Returns the section for groupId, creating it and any missing ancestors. Example: groups
        /// A, B under A and C under B, with C's bucket first. B's section is built, the loop builds
        /// A and adds B under it, A has no parent so A joins the top list, and B is returned for C
        /// to be added to. A later B or A bucket is then found and skipped.
        /// </summary>
        private static SectionBuilder GetOrCreateSectionBuilder(List<SectionBuilder> builders, string groupId, 
            IEnumerable<BasicSetupParameterGroup> groups, UIBuilderContext context)
        {
            SectionBuilder groupBuilder = FindGroupBuilder(builders, groupId);
            if (groupBuilder != null)
                return groupBuilder;

            BasicSetupParameterGroup parentGroupInfo = groups.FirstOrDefault(g => g.GroupId == groupId);
            if (parentGroupInfo != null)
            {
                // A newly made section takes the group's own parameters straight from the
                // configuration, which is why the bucket for this group is skipped later.
                SectionBuilder parent = SectionBuilder(context, context.Configuration.Parameters.Where(p => p.GroupId == parentGroupInfo.GroupId).ToList(), parentGroupInfo);
                SectionBuilder ret = parent;
                while(!string.IsNullOrWhiteSpace(parentGroupInfo.ParentGroupId))
                {
                    groupBuilder = FindGroupBuilder(builders, parentGroupInfo.ParentGroupId);
                    if (groupBuilder == null)
                    {
                        parentGroupInfo = groups.FirstOrDefault(g => g.GroupId == parentGroupInfo.ParentGroupId);
                        if (parentGroupInfo != null)
                        {
                            var bu = SectionBuilder(context, context.Configuration.Parameters.Where(p => p.GroupId == parentGroupInfo.GroupId).ToList(), parentGroupInfo);
                            bu.AddBuilder(parent);
                            parent = bu;
                        }
                        else
                            break;
                    }
                    else
                    {
                        // Once an existing ancestor is found, the new chain is attached under it
                        // and nothing is added at the top level.
                        groupBuilder.AddBuilder(parent);
                        return ret;
                    }
                }

                // Reached when the chain ends at a root group or at an unknown parent id; the
                // topmost new section then becomes top-level.
                builders.Add(parent);

                return ret;
            }

            return null;
        }

        private static SectionBuilder FindGroupBuilder(List<SectionBuilder> builders, string groupId)
        {
            // Depth-first search through the sections and their nested sections; the first match
            // in list order wins, and null means no section has that group id.
            foreach (var b in builders)
            {
                if (b.Group != null && b.Group.GroupId == groupId)
                    return b;
                else
                {
                    var nestedGroup = FindGroupBuilder(b.Children.OfType<SectionBuilder>().ToList(), groupId);
                    if (nestedGroup != null)
                        return nestedGroup;
                }
            }
            return null;
        }

        private static Dictionary<string, List<BasicSetupParameter>> GroupParameters(BasicSetupConfiguration configuration)
        {
            var groupDict = new Dictionary<string, List<BasicSetupParameter>>();

            foreach (var parameter in configuration.Parameters)
            {
                List<BasicSetupParameter> parameterList = null;

                // A fresh GUID key keeps each ungrouped parameter in its own bucket, and so in its
                // own section.
                if (string.IsNullOrWhiteSpace(parameter.GroupId))
                {
                    // If parameter is not part of a group, create one
                    parameterList = new List<BasicSetupParameter>();
                    groupDict.Add(Guid.NewGuid().ToString(), parameterList);
                }
                else if (!groupDict.TryGetValue(parameter.GroupId, out parameterList))
                {
                    // Group was not create so far, create it now
                    parameterList = new List<BasicSetupParameter>();
                    groupDict.Add(parameter.GroupId, parameterList);
                }

                // Parameters sharing a group id end up in one list in configuration order, however
                // far apart they appear.
                parameterList.Add(parameter);
            }

            return groupDict;
        }



        /// <summary>
        /// Builds one SectionBuilder from the parameters in order; group is null for buckets
        /// without a matching configured group.
        /// </summary>
        static SectionBuilder SectionBuilder(UIBuilderContext context, List<BasicSetupParameter> parameters, BasicSetupParameterGroup group = null)
        {
            var builders = new List<IUIBuilder>();

            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    // Presentation types without a case add no builder.
                    switch (param.Presentation.Presentation)  // get the presentation
                    {
                        case BasicSetupParameterPresentation.PresentationType.RadioButtons:
                            // A merging parameter joins the builder just added only if that
                            // builder is also a RadioButtonBuilder; otherwise, as for the first
                            // such parameter, it starts a new one.
                            if (param.MergeValues)
                            {
                                if (builders.LastOrDefault() is RadioButtonBuilder existingRadioButtonBuilder)
                                {
                                    existingRadioButtonBuilder.AddMergeParameter(param);
                                }
                                else
                                {
                                    builders.Add(new RadioButtonBuilder(context, param));
                                }
                            }
                            else
                            {
                                builders.Add(new RadioButtonBuilder(context, param));
                            }
                            break;
                        case BasicSetupParameterPresentation.PresentationType.DirectNumber:
                            builders.Add(new DirectNumberBuilder(context, param));
                            break;
                        case BasicSetupParameterPresentation.PresentationType.DropDown:
                            if (param.MergeValues)
                            {
                                if (builders.LastOrDefault() is DropDownBuilder existingDropDownBuilder)
                                {
                                    existingDropDownBuilder.AddMergeParameter(param);
                                }
                                else
                                {
                                    builders.Add(new DropDownBuilder(context, param));
                                }
                            }
                            else
                            {
                                builders.Add(new DropDownBuilder(context, param));
                            }
                            break;
                        case BasicSetupParameterPresentation.PresentationType.Graphic:
                            builders.Add(new GraphicsBuilder(context, param));
                            break;
                        case BasicSetupParameterPresentation.PresentationType.Reserved:
                            builders.Add(new ReservedBuilder(context, param));
                            break;
                        case BasicSetupParameterPresentation.PresentationType.Label:
                            builders.Add(new LabelBuilder(context, param));
                            break;
                        case BasicSetupParameterPresentation.PresentationType.FunctionEvaluation:
                            builders.Add(new LabelFunctionBuilder(context, param));
                            break;
                    }
                }
            }

            SectionBuilder sectionBuilder = new SectionBuilder(context, group, builders);

            return sectionBuilder;
        }

        /// <summary>
        /// Returns true only if generating the builder and Validate for the module both finish
        /// without throwing; otherwise the exception is handed back through validationException and
        /// the result is false.
        /// </summary>
        internal static bool IsValid(BasicSetupConfiguration configuration, Models.Module module, out Exception validationException)
        {
            bool ret = false;
            validationException = null;

            try
            {
                // The context is disposed when validation finishes, whether it succeeds or throws.
                using (var context = new UIBuilderContext(configuration))
                {
                    var builder = GenerateBuilder(context);
                    builder.Validate(module);

                    ret = true;
                }
            }
            catch (Exception ex)
            {
                validationException = ex;
            }

            return ret;
        }
    }
}
