namespace Jalvador.PlugIns.HMIDesigner
{
	using System;
	using System.Collections.Generic;
	using System.Drawing.Design;
	using System.Windows;
	using Jalvador.BaseLib;
	using Jalvador.HMIComponents;
	using Jalvador.HMIComponents.Editor;
	using Jalvador.SharedLibrary;
	using Jalvador.TGDLib;

	/// <summary>An interface to a validation context which can serve additional HMI editor information which otherwise would not be available.</summary>
	public interface IValidatorInEditorContext : IValidatorContext
	{
		/// <summary>Gets the page editor of this context.</summary>
		PageEditor PageEditor
		{
			get;
		}

		/// <summary>Gets the design of this context.</summary>
		DesignItem Design
		{
			get;
		}

		/// <summary>Gets the access point to private editor data structures.</summary>
		PrivateTGT PrivateTGT
		{
			get;
		}

		/// <summary>Gets the control names of all controls on the parent design host.</summary>
		IEnumerable<string> ControlNames
		{
			// Names of all controls on the parent design host, for checks such as whether a name
			// is already in use.
			get;
		}

		/// <summary>
		/// Returns the type settings of the editor, which have a source type designated (Microchart and the like).
		/// </summary>
		/// <param name="ignore">Types which should not be considered <paramref name="ignore" />.</param>
		/// <returns>A sequence of a type source names and their respective settings.</returns>
		IEnumerable<TypeUIInfo> GetMCSourceTypes(IList<Type> ignore);

		/// <summary>
		/// Retrieves the list of styles which can be used for a given content host.
		/// </summary>
		/// <param name="host">The content host (i.e. a hmi control) for which to retrieve the styles.</param>
		/// <returns>A sequence of tuples with the style (name) information and the applicable styles for each host.</returns>
		IEnumerable<Tuple<ContentHost, IEnumerable<INamed>>> GetApplicableStyles(ContentHost host);

		/// <summary>Test the given style name for use with the control in this context.</summary>
		/// <param name="forControl">The content host (control) to which the style name is provided.</param>
		/// <param name="styleName">Proposed style name.</param>
		/// <param name="exceptStyle">Style name to except (because content host is being edited).</param>
		/// <param name="errorMessage">General purpose localized error message.</param>
		/// <returns>Returns <c>true</c> if the name acceptable.</returns>
		bool IsValidStyleName(ContentHost forControl, string styleName, INamed exceptStyle, out string errorMessage);
	}
}
