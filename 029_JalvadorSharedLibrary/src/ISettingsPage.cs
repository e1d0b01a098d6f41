using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A page in the settings tree; TreePath gives its place in the tree.
    /// </summary>
    public interface ISettingsPage : IHelp
    {
        string TreePath
        {
            get;
        }

        void SaveValues();
        void ReloadValues();
        /// <summary>
        /// ReloadValues discards unsaved edits, while ResetValues goes back to defaults.
        /// </summary>
        void ResetValues();
        void OnSettingsClosed();

        /// <summary>
        /// Application needs a restart for changed to take affect.
        /// </summary>
        bool NeedsRestart
        {
            get;
        }

        void OnPageActivate();
    }
}
