/*
 * Flags a recipe entry that is missing a value or path as a compatibility issue that can be
 * omitted. Resolving it removes the entry from its recipe. The build entry is an error placed on
 * that entry's line in the recipe file, at the column given to the constructor.
 */
using System;
using System.Collections.Generic;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class CI_EmptyRecipeEntry : CompatibilityIssue
    {
        private IECContainer _task;
        private IECObjectRecipe _recipe;
        private RecipeEntry _entry;
        private int _columnIndex;

        public CI_EmptyRecipeEntry(IECContainer project, IECObjectRecipe recipe, RecipeEntry entry, int columnIndex)
        {
            // The container passed in as project is stored here. The build entry attaches to it,
            // not to the container later passed to CreateBuildEntry.
            _task = project;
            _recipe = recipe;
            _entry = entry;
            _columnIndex = columnIndex;
        }

        #region ICompatilityIssue
        public override bool CanBeOmitted
        {
            get { return true; }
        }

        public override void Resolve()
        {
            _recipe.Entries.Remove(_entry);
        }

        public override string Description => string.Format(Localizable.StrRecipeEntry_0_1_IsMissingAValueOrPath, _recipe.ShortFileName, _entry.FormatLine());

        public override string ResolveAction => Localizable.StrRecipeEntryWillBeRemoved;

        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            return new BuildEntry(CompileCheckEntryType.Error,
                                  Description,
                                  _recipe.ShortFileName,
                                  1 + _recipe.Entries.IndexOf(_entry),
                                  1,
                                  _columnIndex,
                                  _task)
            { ElementTarget = CodeElement.Target.Recipe };
        }

        

        #endregion
    }
}
