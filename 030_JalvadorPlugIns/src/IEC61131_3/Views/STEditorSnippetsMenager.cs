/*
 * Builds and caches editor completion entries for ST code. The entries come from two sources:
 * snippet definitions loaded from an embedded XML resource, and function blocks offered by the
 * container. All entries share one cache keyed by name, so an entry is built once and reused on
 * later lookups. GetCompletionData tries the cache first, then a snippet whose shortcut matches
 * ignoring case, then a function block that cannot be instantiated. Plain snippets get priority 10
 * and function entries get 25.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ICSharpCode.AvalonEdit.CodeCompletion;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using static Jalvador.SharedLibrary.TextEditing.Snippets;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
   internal class STEditorSnippetsMenager : IDisposable
   {
      /// <summary>
      /// The keys mix snippet shortcuts and block display names, and comparison is case-sensitive.
      /// A name that differs from a shortcut only in case gets its own entry.
      /// </summary>
      private readonly IDictionary<string, ICompletionData> _snippetsCompletionData = new Dictionary<string, ICompletionData>();
      private IECContainer _container;
      private IController _controller;
      private Snippets _snippets;

      public STEditorSnippetsMenager(IController controller, IECContainer container) {
         _controller = controller;
         _container = container;

         // The pack URI points into the IECProjectProvider.MPPlugIn assembly.
         ResourceDictionary snippetsResourceDictionary = new ResourceDictionary() { Source = new Uri("/IECProjectProvider.MPPlugIn;component/Views/Base/SnippetsResourceDictionary.xaml", UriKind.RelativeOrAbsolute) };
         // The XML definitions are read as an embedded resource from the assembly that contains
         // K5EditST.
         _snippets = new Snippets("Jalvador.PlugIns.IEC61131_3.XMLData.SnippetsDefinitions.xml", typeof(K5EditST).Assembly, _controller, snippetsResourceDictionary, Properties.Localizable.ResourceManager);
      }

      public IEnumerable<SnippetSource> SnippetSources() {
         return _snippets.CodeSnippets.ToList();
      }

      /// <summary>
      /// Unlike GetCompletionData, this does not check IsInstanciable.
      /// </summary>
      public ICompletionData GetOrCreate(Models.FunctionBlockInfo blockInfo) {
         if(!_snippetsCompletionData.TryGetValue(blockInfo.DisplayName, out ICompletionData completionData)) {
            var newData = new FunctionSnippetCompletionData(blockInfo);
            _snippetsCompletionData[blockInfo.DisplayName] = newData;
            return newData;
         }
         return completionData;
      }

      public IEnumerable<ICompletionData> GetSnippetsAsCompletionData() {
         var list = _snippets.CodeSnippets.ToList();
         List<ICompletionData> result = new List<ICompletionData>(list.Count);
         list.ForEach(snippet => {
            // When a function entry is already cached under the same name as a snippet shortcut,
            // that function entry is returned instead of the snippet.
            if(!_snippetsCompletionData.TryGetValue(snippet.Shortcut, out ICompletionData completionData)) {
               completionData = new SnippetCompletionData(snippet, priority: 10);
               _snippetsCompletionData[snippet.Shortcut] = completionData;
            }
            result.Add(completionData);
         });
         return result;
      }

      public ICompletionData GetCompletionData(string name) {
         if(_snippetsCompletionData.TryGetValue(name, out var completionData)) {
            return completionData;
         }
         // The new entry is cached under the name as requested, not under the snippet's own
         // shortcut.
         SnippetSource snippet = _snippets.CodeSnippets.FirstOrDefault(item => string.Compare(item.Shortcut, name, true) == 0);
         if(snippet is object) {
            var newData = new SnippetCompletionData(snippet, priority: 10);
            _snippetsCompletionData[name] = newData;
            return newData;
         }
         // Matches DisplayName exactly, with case. When no block matches, fbInfo is null, the test
         // below is false, and the method returns null.
         FunctionBlockInfo fbInfo = _container.GetAllAvailableBlocks(null, false, true).FirstOrDefault(b => (b.DisplayName == name));
         if(fbInfo?.IsInstanciable == false) {
            var newData = new FunctionSnippetCompletionData(fbInfo);
            _snippetsCompletionData[name] = newData;
            return newData;
         }
         return null;
      }

      /// <summary>
      /// Drops the references and empties the cache. Calls to the other methods after this would
      /// hit the nulled fields.
      /// </summary>
      public void Dispose() {
         _container = null;
         _snippetsCompletionData.Clear();
         _snippets = null;
         _controller = null;
      }
   }
}
