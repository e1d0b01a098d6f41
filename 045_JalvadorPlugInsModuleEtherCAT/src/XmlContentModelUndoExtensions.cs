using System;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// The content models' simple undo step named by direction: redo runs now and on each redo,
    /// undo on each undo (told false: an undo is never the first run).
    /// </summary>
    internal static class XmlContentModelUndoExtensions
    {
        public static void AddSimpleUndoActionAndExecute<T>(this XmlContentModel<T> model, string actionName, Action redo, Action<bool> undo)
            where T : XmlContentModel<T>
        {
            model.AddSimpleUndoActionAndExecute(actionName, () => undo(false), first => redo());
        }
    }
}
