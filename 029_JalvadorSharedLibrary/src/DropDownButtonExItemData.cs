/*
 * Holds the data for one drop-down entry: an id, an icon resource key, its content, a command and
 * its parameter, gesture text, a tooltip and a free tag.
 */
using System.Windows;
using System.Windows.Input;
namespace Jalvador.SharedLibrary
{
    public class DropDownButtonExItemData 
    {
        public object Id { get; set; }
        public ResourceKey IconKey { get; set; }
        public object Body { get ; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public string InputGestureText { get; set; }
        public string ToolTip { get; set; }
        public object Tag { get; set; }

    }
}
