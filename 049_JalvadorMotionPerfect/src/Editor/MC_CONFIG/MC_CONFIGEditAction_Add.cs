#region Using Directives
using System;
using System.Linq;
using System.ComponentModel;

using Jalvador.SharedLibrary;
#endregion

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
	/// <summary>
	/// Represents a MCCONFIGEditor action for adding a MCCONFIG parameter.
	/// </summary>
	internal class MC_CONFIGEditAction_Add : IUndoableAction<IMCConfigParameterEditor>
	{
        /*
		=======================================================================
		== Private data
		======================================================================= 
		*/
        private IMCConfigParameter _parameter;

        /*
		=======================================================================
		== Constructor
		======================================================================= 
		*/
        /// <summary>
        /// Constructor for <see cref="MC_CONFIGEditAction_Add"/>
        /// </summary>
        /// <param name="added">The MCCONFIG-parameter that will be added</param>
        public MC_CONFIGEditAction_Add(IMCConfigParameter added)
		{
		  // A clone is kept so later edits to the live parameter don't alter what undo and redo
		  // restore.
		  _parameter = added.Clone();
		}

		/*
		=======================================================================
		== Methods
		======================================================================= 
		*/
		/// <summary>
		/// Undoes this action and is meant to return controls to their 'before' state.
		/// </summary>
		/// <returns><c>true</c> if undo was successful.</returns>
		public virtual bool Undo(IMCConfigParameterEditor context)
		{
			// The parameter is looked up again by name and modifier text, because the live
			// instance may have been replaced since the action was made.
			var knownParam = context.FindParameter(_parameter.Name, _parameter.Modifier?.ToString());
			if(knownParam != null)
			{
				context.ReleaseParameter(knownParam);
			}

			return true;
		}

		/// <summary>
		/// Performs this action and is meant to apply state to controls in accordance with the action.
		/// </summary>
		/// <returns><c>true</c> if action was successfully executed</returns>
		public virtual bool Do(IMCConfigParameterEditor context)
		{
            if (_parameter.IsCommentSection)
            {
                // Comment sections are re-added by parsing their text, which assigns them a fresh
                // section number.
                var addedParams = context.AddParameters(_parameter.ToString());

                // Now, attempt to backfill the parameter we added to get the 'isCompleted' like the original
                if (addedParams != null && addedParams.Count() == 1)
                    _parameter = addedParams.First();
            }
            else
            {
                // Requests a MCCONFIGParameter for the given axis / name / modifier / value / comment. The parameter
                // takes one from the unused parametersToEdit-set if one is available that mathes these parameters, but if there is none
                // then it will create a temporary parameter to be used and then removed upon undo.
                var addedParam = context.RequestParameter(_parameter.Name, _parameter.Modifier?.ToString());
                if (addedParam != null)
                {
                    // The value is set before the comment, so each one raises its own change
                    // notification.
                    addedParam.Value = _parameter.Value;
                    addedParam.Comment = _parameter.Comment;
                }
            }

            return true;
		}
	}
}
