/*
 * Declares a tool that lists its value presenters and lets callers read or switch the current one.
 */
using System.Collections.Generic;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IToolWithSelectablePresenter
    {
        IEnumerable<IToolValueConverter> ValuePresenters
        {
            get;
        }

        IToolValueConverter CurrentValuePresenter
        {
            get; set;
        }
    }
}
