using System;
using System.Windows;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    /// <summary>
    /// What a find/replace result of an XML content model (the ENI file's, the EC_EXTEND item's)
    /// asks of it: the result shown, undoable edits, the value entries that own the text found,
    /// and the project item the model is the content of.
    /// </summary>
    internal interface IXmlFindReplaceModel
    {
        IFindReplaceResult SelectedResult { get; set; }

        UndoStack UndoStack { get; }

        void AddSimpleUndoActionAndExecute(string actionName, Action undoAction, Action<bool> redoAction);

        void SetModified();

        /// <summary>
        /// Sets the value of the model's value entry for the element; false when the model keeps
        /// none for it (the text is then the caller's to set).
        /// </summary>
        bool SetEntryValue(XElement element, string value);

        /// <summary>
        /// The (fixed) name of the project item whose content the model is.
        /// </summary>
        string DocumentName { get; }

        ResourceKey DocumentIconKey { get; }

        /// <summary>
        /// Whether a result is shown by activating the item's open editor when that is not a text
        /// editor (a guided editor that shows the selected result itself).
        /// </summary>
        bool ShowsResultsInAnyEditor { get; }
    }

    /// <summary>
    /// The find/replace iterator of an XML content model, as its results use it.
    /// </summary>
    internal interface IXmlFindReplaceIterator
    {
        event EventHandler ResetEvent;

        IDisposable GetResetInhibitor();

        IXmlFindReplaceModel Model { get; }
    }

    internal static class XmlFindReplaceModelExtensions
    {
        /// <summary>
        /// Sets the value through the model's value entry for the element, if it keeps one.
        /// </summary>
        public static bool SetEntryValue<TModel>(this XmlContentModel<TModel> model, XElement element, string value)
            where TModel : XmlContentModel<TModel>
        {
            if (!(model.GetEntry(element) is XmlContentModel<TModel>.IValueEntry entry))
                return false;
            entry.Value = value;
            return true;
        }
    }
}
