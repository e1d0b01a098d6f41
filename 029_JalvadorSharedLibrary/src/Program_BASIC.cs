/*
 * Program item type for BASIC source. It registers itself once for drag and drop under the root
 * container group, offers every code find-and-replace scope, and hands watch-variable suggestion
 * requests to its remote state.
 */
using System;
using System.Collections.Generic;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Interfaces;
using Pelrorix.Windows;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Jalvador Basic
    /// </summary>
    public class Program_BASIC : Program, IWatchVariableAutoComplete
    {
        static Program_BASIC()
        {
            DragDropManager.AddDragDropMapping(DragDropManager.RootContainerGroupType, typeof(Program_BASIC));
        }

        public override IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes { get; } = TextEditing.FindReplaceContentScopeEntryCollection.AllScopesCode;

        public Program_BASIC(IProject p, FixedSuffixItemDescriptor descriptor, string name)
            : base(p, descriptor, name)
        {}

        #region Watch variables

        IEnumerable<string> IWatchVariableAutoComplete.GetSuggestions(out string token)
        {
            // Suggestions come only from a remote state that itself implements the interface.
            // Otherwise the token is set to empty and null is returned, so callers must handle a
            // null sequence.
            if (RemoteState is IWatchVariableAutoComplete remoteIntf)
                return remoteIntf.GetSuggestions(out token);
            else
                token = string.Empty;
            return null;
        }

        IAsyncResult IWatchVariableAutoComplete.BeginGetSuggestions()
        {
            return (RemoteState as IWatchVariableAutoComplete)?.BeginGetSuggestions();
        }

        #endregion
    }
}
