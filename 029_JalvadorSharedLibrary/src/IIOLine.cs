using System.ComponentModel;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interface representing a IO line
    /// </summary>
    public interface IIOLine : INotifyPropertyChanged
    {

        /// <summary>
        /// Index of a line
        /// </summary>
        int Index { get; }


        /// <summary>
        /// Bank of a line
        /// </summary>
        Jalvador.CommunicationsLibrary.IOSPACE.Bank Bank { get; }

        /// <summary>
        /// Friendly name of a line
        /// </summary>
        string FriendlyName { get; set; }

        /// <summary>
        /// Name or an index on which to write the line's value with the strac
        /// </summary>
        string NameOrIndex { get; }
    }
}
