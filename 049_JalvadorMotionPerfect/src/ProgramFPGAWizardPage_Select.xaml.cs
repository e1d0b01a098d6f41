/*
 * A wizard page that lists the FPGA images available on the controller and preselects one of them.
 * After a reset, the first activation queues FillVersions on the dispatcher. FillVersions drops
 * the shared connection, makes sure the controller is connected, enumerates the images, and picks
 * the highest version that matches the controller's current program. It writes both the list and
 * the pick into the shared ProgramFPGAContext. Errors are reported, and the page still counts as
 * filled, so it does not refill until the next reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for ProgramFPGAWizardPage_Select.xaml
	/// </summary>
	public partial class ProgramFPGAWizardPage_Select : WizardPageBase
	{
		public ProgramFPGAContext Context { get { return Wizard.DataContext as ProgramFPGAContext; } }

        /// <summary>
        /// These hold the program and version decoded from the controller's FPGA version, which
        /// FPGAVersion shows.
        /// </summary>
        private int _fpgaProgram;
        private int _fpgaVersion;
		/// <summary>
		/// Cleared by OnResetPage and set at the end of FillVersions, so enumeration runs once per
		/// reset.
		/// </summary>
		private bool _versionsFilled;

		public ProgramFPGAWizardPage_Select(WizardDialog dlg):
			base(StringTable.StrSelect, StringTable.StrSelectFPGADescription, dlg)
		{
			DataContext = this;
			InitializeComponent();
		}

		public ProgramFPGAWizardPage_Select()
		{
			DataContext = this;
			InitializeComponent();
		}

		public override void OnResetPage()
		{
			base.OnResetPage();
			_versionsFilled = false;
		}

		public override void OnActivatePage()
		{
			base.OnActivatePage();

			if (!_versionsFilled)
				Dispatcher.BeginInvoke(new Action(FillVersions));
		}

		void FillVersions()
		{
			// Clearing first means a failed enumeration leaves no stale list or selection behind.
			Context.Versions = null;
			Context.SelectedImage = null;

			var c = Context.Controller;
			var connection = Context.Connection;
			try
			{

            if (connection.IsConnected)
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) => connection.Disconnect(), new SimpleCommunicationsContext(), 500);

                if (!c.IsConnected)
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) => { c.IsConnected = true; }, new SimpleCommunicationsContext(), 500);

				IEnumerable<FPGA_PROGRAM.FPGAImage_t> images = null;

				CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>((oc) => FPGA_PROGRAM.ExecuteEnumImages(c.CommandQueue, out images, oc), new SimpleCommunicationsContext(), 500);

			FPGA_PROGRAM.FPGAImage_t selected = null;

            if(images != null)
			{
				// The low byte is the version and the next seven bits are the program. For
				// example, 0x0312 gives version 0x12 (18) and program 3.
				int iver = ProgramFPGAWizard.ControllerFPGAVersion(c);
				int ver = (iver & 0xff);
				int para = (iver >> 8) & 0x7f;

				_fpgaProgram = para;
				_fpgaVersion = ver;

				// Only images with the same program are compared. A strictly greater Version
				// replaces the current pick, so on a tie the first one wins.
				foreach (var img in images)
				{
					if (img.Program == para)
					{
						if (selected == null || img.Version > selected.Version)
							selected = img;
					}
				}

				// If no image matches the program, the first image is used, or null when the list
				// is empty.
				if (selected == null)
					selected = images.FirstOrDefault();
			}
			Context.Versions = images;
			Context.SelectedImage = selected;
			}
            catch (Exception ex)
			{
				MPErrorReport.ReportError(Wizard, StringTable.TitleProgramFPGA, ex);
			}
			// This is set even after an exception, so a failed page is not refilled on
			// reactivation.
			_versionsFilled = true;
			// The notification refreshes bindings to FPGAVersion, which reads 0 for both values
			// until a fill has decoded them.
			NotifyPropertyChanged("FPGAVersion");
		}

		public string FPGAVersion { get { return String.Format(StringTable.StrFPGAVariantFormatShort, _fpgaProgram, _fpgaVersion); } }
	}
}
