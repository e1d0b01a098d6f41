#region Using Directives
using System.ComponentModel;

using Jalvador.SharedLibrary;
#endregion

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
	/// <summary>
	/// Represents a MCCONFIGEditor action for modifying a MCCONFIG parameter.
	/// </summary>
	internal class MC_CONFIGEditAction_Modify : IUndoableAction<IMCConfigParameterEditor>
	{
        /*
		=======================================================================
		== Private data
		======================================================================= 
		*/
        private string _comment;
        private string _value;

        private IMCConfigParameter _parameter;

        /*
		=======================================================================
		== Constructor
		======================================================================= 
		*/
        /// <summary>
        /// Constructor for <see cref="MC_CONFIGEditAction_Modify"/>
        /// </summary>
        /// <param name="modified">The MCCONFIG-parameter that was modified</param>
        public MC_CONFIGEditAction_Modify(IMCConfigParameter modified)
		{
            _parameter = modified;

            // The values captured here are the state that the first undo restores.
            _comment = _parameter.Comment;
			_value = _parameter.Value;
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
			var knownParam = context.FindParameter(_parameter.Name, _parameter.Modifier?.ToString());
			if(knownParam != null)
			{
				var temp = knownParam.Comment;
				var tempValue = knownParam.Value;

                knownParam.Value = _value;
				knownParam.Comment = _comment;

				// The displaced values are kept, so the next call swaps them back; undo and redo
				// are therefore the same swap.
				_comment = temp;
				_value = tempValue;
			}

			return true;
		}

		/// <summary>
		/// Performs this action and is meant to apply state to controls in accordance with the action.
		/// </summary>
		/// <returns><c>true</c> if action was successfully executed</returns>
		public virtual bool Do(IMCConfigParameterEditor context)
		{
			// Redo simply swaps again; calls must alternate with undo, or the stored values fall
			// out of step.
			return Undo(context);
		}
	}
}
