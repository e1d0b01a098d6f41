/*
 * Keeps a BAS command template popup in step with the caret: each caret move takes the text from
 * the template's start offset to the end of that line, has the parser count parameters up to the
 * caret, and then either closes the popup or filters the command list by those parameters. The
 * static constructor merges this window's XAML resource dictionary into the application resources
 * once per type.
 */
using System.Windows;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace Jalvador.SharedLibrary
{
	public class CommandTemplateWindow_BAS : CommandTemplateWindow
	{
		static CommandTemplateWindow_BAS()
		{
			var	uri = new System.Uri("/JalvadorSharedLibrary;component/CodeCompletion/BAS/CommandTemplateWindow_BAS.xaml", System.UriKind.RelativeOrAbsolute);
			var	dict = (ResourceDictionary)Application.LoadComponent(uri);
			Application.Current.Resources.MergedDictionaries.Add(dict);
		}

		public	CommandTemplateWindow_BAS(TextArea textArea) : base(textArea) { }

		protected override void OnCaretPositionChanged()
		{
			RefreshSelectedParameter();
		}

		/// <summary> Selects a new parameter, based on the caret position. </summary>
		/// <returns> False if document does not exist anymore. </returns>
		public bool RefreshSelectedParameter()
		{
			int			offset	= base.TextArea.Caret.Offset;
			TextDocument doc	= base.TextArea.Document;

			if (doc != null)
			{
				_parameters.Clear();

				var endLine		= doc.GetLineByOffset(base.StartOffset);
				var lineText	= doc.GetText(base.StartOffset, endLine.EndOffset - base.StartOffset);
				int paramCount	= -1;

				// Caret position made relative to lineText, which begins at StartOffset.
				int offs		= offset - base.StartOffset;
				int idxStart;
				Parser_BAS.CountParameters(	lineText				,
											_commandList.CommandData.ParamDelimiter	,
											0						,
											lineText.Length			,
											offs					,
											out idxStart			,
											out paramCount			,
											_parameters				);

				// When the caret is outside brackets and the parser's start index lies from 0 up
				// to the caret, the popup closes if CloseAutomatically is set, and false is
				// returned.
				if (!Parser_BAS.IsInBrackets(lineText, 0, offs) && idxStart >= 0 && idxStart <= offs && CloseAutomatically)
				{
					PopStateOrClose();
					return false;
				}

				_commandList.SelectItemFiltering(_parameters, lineText, paramCount);
			}
			return true;
		}

		public override void RecalculateSelectedParameterIndex()
		{
			RefreshSelectedParameter();
		}
	} //CommandTemplateWindow_BAS
}
