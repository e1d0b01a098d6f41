/*
 * One config parameter with a name, an optional modifier, a comment and a value, raising changing
 * and changed notifications. IsComplete checks it with a supplied validator. IsCommentSection
 * marks entries that are comment sections.
 */
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public interface IMCConfigParameter : INotifyPropertyChanged, INotifyPropertyChanging
    {
        string Name { get; }
        IMCConfigModifier Modifier { get; set; }
        string Comment { get; set; }
        string Value { get; set; }
        bool IsComplete(IMCConfigParameterValidator validator);
        IMCConfigParameter Clone();
        bool IsCommentSection { get; }
    }
}
