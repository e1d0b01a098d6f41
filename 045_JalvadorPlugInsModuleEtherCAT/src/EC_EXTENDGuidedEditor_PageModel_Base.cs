/*
 * Base for the guided editor's page models. Each keeps its editor, exposes that editor's content
 * model (null when there is no editor) and a fixed title, and names the model entry at the root of
 * its page.
 */
using System.ComponentModel;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT {
	public abstract class EC_EXTENDGuidedEditor_PageModel_Base : NotifyPropertyChangedBase {
		protected EC_EXTENDGuidedEditorControl _editor;

		public EC_EXTENDGuidedEditorControl Editor { get { return _editor; } }
		public EC_EXTENDContentModel Model { get { return _editor != null ? _editor.Model : null; } }

		public string Title { get; private set; }

		public abstract XmlContentModel<EC_EXTENDContentModel>.EntryBase PageRootEntry { get; }

		public EC_EXTENDGuidedEditor_PageModel_Base(EC_EXTENDGuidedEditorControl editor, string title) {
			_editor = editor;
			this.Title = title;
		}
	}
}
