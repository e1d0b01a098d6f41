/*
 * Builds a page by adding the given child builders to the inherited _builders list; all other
 * behavior comes from UIBuilderBase.
 */
using System.Collections.Generic;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal class PageBuilder : UIBuilderBase
    {
        public PageBuilder(UIBuilderContext context, IEnumerable<IUIBuilder> builders)
            : base(context)
        {
            _builders.AddRange(builders);
        }
    }
}
