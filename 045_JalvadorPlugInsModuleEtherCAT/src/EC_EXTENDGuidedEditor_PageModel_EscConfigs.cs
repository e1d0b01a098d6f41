/*
 * Page model titled with the ESC configurations string. Its root entry is the model root's
 * EscConfigs, so reading it needs an editor that has a model.
 */
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT {
	public class EC_EXTENDGuidedEditor_PageModel_EscConfigs : EC_EXTENDGuidedEditor_PageModel_Base {

		public EC_EXTENDGuidedEditor_PageModel_EscConfigs(EC_EXTENDGuidedEditorControl editor)
			: base(editor, ModuleEtherCAT.Properties.Localizable.StrESCConfigurations) {
		}

		public override XmlContentModel<EC_EXTENDContentModel>.EntryBase PageRootEntry {
			get {
				return Model.Root.EscConfigs;
			}
		}
	}
}
