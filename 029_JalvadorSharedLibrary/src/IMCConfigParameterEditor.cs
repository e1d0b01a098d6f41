/*
 * Edits a controller's list of config parameters. The editor loads and saves the list, tracks
 * modification, opens a document editor and raises events when parameters are updated, added or
 * removed. Parameters are looked up by name and modifier, through RequestParameter paired with
 * ReleaseParameter, or through FindParameter. AddParameters turns a full parameter string into new
 * entries. CommentParameter and UncommentParameter switch a parameter to a comment section and
 * back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public interface IMCConfigParameterEditor : IDisposable, INotifyPropertyChanged
    {
        bool IsModified { get; }
        void Save();
        void Load();
        IDocumentControl OpenEditor();
        IController Controller { get; }
        IMCConfigParameterValidator DefaultValidator { get; }
        IEnumerable<IMCConfigParameter> Parameters { get; }
        event EventHandler ParametersUpdated;
        event EventHandler<MCConfigEditorContextEventArgs> ParameterAdded;
        event EventHandler<MCConfigEditorContextEventArgs> ParameterRemoved;
        IEnumerable<string> ParameterNames { get; }
        /// <summary>
        /// Lists the modifiers available for the named parameter, for use in pickers.
        /// </summary>
        IEnumerable<string> ModifiersForParameter(string parameterName);
        string FormatParameterString(string parameter);
        /// <summary>
        /// Splits array indexers from a base name, given a parameter or a raw name; the bool
        /// reports success and the outs carry the name and index values.
        /// </summary>
        bool ParseParameterArrayIndexers(IMCConfigParameter p, out string name, out IEnumerable<string> values);
        bool ParseParameterArrayIndexers(string parameterName, out string name, out IEnumerable<string> values);
        IMCConfigParameter RequestParameter(string name, string modifier);
        IMCConfigParameter FindParameter(string name, string modifier);
        void ReleaseParameter(IMCConfigParameter parameter);
        IEnumerable<IMCConfigParameter> AddParameters(string fullParameterString);
        void CommentParameter(IMCConfigParameter parameter);
        void UncommentParameter(IMCConfigParameter commentSection);
    }
}
