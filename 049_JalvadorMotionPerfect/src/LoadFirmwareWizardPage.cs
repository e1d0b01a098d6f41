/*
 * Base class for the firmware-load wizard pages, which share a LoadFirmwareContext. Connection,
 * Controller and ReconnectHelper are forwarded from that context, so they throw
 * NullReferenceException until Context is set. Resetting a page disconnects any live connection on
 * a worker thread.
 */
using System;
using System.Windows;

namespace Jalvador.MotionPerfect
{
	public class LoadFirmwareWizardPage : SharedLibrary.WizardPageBase
	{
		public const int NewAllTimeoutMS = 5000;
		public const int StoreTimeoutMS = 120000;
		
		private LoadFirmwareContext _context;

		public override string HelpKeyword
        {
			get
            {
				return "MotionPerfect/Load_System_Firmware";
			}
        }

        public override bool SupportsHelp
        {
			get
            {
				return true;
			}
        }

		/// <summary>
		/// Raises a change notification so that XAML bindings on derived pages re-read
		/// context-backed values.
		/// </summary>
		public LoadFirmwareContext Context
        {
			set
			{
				_context = value;
				NotifyPropertyChanged("Context");
			}
			get
			{
				return _context;
			}
		}

		public ControllerConnection Connection => _context.Connection;

		public Controller Controller => _context.Controller;

		public ReconnectHelper ReconnectHelper => _context.ReconnectHelper;


		protected LoadFirmwareWizardPage(string title, string description, SharedLibrary.WizardDialog dlg) : base(title, description, dlg)
		{
			// Only this constructor makes the page its own binding source. The parameterless one
			// leaves DataContext unchanged.
			DataContext = this;
			PromptText = DefaultPromptText;
        }

		public LoadFirmwareWizardPage()
        {
			PromptText = DefaultPromptText;
        }

		public override void OnResetPage()
		{
			base.OnResetPage();
			if (Connection.IsConnected)
			{
				try
				{
					// The disconnect runs with a 500 ms limit, and any exception is swallowed so a
					// reset never fails.
					SharedLibrary.CancelableOperation.ExecuteInThread((CommunicationsLibrary.SimpleCommunicationsContext oc) =>
					{
						Connection.Disconnect();
					}, new CommunicationsLibrary.SimpleCommunicationsContext(), 500);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
