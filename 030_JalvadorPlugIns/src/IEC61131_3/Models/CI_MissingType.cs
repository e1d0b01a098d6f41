/*
 * Represents a compatibility issue for one variable whose type cannot be used. The issue cannot be
 * skipped. Resolving it turns the variable into a Boolean with no initial value, and it reports an
 * error build entry that points at the variable.
 */
using System;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
	public class CI_MissingType : CompatibilityIssue
	{
		public CI_MissingType(IECObjectVariable instance)
		{
			_instance = instance;
		}

		public override bool CanBeOmitted
		{
			get { return false; }
		}

		public override void Resolve()
		{
			// The note is formatted before the type is replaced, so it records the old type name.
			// Any non-blank existing comment is kept on the following line.
			_instance.Comment = string.Format(Localizable.CI_MissingType_Notes, _instance.VariableType) + (string.IsNullOrWhiteSpace(_instance.Comment) ? string.Empty : Environment.NewLine + _instance.Comment);
			_instance.VariableType = SystemDataTypes.Boolean.Name;
			_instance.InitialValue = string.Empty;
		}

		public override string Description
		{
			get { return string.Format(Localizable.CI_MissingType_Description, _instance.VariablePath, _instance.VariableType); }
		}

		public override string ResolveAction
		{
			get { return Localizable.CI_MissingType_Action; }
		}

		public override BuildEntry CreateBuildEntry(IECContainer project)
		{
			// The entry is located by the variable's group display name, or by the project name
			// when the group is null.
			BuildEntry result = new BuildEntry(CompileCheckEntryType.Error, Description, _instance != null && _instance.Group != null ? _instance.Group.DisplayNameForUI : project.DisplayName, -1, -1, -1, project);
			result.ElementTarget = (_instance != null ? CodeElement.Target.Variable : CodeElement.Target.Task);
			result.VariableName = _instance != null ? _instance.DisplayName : String.Empty;
			return result;
		}

		private IECObjectVariable _instance;
	}
}
