using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.SharedLibrary.UI.MCSource
{
    public partial class MCSourceDictionary
        : ResourceDictionary
    {
        #region Constructor(s)

        public MCSourceDictionary()
        {
            InitializeComponent();
        }
        #endregion

        #region Events

        #region Event handling of a ProgramVariable context menu

        private void ProgramVariableMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ProgramVariableContextMenu_Closed(object sender, RoutedEventArgs e)
        {
        }

        private void OnProgramVariable_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ProgramVariableContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Event handling of a ProgramName context menu

        private void ProgramNameContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion Event handling of a ProgramName context menu

        #region Event handling of a PLC context menu

        private void ProcessIdContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion Event handling of a PLC context menu
        /// <summary>
        /// OnBitNumber_MenuItemClicked is executed when a user clicks on a bit number menu item.
        /// </summary>
        /// <remarks>
        /// The sender here is the MenuItem which represents the clicked bit number.
        /// From the data-context of the chosen bit number we get the bit number index.
        /// The MenuItem has its DataContext set to the bit number index value, because I can not bind the PathBinding to single chars.
        /// <para />
        /// Via "FindVisualParent" we can access the data-context (of type: IBitNumber) of the parent ContextMenu which holds the programVariable instance.
        /// This is the main datacontext so we can access the BitNumber at any time. But because it might be null
        /// we check the result and if it is null we just do nothing.
        /// <para />
        /// Then we select the BitNumber via the ProgramVariable settings.
        /// </remarks>
        private void OnBitNumber_MenuItemClicked(object sender, RoutedEventArgs e)
        {
            //get the index from the sender datacontext
            int bitNumberIndex = UIExtensions.GetDataContext<int>(sender);

            //get the main dataconext as ProgramVariable instance
            IBitNumber prgVar = UIExtensions.GetDataContext<IBitNumber>(UIExtensions.FindVisualParent<ContextMenu>(sender as DependencyObject, int.MaxValue));

            // The parent ContextMenu's data context may not be an IBitNumber, in which case the
            // click changes nothing.
            if (prgVar != null)
                prgVar.BitNumber = bitNumberIndex;
        }

        /// <summary>
        /// OnBitSelectMenu_PreviewKeyDown is executed when a key is pressed while the bit select context menu is open.
        /// </summary>
        /// <remarks>
        /// A key starting at "0" selects the bit number given by its distance to "0", up to the maximum bit index.
        /// The Delete key removes the bit number.
        /// <para />
        /// Once a bit number was set or removed, the ContextMenu is closed.
        /// </remarks>
        private void OnBitSelectMenu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Unlike the click handler, the key handler reads the data context straight from the
            // sender, the ContextMenu itself.
            IBitNumber prgVar = UIExtensions.GetDataContext<IBitNumber>(sender);

            bool handled = false;

            if (prgVar != null)
            {
                // Any key whose enum value lies at or above Key.D0 gets here, not just digit keys,
                // so the number is the key's distance from D0 and MaxBitIndex is the only upper
                // bound.
                if (e.Key >= Key.D0)
                {
                    int number = e.Key - Key.D0;
                    // MaxBitIndex is uint, so number is widened to a wider signed type for the
                    // compare; a key D0 + 32 or beyond gives 32 or more and is ignored.
                    if (number <= MaxBitIndex)
                    {
                        prgVar.BitNumber = number;
                        handled = true;
                    }
                }
                else if (e.Key == Key.Delete)
                {
                    // -1 is the value written for "no bit number" when Delete is pressed.
                    prgVar.BitNumber = -1;
                    handled = true;
                }
            }

            // The menu stays open for keys that set nothing, and also whenever the data context is
            // not an IBitNumber.
            if (handled)
                (sender as ContextMenu).IsOpen = false;
        }

        /// <summary>
        /// OnProggramName_Click is executed when the programName is selected.
        /// </summary>
        private void OnProgramName_Click(object sender, RoutedEventArgs e)
        {

        }
        #region Arrays

        /// <summary>
        /// Nothing in these handlers reads this array.
        /// </summary>
        public static int[] s_BitIndices;

        #endregion



        /// <summary>
        /// Максимальный допустимый номер бита
        /// </summary>
        private const uint MaxBitIndex = 31;

        /// <summary>
        /// Зарезервированный экземпляр ресурсного словаря
        /// </summary>
        [ThreadStatic]
        public static readonly MCSourceDictionary Instance = new MCSourceDictionary();

        #endregion
    }
}
