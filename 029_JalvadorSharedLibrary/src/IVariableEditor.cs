/*
 * Declares a disposable editor for variables that creates them by name and type or from stored
 * data at a position, finds, updates, renames and deletes them, and changes each property
 * separately, every Change call returning a bool.
 */
using System;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
	public interface IVariableEditor : IDisposable
	{
		Variable CreateVariable(string name, string dataType);
		Variable CreateVariable(baseVariable_t data, int position);

		int GetVariablePosition(Variable variable);

		Variable FindVariableByName(string name);

		void UpdateVariable(string name, baseVariable_t data);

		void DeleteVariable(string name);

		bool RenameVariable(Variable variable, string oldName, string newName = null);
		/// <summary>
		/// This overload works on the variable object and returns a Variable, unlike the by-name
		/// overload that returns nothing.
		/// </summary>
		Variable DeleteVariable(Variable variable);

		bool ChangeType(Variable variable, string newType, string newSize);

		bool ChangeDimensions(Variable variable, string newDimensions);

		bool ChangeAttribute(IGlobalItemWithTypeAndDimensionsAndAttribute variable);

		bool ChangeInitialValue(Variable variable, string newValue);

		bool ChangeCommentVariable(IGlobalItem variable, string newComment);

		bool ChangeBinding(Variable variable, VariableBinding newBinding);

		bool ChangeRetain(Variable variable, bool newValue);

		bool ChangeUnifiedAPIAccess(Variable variable, apiaccess_t newValue);

		void ImportExecuted();
	}
}
