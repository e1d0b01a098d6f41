namespace Jalvador.SharedLibrary
{
    using System.Collections.Generic;
    using System.Linq;
    using Jalvador.CommunicationsLibrary;
    using Jalvador.SharedLibrary.Properties;


    /// <summary>
    /// Provides useful extensions to IProject interface.
    /// </summary>
    public static class ProjectExtensions
    {
        /// <summary>
        /// Returns a list of all project items that includes an item.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="programName"></param>
        /// <returns></returns>
        public static List<IProjectItem> GetIncludersOf(this IProject project, string programName)
        {
            // Locks the item list so it cannot change while includes are collected.
            lock (project.Items)
            {
                // Returns null, not an empty list, when nothing includes the program.
                List<IProjectItem> ret = null;
                foreach (var program in project.Items.OfType<Program>())
                {
                    foreach (Include inc in program.Includes)
                    {
                        Program includer = inc.Includer;
                        // Compared case-sensitively, unlike IsProgramIncluded.
                        if (includer != null && inc.IncludedProgram == programName)
                        {
                            if (ret == null)
                                ret = new List<IProjectItem>();
                            ret.Add(includer);
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Checks if a specified name is valid for a project item with specified descriptor.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="name"></param>
        /// <param name="descriptor"></param>
        /// <param name="canOverrideExisting"></param>
        /// <returns>null if the name is valid, othewise returns a reason why the name is invalid.</returns>
        public static string CanBeItemName(this IProject project, string name, IItemDescriptorBase descriptor, bool canOverrideExisting)
        {
            string reason = null;
            if (string.IsNullOrEmpty(name))
            {
                return Localizable.ErrEmptyName;
            }

            if (descriptor != null)
            {
                if (!descriptor.CanBeItemName(project, null, name, out reason))
                    return reason;

                IProjectItemDescriptor pid = descriptor as IProjectItemDescriptor;
                if (pid != null)
                {
                    // Assumes the project has a controller; a null controller throws here.
                    IController controller = project.Controller;

                    // The name cannot be already existing program name on controller
                    if (!controller.CanBeItemName(name, !canOverrideExisting, out reason))
                        return reason;

                    // The name cannot be neither name of an existing program in the project nor a name of name of a program on the controller.
                    if (!canOverrideExisting)
                    {
                        if (controller.FindItemByName<IProjectItem>(name) != null)
                            return Localizable.ErrProgramWithSuchNameExists;
                        // Remote state names are compared case-sensitively with the current
                        // culture.
                        if (controller.RemoteStates.FirstOrDefault(rs => string.Compare(rs.ItemName, name) == 0) != null)
                            return Localizable.ErrProgramWithSuchNameExists;

                        string displayName = descriptor.GetDisplayName(name);
                        // Display names are compared without case, so two items cannot differ only
                        // by case on screen.
                        if( project.Items.Any(x => string.Compare(x.DisplayName, displayName, System.StringComparison.OrdinalIgnoreCase) == 0) )
                            return Localizable.ErrProgramWithSuchNameExists;
                    }

                    // The name cannot be reserved for a program of a type that dos not support the name.
                    if(RegistryProjectItemDescriptors.IsNameReserved(name, pid))
                        return Localizable.StrNameIsReservedForItemOfOtherType;
                }
            }
            return null;
        }
    }
}
