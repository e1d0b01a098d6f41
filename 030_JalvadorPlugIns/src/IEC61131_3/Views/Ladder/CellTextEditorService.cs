namespace Jalvador.PlugIns.IEC61131_3.Views.Ladder
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls.Primitives;
	using ICSharpCode.AvalonEdit.CodeCompletion;
	using ICSharpCode.AvalonEdit.Editing;
	using Jalvador.CustomControlsLib;
	using Jalvador.CustomControlsLib.ViewModels;
	using Jalvador.LadderEditorCore.Interfaces;
	using Jalvador.LadderEditorCore.Models;
	using Jalvador.PlugIns.IEC61131_3.Models;
	using Jalvador.PlugIns.IEC61131_3.Properties;
	using Jalvador.PlugIns.IEC61131_3.Views.ProgramEditors;
	using Jalvador.SharedLibrary;

	/// <summary>
	/// Implements a cell visitor which performs automatic completion of according to the cell.
	/// </summary>
	internal class CellTextEditorService : IElementVisitor<bool>
	{
		#region member attributes

		// The precise location to show the autocompletion window
		private Point _location;

		// an instance if the editor control to show the autocomplete on
		private JalvadorLadderEditor _editor;

		// indicates if the call is browsing a block type, when false block instance can also be changed.
		private bool _isBlockTypeSelection;

		#endregion

		#region ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="CellTextEditorService"/> class.
		/// </summary>
		/// <param name="editor">The control that is hosting the element cell.</param>
		/// <param name="location">The location to display the window.</param>
		/// <param name="isBlockTypeSelection">indicates if the call is browsing a block type, when false block instance can also be changed.</param>
		public CellTextEditorService(JalvadorLadderEditor editor, Point location, bool isBlockTypeSelection = false)
		{
			this._editor = editor;
			this._location = location;
			this._isBlockTypeSelection = isBlockTypeSelection;
		}

		#endregion

		#region Methods

		/// <summary>
		/// ST blocks get a free text popup for their code. Other blocks show a completion list of
		/// function types, or of instances filtered by the block type when an instance is being
		/// chosen.
		/// </summary>
		private void ShowBlockAutoComplete(Block block)
		{
			if (block.BlockType == Jalvador.LadderEditorCore.Models.BlockType.ST)
			{
				var valueModel = new ValueModel(block.STCode, typeof(string), true);
				// Removes the size limits so long ST code is not clipped in the popup.
				valueModel.StringAreaSettings.MaxWidth = valueModel.StringAreaSettings.MaxHeight = double.PositiveInfinity;

				Popup popup = new ValueEditorPopup(
					"ST",
					valueModel,
					(model) => { this._editor.InsertText((model as IRawValueModel).RawValue); },
					ValuePresenterMask.All,
					ValuePresenterMask.All);

				// The popup is placed relative to the editor, so the offsets are in editor
				// coordinates.
				popup.PlacementTarget = this._editor;
				popup.Placement = PlacementMode.Relative;
				popup.IsOpen = true;
				popup.HorizontalOffset = this._location.X;
				popup.VerticalOffset = this._location.Y;
			}
			else
			{
				if (block.BlockType == Jalvador.LadderEditorCore.Models.BlockType.Function || _isBlockTypeSelection)
				{
					this._editor.DisplayIntellisense(block.Type, IntellisenseComponents.FunctionBlocks, string.Empty, "Select Function", this._location);
				}
				else
				{
					this._editor.DisplayIntellisense(block.Instance, IntellisenseComponents.Variables, block.Type, "Select Function Block Instance", this._location);
				}
			}
		}

		private void ShowVariableAutoComplete(Cell cell)
		{
			this._editor.DisplayIntellisense(cell.Text, IntellisenseComponents.Variables, string.Empty, "Select Variable", this._location);
		}

		private void ShowJumpAutoComplete(Jump cell)
		{
			var list = this._editor.GetProgramLabels(cell.Owner);

			Popup popup = new ValueEditorPopup(
				Localizable.StrDeviceType,
				new ProgramLabelsValueModel(cell),
				ApplySlaveType,
				ValuePresenterMask.All,
				ValuePresenterMask.Input,
				null,
				null,
				list.ToList());

			popup.Placement = PlacementMode.Mouse;
			popup.IsOpen = true;
		}

		private void ApplySlaveType(IRawValueModel model)
		{
			ProgramLabelsValueModel m = model as ProgramLabelsValueModel;
			if (m != null)
			{
				m.ApplyValue();
			}
		}

		private void ShowVariableValue(Cell cell)
		{
			var symbol = cell.Text;
			this._editor.EditRuntimeValue(symbol, this._location);
		}
		#endregion

		#region IElementVisitor<bool>

		public bool VisitBlock(Block block)
		{
			if (this._editor.IsEnabled)
			{
				this.ShowBlockAutoComplete(block);
				// Refreshes the block's IOs and icon from its type after the completion list is
				// shown, so both match the block type.
				block.BlockIOs = ((ILadderEditorHost)this._editor).GetBlockIOs(block.Type);
				block.BlockIcon = ((ILadderEditorHost)this._editor).GetBlockIcon(block.Type) as System.Windows.ComponentResourceKey;
			}

			return true;
		}

		/// <summary>
		/// In debug mode a click edits the live value; otherwise it offers variable completion.
		/// Contacts and data cells follow the same rule.
		/// </summary>
		public bool VisitCoil(Coil coil)
		{
			if (this._editor.IsDebugMode)
			{
				ShowVariableValue(coil);
			}
			else
			{
				this.ShowVariableAutoComplete(coil);
			}
			return true;
		}

		public bool VisitComment(Comment comment)
		{
			return true;
		}

		public bool VisitContact(Contact contact)
		{
			if (this._editor.IsDebugMode)
			{
				ShowVariableValue(contact);
			}
			else
			{
				this.ShowVariableAutoComplete(contact);
			}
			return true;
		}

		public bool VisitData(Data data)
		{
			if (this._editor.IsDebugMode)
			{
				ShowVariableValue(data);
			}
			else
			{
				this.ShowVariableAutoComplete(data);
			}
			return true;
		}

		public bool VisitJump(Jump jump)
		{
			// Jump labels can be chosen only while editing, so a click in debug mode does nothing.
			if (!this._editor.IsDebugMode)
			{
				this.ShowJumpAutoComplete(jump);
			}
			return true;
		}

		public bool VisitLine(Line line)
		{
			return true;
		}

		public bool VisitNetwork(Network network)
		{
			return true;
		}

		public bool VisitRail(Rail rail)
		{
			return true;
		}

		public bool VisitBranch(Branch branch)
		{
			return true;
		}
		#endregion

		/// <summary>
		/// A <see cref="ValueModel"/> instance designed to provide raw and literal
		/// values for the <see cref="ProgramLabelsPresenter"/>
		/// </summary>
		/// <remarks>Because the <see cref="Jump"/> model does not host <see cref="Argument"/> models
        /// this class is required to simulate the argument.</remarks>
        private class ProgramLabelsValueModel : ValueModel
		{
			// The node model that this instance represents
			private Jump _node;

			/// <summary>
			/// Initializes a new instance of the <see cref="ProgramLabelsValueModel" /> class.
			/// </summary>
			/// <param name="node">The node.</param>
			public ProgramLabelsValueModel(Jump node)
				: base(node.Text)
			{
				this._node = node;
				// Validates the jump's current text at once, so an invalid label is flagged as
				// soon as the popup opens.
				this.ValidateValue(this);
			}

			/// <summary>
			/// Takes the RawValue and sets it into the cell model,
            /// to be handled by the current <see cref="IElementModel"/> instance.
			/// </summary>
			/// <remarks>Once the cell model has been modified, 
			/// the editor control needs to be notified to perform any required updates and perform any required checking of the value.
			/// </remarks>
			public void ApplyValue()
			{
				// Writes the chosen label straight back into the jump's text.
				this._node.Text = this.RawValue;
			}
        }
    }
}
