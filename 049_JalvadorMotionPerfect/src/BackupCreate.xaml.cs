using System.Windows.Controls;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Content of the "create backup" question: the name the backup gets (empty for the standard
	/// user-backup label).
	/// </summary>
	public partial class BackupCreate : UserControl
	{
		public BackupCreate()
		{
			InitializeComponent();
		}
	}
}
