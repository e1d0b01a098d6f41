/*
 * Flags a recipe entry whose symbol path is invalid, as a compatibility issue that can be omitted.
 * Resolving it deletes the entry from the recipe. Its build entry is an error on the entry's line
 * in the recipe file.
 */
using System;
using System.Collections.Generic;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class CI_InvalidRecipeEntry : CompatibilityIssue
    {
        private IECContainer _task;
        private IECObjectRecipe _recipe;
        private RecipeEntry _entry;

        public CI_InvalidRecipeEntry(IECContainer project, IECObjectRecipe recipe, RecipeEntry entry)
        {
            // The container given as project is the one the build entry is attached to.
            _task = project;
            _recipe = recipe;
            _entry = entry;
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

        public override string Description => string.Format(Localizable.StrRecipeEntry_0_1_HasInvalidSymbolPath, _recipe.ShortFileName, _entry.FormatLine());

        public override string ResolveAction => Localizable.StrRecipeEntryWillBeRemoved;

        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            return new BuildEntry(CompileCheckEntryType.Error,
                                  Description,
                                  _recipe.ShortFileName,
                                  1 + _recipe.Entries.IndexOf(_entry),
                                  1,
                                  0,
                                  _task)
            { ElementTarget = CodeElement.Target.Recipe };
        }

        #endregion
    }
}
