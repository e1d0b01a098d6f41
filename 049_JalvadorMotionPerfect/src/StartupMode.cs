namespace Jalvador.MotionPerfect
{
	// The number is the order displayed in the combobox
	public enum StartupMode
	{
		// The first three are in the User.config file
		LastUsed = 0,
		/// <summary>
		/// Values give the combobox order and are stored in config files, so renumbering breaks
		/// saved settings.
		/// </summary>
		Disconnected = 1,
		ConnDirect = 2,
		// These are only defined in Sys.config
		// This one is accessed using symbolic ids in TopFrame.xaml, so don't move it
		ConnTool = 3,
		// This one accessed using symbolic ids in ConnectionSync.cs, so don't move it
		ConnSync = 4,
		// This one accessed using symbolic ids in MainWindow.xaml.cs, so don't move it
		Prompt = 5
	}

	// The number is the order displayed in the combobox
	public enum TempFileRefreshOptions
	{
		// Ask the user to choose
		AlwaysAsk = 0,
		// Save the images (necessary on a per machine basis)
		AlwaysReload = 1,
		// Delete the images without asking (not wise on a per machine basis)
		NeverAsk = 2
	}

	public enum UpdateSpeed
	{
		/// <summary>
		/// Stored as numbers, so values must stay stable.
		/// </summary>
		High = 0, Normal = 1
	}

}
