/*
 * Variable that also implements INewItemPlaceHolder, passing its GlobalDataManager and false to
 * the Variable constructor.
 */
using Jalvador.SharedLibrary.Global;
using System.Net.Sockets;
using System.Windows;

namespace Jalvador.SharedLibrary.Global
{
    public class VariableNewItemPlaceHolder : Variable, INewItemPlaceHolder
    {
        public VariableNewItemPlaceHolder(GlobalDataManager globalDataManager) : base(globalDataManager, false)
        {
        }
    }
}
