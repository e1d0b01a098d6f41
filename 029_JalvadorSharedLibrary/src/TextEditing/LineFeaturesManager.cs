using ICSharpCode.AvalonEdit.Document;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Jalvador.SharedLibrary.TextEditing
{
	/// <summary>
	/// Keeps compile error and warning decorations and tooltip annotations in step with the editor.
	/// Errors take precedence: a warning is not drawn on a line that has an error.
	/// </summary>
	public class LineFeaturesManager : IDisposable
	{
		#region Inner types

		/// <summary>
		/// Pairs a build entry with the anchor that follows its line through edits, and with the
		/// annotation shown for it.
		/// </summary>
		private class ProgramBuildEntryEditorInfo : IDisposable
		{
			public ProgramBuildEntryEditorInfo(ProgramBuildResultEntry programBuildEntry, TextAnchor anchor, EditorProgramErrorMessage editorErrorMessage)
			{
				this.BuildEntry = programBuildEntry;
				this.Anchor = anchor;
				this.EditorErrorMessage = editorErrorMessage;
			}

			public ProgramBuildResultEntry BuildEntry { get; private set; }
			public TextAnchor Anchor { get; private set; }
			public EditorProgramErrorMessage EditorErrorMessage { get; private set; }

			public void Dispose()
			{
				this.BuildEntry = null;
				this.Anchor = null;
				this.EditorErrorMessage = null;
			}
		}

		#endregion

		#region Variables and Properties

		private bool _displayWarnings = true;
		private readonly List<ProgramBuildEntryEditorInfo> _programErrors = new List<ProgramBuildEntryEditorInfo>();
		private readonly List<ProgramBuildEntryEditorInfo> _programWarnings = new List<ProgramBuildEntryEditorInfo>();
		private TextEditorBase _editor;
		private LineFeatureContainer _lineFeatures;

		#endregion

		#region Constructor

		public LineFeaturesManager(TextEditorBase editor, LineFeatureContainer lineFeatureContainer)
		{
			_editor = editor;
			_lineFeatures = lineFeatureContainer;
			// Warning visibility is tracked only when the editor implements
			// IProgramEditorErrorPresenter. Otherwise warnings stay on and no handler is hooked.
			var presentor = _editor as IProgramEditorErrorPresenter;
			if (presentor != null)
			{
				_displayWarnings = presentor.DisplayWarnings;
				_editor.PropertyChanged += Editor_PropertyChanged;
			}
		}

		private void Editor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(IProgramEditorErrorPresenter.DisplayWarnings))
			{
				// A sender that is not a presenter falls back to showing warnings.
				_displayWarnings = (sender as IProgramEditorErrorPresenter)?.DisplayWarnings ?? true;
				if (_displayWarnings)
				{
					// Only warnings are redrawn here; error decorations are left as they are.
					UpdateDecorationsAndAnnotations(false, true);
				}
				else
				{
					//Remove the warning displays
					RemoveProgramWarnigsFromEditor();
				}
			}
		}

		#endregion

		#region Build Management

		public void SetCompilerErrors(IEnumerable<ProgramError> errors, Func<EditorProgramErrorMessage> errorMsgBuilder)
		{
			if (_programErrors.Any())
			{
				ClearProgramErrors(); // Clear any previous entries
			}
			if (errors != null && errors.Any())
			{
				BuildEntries(errors, errorMsgBuilder, this.ClearProgramErrors, _programErrors);
			}
			// Passing true for errors also forces the warnings to be redrawn.
			UpdateDecorationsAndAnnotations(true, true);

			// Must run after the annotations are added, because SetLineVisible reads the line that
			// AddTipAnnotation stores in the message.
			SetLineVisible(_programErrors.FirstOrDefault());
		}

		private void ClearProgramErrors()
		{
			_lineFeatures.RemoveAllDecorations(LineDecorationIndex.CompileError);
			ClearAnnotations(_programErrors);
			_programErrors.ForEach((item) =>
			{
				// The message line is reset to -1 before the entry drops its references.
				item.EditorErrorMessage.Line = -1;
				item.Dispose();
			});
			_programErrors.Clear();
		}

		public void SetCompilerWarnings(IEnumerable<ProgramWarning> warnings, Func<EditorProgramErrorMessage> errorMsgBuilder)
		{
			if (_programWarnings.Any())
			{
				ClearProgramWarnings(); // Clear any previous entries
			}
			if (warnings != null && warnings.Any())
			{
				BuildEntries(warnings, errorMsgBuilder, this.ClearProgramWarnings, _programWarnings);
			}
			// Errors are not touched here, so existing error decorations keep precedence.
			UpdateDecorationsAndAnnotations(false, true);

			//	Only set visible of the warning if no errors set.
			if (_programErrors.Count == 0)
			{
				SetLineVisible(_programWarnings.FirstOrDefault());
			}
		}

		private void ClearProgramWarnings()
		{
			RemoveProgramWarnigsFromEditor();
			_programWarnings.ForEach((item) =>
			{
				item.EditorErrorMessage.Line = -1;
				item.Dispose();
			});
			_programWarnings.Clear();
		}

		private void RemoveProgramWarnigsFromEditor()
		{
			_lineFeatures.RemoveAllDecorations(LineDecorationIndex.CompileWarning);
			ClearAnnotations(_programWarnings);
		}

		/// <summary>
		/// Sets the list of ProgramBuidEntryEditorInfo objects, editorInfos, as basic information from the editor about where the entry sits( the text marker)
		/// and where the entry wants to be displayed.
		/// The actual markers and annotations are yet to be drawn.
		/// </summary>
		private void BuildEntries(IEnumerable<ProgramBuildResultEntry> entries, Func<EditorProgramErrorMessage> errorMsgBuilder, Action noEtriesAction, IList<ProgramBuildEntryEditorInfo> editorInfos)
		{
			foreach (var entry in entries)
			{
				int line = entry.Line + 1;
				if (line < 1 || line > _editor.Document.LineCount)
				{
					continue;
				}
				// Add error text marker
				var errorTextMarker = _editor.Document.CreateAnchor(_editor.Document.GetLineByNumber(line).Offset);
				errorTextMarker.MovementType = AnchorMovementType.BeforeInsertion; // So it moves to beginning of the line text
				// The anchor is deleted together with its line text instead of surviving at the
				// deletion point.
				errorTextMarker.SurviveDeletion = false;
				errorTextMarker.Deleted += (s, a) =>
				{
					var txtMarker = s as TextAnchor;
					var info = editorInfos.FirstOrDefault(item => item.Anchor == txtMarker);
				};

				// errorMsgBuilder is called once per entry, so every entry gets its own message
				// object.
				editorInfos.Add(new ProgramBuildEntryEditorInfo(entry, errorTextMarker, errorMsgBuilder()));
			}
		}

		private void UpdateDecorationsAndAnnotations(bool errors, bool warnings)
		{
			if (errors)
			{
				//Even if only the errors are chnaged we warning decorations need to be redrawn so pass true to do this regardless.
				//This is because decorations are drawn line by line so if we draw warnings and then errors for example error decoration will overwrite warning.
				//A better solution would be to draw them all on the same pass but maybe this one later.
				warnings = true;
				foreach (var item in _programErrors)
				{
					_lineFeatures.SetDecoration(item.BuildEntry.Line, LineDecorationIndex.CompileError, item.Anchor, false);
					AddTipAnnotation(item);
				}
			}

			if (_displayWarnings)
			{
				if (warnings)
				{
					//We draw warnings only on lines that have no error set in _programErrors
					foreach (var item in _programWarnings)
					{
						// Checks every error for each warning, so the cost grows with errors times
						// warnings.
						if (!_programErrors.Any(e => e.BuildEntry.Line == item.BuildEntry.Line))
						{
							_lineFeatures.SetDecoration(item.BuildEntry.Line, LineDecorationIndex.CompileWarning, item.Anchor, false);
							AddTipAnnotation(item);
						}
					}
				}
			}
		}

		private void AddTipAnnotation(ProgramBuildEntryEditorInfo info)
		{
			// The message shows the one-based line, while the annotation below uses the zero-based
			// line.
			info.EditorErrorMessage.SetFrom(info.BuildEntry.Text, info.BuildEntry.Line + 1);

			int line = info.BuildEntry.Line;
			int lineCount = _editor.Document.LineCount;

			if (line < 0)
			{
				line = 0;
			}
			if (line >= lineCount)
			{
				line = lineCount - 1;
			}

			//	We don't want the messages to be removed after text change,Nice to have it back after the editor.TextChanged event reset the LineDecoratorContainer.
			_editor.Annotations.AddAnnotation(line, 0, info.EditorErrorMessage,
				AnnotationLayer.AnnotationBehaviour.HideOnCaretChange | AnnotationLayer.AnnotationBehaviour.HideOnLostFocus |
				AnnotationLayer.AnnotationBehaviour.ReviveOnTooltipEvent | AnnotationLayer.AnnotationBehaviour.HideButDontRemove | AnnotationLayer.AnnotationBehaviour.AutoYPosition);
		}

		private void ClearAnnotations(IEnumerable<ProgramBuildEntryEditorInfo> infos)
		{
			foreach (var item in infos)
			{
				_editor.Annotations.RemoveAnnotation(item.EditorErrorMessage);
			}
		}

		private void SetLineVisible(ProgramBuildEntryEditorInfo info)
		{
			if (info == null)
			{
				return;
			}

			// This is the one-based line set by AddTipAnnotation.
			_editor.ScrollToLine(info.EditorErrorMessage.Line);
			_editor.TextArea.Caret.Line = info.EditorErrorMessage.Line;

			//set visible after the scroll event so it does not disappear a couple of ms later
			info.EditorErrorMessage.Visibility = Visibility.Visible;
		}

		#endregion

		public void Dispose()
		{
			// Clear both lists while _editor and _lineFeatures are still set, because the clear
			// methods use them.
			ClearProgramErrors();
			ClearProgramWarnings();
			if (_editor != null)
			{
				_editor.PropertyChanged -= Editor_PropertyChanged;
				_editor = null;
			}
			_lineFeatures = null;
		}
	}
}
