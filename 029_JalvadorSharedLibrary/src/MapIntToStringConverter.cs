using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    ///<summary>
    ///Maps between int and string, e.g. unit types and their short-codes
    ///</summary>
    public class MapIntToStringConverter : MapConverter2Way<int, string>
    {
    }
}
