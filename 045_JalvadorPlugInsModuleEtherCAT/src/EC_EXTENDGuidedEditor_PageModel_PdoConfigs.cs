/*
 * Page model titled with the PDO definitions string. Its root entry is the model root's
 * RxPdoConfigs, so reading it needs an editor that has a model.
 */
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT {
	public class EC_EXTENDGuidedEditor_PageModel_PdoConfigs : EC_EXTENDGuidedEditor_PageModel_Base {

		public EC_EXTENDGuidedEditor_PageModel_PdoConfigs(EC_EXTENDGuidedEditorControl editor)
			: base(editor, ModuleEtherCAT.Properties.Localizable.StrPDODefinitions) {
		}

		public override XmlContentModel<EC_EXTENDContentModel>.EntryBase PageRootEntry {
			get {
				return Model.Root.RxPdoConfigs;
			}
		}
	}
}
