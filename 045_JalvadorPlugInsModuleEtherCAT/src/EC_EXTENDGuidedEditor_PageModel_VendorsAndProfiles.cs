/*
 * Page model titled with the vendors and profiles string. Its root entry is the model root's
 * Profiles, so reading it needs an editor that has a model.
 */
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT {
	public class EC_EXTENDGuidedEditor_PageModel_VendorsAndProfiles : EC_EXTENDGuidedEditor_PageModel_Base {

		public EC_EXTENDGuidedEditor_PageModel_VendorsAndProfiles(EC_EXTENDGuidedEditorControl editor)
			: base(editor, ModuleEtherCAT.Properties.Localizable.StrVendorsAndProfiles) {
		}

		public override XmlContentModel<EC_EXTENDContentModel>.EntryBase PageRootEntry {
			get {
				return Model.Root.Profiles;
			}
		}
	}
}
