using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Checks made on a project's packages before it is loaded onto a controller.
    /// </summary>
    internal static class DefaultProjectValidator
    {
        private static IEnumerable<ItemGroupPackage> Packages(IProject project)
        {
            var groups = (project as Project)?.Groups ?? Enumerable.Empty<IItemGroup>();
            return groups.OfType<ItemGroupPackage>();
        }

        /// <summary>
        /// True when a package of the project is not supported by the controller; support then
        /// holds the reasons, one per line.
        /// </summary>
        public static bool ProjectContainsUnsupportedPackages(IProject project, Controller controller, out string support)
        {
            var reasons = new List<string>();
            foreach (var package in Packages(project))
            {
                string reason;
                if (!package.IsSupportedBy(controller, out reason))
                    reasons.Add(string.IsNullOrEmpty(reason) ? package.DisplayName : reason);
            }
            support = string.Join(Environment.NewLine, reasons);
            return reasons.Count > 0;
        }

        /// <summary>
        /// Calls onDamaged for each damaged package of the project; true when there was one.
        /// </summary>
        public static bool ProjectContainsDamagedPackages(IProject project, Action<ItemGroupPackage> onDamaged)
        {
            bool found = false;
            foreach (var package in Packages(project).ToList())
            {
                package.CheckPackageIsDamaged(false, project);
                if (package.IsDamaged)
                {
                    found = true;
                    onDamaged(package);
                }
            }
            return found;
        }
    }
}
