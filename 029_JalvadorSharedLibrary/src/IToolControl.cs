/*
 * Declares a tool's control: its owning tool, help, and the element focused by default.
 */
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IToolControl : IHelp
    {
        ITool Tool
        {
            get;
        }

        IInputElement DefaultFocusedElement
        {
            get;
        }
    }
}
