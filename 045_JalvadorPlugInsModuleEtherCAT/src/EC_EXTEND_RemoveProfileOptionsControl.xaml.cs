/*
 * Dialog content with two choices: removing only the profile or removing everything. Either button
 * records the choice in RemoveAll and sets the owning task dialog's result to true.
 */
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;

namespace Jalvador.PlugIns.ModuleEtherCAT {
	/// <summary>
	/// Interaction logic for EC_EXTEND_RemoveProfileOptionsControl.xaml
	/// </summary>
	public partial class EC_EXTEND_RemoveProfileOptionsControl : UserControl {
		public bool RemoveAll { get; private set; }
		public EC_EXTEND_RemoveProfileOptionsControl(TaskDialogWindow tdw) {
			this.InitializeComponent();

			this.__tdcbRemoveProfileOnly.Click += (o, e) => {
				this.RemoveAll = false;
				tdw.DialogResult = true;
			};

			this.__tdcbRemoveAll.Click += (o, e) => {
				this.RemoveAll = true;
				tdw.DialogResult = true;
			};
		}
	}
}
