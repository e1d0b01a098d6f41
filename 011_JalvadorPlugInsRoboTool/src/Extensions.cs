using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Pelrorix.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// The plug-in's helpers on the controller context, its pages and the host's interfaces.
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// Ends an operation whose command failed: throws ApplicationException with the context's error.
        /// </summary>
        public static void ThrowCommandError(this ICommunicationsContext context)
        {
            throw new ApplicationException(context.Error.ErrorString);
        }

        /// <summary>
        /// Makes sure none of the objects (by index) is active for a robot. The robots that have one
        /// active are listed (messageFormat: {0} the object, {1} the robot) and, when the user agrees,
        /// deactivate gets them (object index, robot indexes) to switch off. True when nothing is
        /// active afterwards; false when the user refuses.
        /// </summary>
        public static bool EnsureNotActive(this FrameworkElement owner, IEnumerable<int> indexes, RoboDataService data,
            Func<RoboData.RuntimeRobotDef, int, bool> isActive, string title, string messageFormat, Action<Dictionary<int, List<int>>> deactivate)
        {
            var active = new Dictionary<int, List<int>>();
            foreach (int index in indexes)
            {
                var robots = data.ControllerData.Robots.Where(r => isActive(r, index)).Select(r => r.Index).ToList();
                if (robots.Count > 0)
                {
                    active[index] = robots;
                }
            }
            if (active.Count == 0)
            {
                return true;
            }

            string message = string.Join(Environment.NewLine, active.SelectMany(a => a.Value.Select(r => string.Format(messageFormat, a.Key, r))));
            bool agreed = CancelableOperation.ExecuteWithResultInUIContext(oc =>
                MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(owner), title,
                    message, TaskDialogButton.YesNo, TaskDialogResult.No) == TaskDialogResult.Yes);
            if (!agreed)
            {
                return false;
            }
            deactivate(active);
            return true;
        }

        /// <summary>
        /// The member a column is bound to (<see cref="UIExtensions.MemberNameProperty"/>).
        /// </summary>
        public static string GetMemberName(this DependencyObject element)
        {
            return UIExtensions.GetMemberName(element);
        }

        public static bool HasToken(this ITokenTable tokenTable, string tokenName)
        {
            return tokenTable.HasToken<TOKENTABLE.TokenBase_t>(tokenName);
        }

        /// <summary>
        /// Opens the item in the text editor (not its guided editor).
        /// </summary>
        public static IDocumentControl OpenTextEditor(this IMainWindow mainWindow, IItemBase item, bool activate)
        {
            var hibernated = HibernationManagerRegistry.CreateTextEditorFor(item, new EditorOpenArgs(EditorOpenArgs.Purpose.Text));
            return hibernated == null ? null : mainWindow.OpenDocumentContent(hibernated, activate);
        }

        public static IHibernatedContent CreateHibernation(this IHibernationManager manager, IItemBase item)
        {
            return manager.CreateHibernation(item, null);
        }

        public static IDocumentControl OpenDocumentContent(this IMainWindow mainWindow, IHibernatedContent hibernated)
        {
            return mainWindow.OpenDocumentContent(hibernated, true);
        }

        public static void GotoPosition(this TextEditorBase editor, CaretPos position)
        {
            editor.GotoPosition(position, null);
        }

        /// <summary>
        /// Resets the controller without asking: the callers have had the user confirm.
        /// </summary>
        public static bool ResetController(this IMainWindow mainWindow)
        {
            return mainWindow.ResetController(false);
        }

        /// <summary>
        /// Runs the item on the process the controller chooses.
        /// </summary>
        public static void Run(this IRunnableItem item)
        {
            item.Run(-1);
        }
    }
}
