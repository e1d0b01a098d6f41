/*
 * Draws one ladder-diagram block cell: a framed rectangle with named input pins on the left, named
 * output pins on the right, a type label inside it, an instance label above it for function
 * blocks, and text lines for execute blocks. The constructor and the model's PropertyChanged
 * handler build one connection point per model input and output, and cache measured glyphs that
 * later sizing, drawing and hit tests read. MouseOver records the hovered grid row, column and
 * block edge. Click, GetAddElementMask, GetAddImageButtonSize and GetSelectedConnection then read
 * those fields, so hover (or CouldAddToLeftSide/RightSide, which set the same fields) must come
 * first. Width grows in whole cells until the widest text fits, and height adds up the rows taken
 * by connected neighbours.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.BaseLib;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.LadderEditorCore.Models;
using static Jalvador.SharedLibrary.DefaultSizes;
using Block = Jalvador.LadderEditorCore.Models.Block;

namespace Jalvador.LadderEditorCore
{
    internal class BlockView : VerticalCellView
    {
        /// <summary>
        /// Cached glyphs for the input names, in the same order as BlockInputs; the overlay reads
        /// them by a connection point's Index.
        /// </summary>
        private List<Views.CustomGlyph> _glyphMeasuresTextInputs = new List<Views.CustomGlyph>();
        /// <summary>
        /// Cached glyphs for the output names, in the same order as BlockOutputs.
        /// </summary>
        private List<Views.CustomGlyph> _glyphMeasuresTextOutputs = new List<Views.CustomGlyph>();
        private Views.CustomGlyph _glyphMeasuresTextType;
        private Views.CustomGlyph _glyphMeasuresTextInstance;
        /// <summary>
        /// One glyph per line of the execute block's code, drawn top to bottom in list order.
        /// </summary>
        private List<Views.CustomGlyph> _glyphMeasuresTextSTCode = new List<Views.CustomGlyph>();
        private Block _block;
        /// <summary>
        /// Grid row and column of the last hover, found by integer division of the pointer position
        /// by the preferred cell size.
        /// </summary>
        private int _mouseOverRow;
        private int _mouseOverColumn;
        /// <summary>
        /// Which block edge the pointer is near. Both start true; CouldAddToLeftSide and
        /// CouldAddToRightSide each set exactly one of them.
        /// </summary>
        private bool _insertOnRigthSide = true;
        private bool _insertOnLeftSide = true;

        internal override bool HasNextElementsOnSameRow { get { return true; } }
        internal override bool HasPreviousElementsOnSameRow { get { return true; } }
        internal bool IsOverInput { get; set; }
        internal bool IsOverOutput { get; set; }
        internal bool IsMouseOverType { get; set; }
        internal bool IsMouseOverSTCode { get; set; }
        internal bool IsAddEnabled { get; set; }
        /// <summary>
        /// Marks this view as a block when another view's CouldAddToLeftSide/RightSide tests its
        /// bits against the mask that view allows.
        /// </summary>
        public override AddElementMask ElementMaskValue { get { return AddElementMask.Block; } }

        public BlockView(Block block, NetworkView networkTopologyView, string id)
            : base(block, networkTopologyView, id)
        {
            _block = block;
            // Dispose removes this handler; until then the model keeps a reference to this view.
            _block.PropertyChanged += _block_PropertyChanged;
            // An empty type or instance is shown as "???", so the label still has a width and a
            // hover rectangle.
            _glyphMeasuresTextType = new Views.CustomGlyph(InstanceText(_block.Type, true), FontSize, TypeFaceName);
            _glyphMeasuresTextInstance = new Views.CustomGlyph(InstanceText(_block.Instance, true), FontSize, TypeFaceName);

            // One unlinked input point for each model input, in model order.
            for (int i = 0; i < _block.BlockInputs.Count(); i++)
            {
                _inputConnectionPoints.Add(new BaseConnectionPoint(null, this));
            }

            for (int i = 0; i < _block.BlockOutputs.Count(); i++)
            {
                // Output points carry their position i as index, which the overlay uses to find
                // the matching name glyph.
                _outputConnectionPoints.Add(new BlockConnectionPoint(this, null, i));
            }

            // Glyphs must exist before any sizing or drawing, since GetVisualWidth and
            // GetBlockRect read these lists.
            BuildIOGlyphs();
            BuildSTCodeGlyphs();
        }

        /// <summary>
        /// Drops every existing point together with its links and recreates unlinked ones from the
        /// current model counts; unlike the BlockIOs handler, it disposes no neighbouring views.
        /// </summary>
        internal override void GetConnectionPointsInvalidated()
        {
            _inputConnectionPoints.Clear();
            _outputConnectionPoints.Clear();

            for (int i = 0; i < _block.BlockInputs.Count(); i++)
            {
                _inputConnectionPoints.Add(new BaseConnectionPoint(null, this));
            }

            for (int i = 0; i < _block.BlockOutputs.Count(); i++)
            {
                _outputConnectionPoints.Add(new BlockConnectionPoint(this, null, i));
            }
        }

        private void BuildIOGlyphs()
        {
            // Cleared first so that a rebuild from PropertyChanged replaces entries and does not
            // append to them.
            _glyphMeasuresTextInputs.Clear();
            _glyphMeasuresTextOutputs.Clear();
            if (_block.BlockInputs.Any())
            {
                for (int i = 0; i < _block.BlockInputs.Count(); i++)
                {
                    Views.CustomGlyph gmt = new Views.CustomGlyph(_block.BlockInputs.ElementAt(i).Name, FontSize, TypeFaceName);
                    _glyphMeasuresTextInputs.Add(gmt);
                }
            }

            if (_block.BlockOutputs.Any())
            {
                for (int i = 0; i < _block.BlockOutputs.Count(); i++)
                {
                    Views.CustomGlyph gmt = new Views.CustomGlyph(_block.BlockOutputs.ElementAt(i).Name, FontSize, TypeFaceName);
                    _glyphMeasuresTextOutputs.Add(gmt);
                }
            }
        }

        private void BuildSTCodeGlyphs()
        {
            _glyphMeasuresTextSTCode.Clear();
            if (_block.BlockType == BlockType.Execute)
            {
                // Splits on '\n' only; Trim below removes a trailing '\r' from CRLF text. An empty
                // line still adds a glyph, so later lines keep their vertical slot.
                var splitted = _block.STCode.Split('\n');
                var position = 0;
                foreach (var lineContent in splitted)
                {
                    // Code lines use 80% of the label font size and get no "???" placeholder.
                    var gmt = new Views.CustomGlyph(InstanceText(lineContent.Trim(), false), FontSize * 0.8, TypeFaceName);
                    _glyphMeasuresTextSTCode.Add(gmt);
                    position++;
                }
            }
        }

        /// <summary>
        /// Static layer: the frame and short pin stubs. Labels, hover frames and add buttons are
        /// drawn in ReDrawOverlayCore.
        /// </summary>
        protected override void ReDrawCore(DrawingContext dc, Size availableSize)
        {
            base.ReDrawCore(dc, availableSize);

            Brush brushFace;
            Pen pen;

            if (IsSelected)
            {
                brushFace = Palette.BrushCellBlockFaceSelected;
                pen = Palette.PenSelected;
            }
            else
            {
                brushFace = Palette.BrushCellBlockFace;
                pen = Palette.PenNormal;
            }

            // Ten percent of one cell width; for a 100-wide cell, the frame is inset 10 on each
            // side and each pin stub is 10 long.
            double halfPadding = 0.1 * availableSize.Width;
            double heightHalf = availableSize.Height * 0.5;

            Rect rect = GetBlockRect(availableSize);

            dc.DrawRectangle(brushFace, pen, rect);

            foreach (IBaseConnectionPoint point in InputConnectionPoints)
            {
                // Pin stubs sit at the middle of the point's own visual row; row 2 with a 40-high
                // cell gives y = 2*40 + 20 = 100.
                double y = point.VisualRow * availableSize.Height + heightHalf;
                dc.DrawLine(pen, new Point(Left, y), new Point(Left + halfPadding, y));
            }

            foreach (IBaseConnectionPoint point in OutputConnectionPoints)
            {
                double y = point.VisualRow * availableSize.Height + heightHalf;
                dc.DrawLine(pen, new Point(Right - halfPadding, y), new Point(Right, y));
            }

            DrawPaddingLeft(dc, pen, availableSize);
            DrawPaddingRight(dc, pen, availableSize);
        }

        /// <summary>
        /// Overlay layer: instance label, pin names, add buttons, type label, code lines and the
        /// optional icon, in that order.
        /// </summary>
        protected override void ReDrawOverlayCore(DrawingContext dc, Size availableSize)
        {
            double halfPadding = 0.1 * availableSize.Width;
            double heightHalf;
            Rect rect;
            GlyphRun glyphRun;

            // Draw Block

            if (_block.BlockType == BlockType.FunctionBlock)
            {
                // Only function blocks show an instance label, placed above the frame by
                // GetVariableRectange.
                rect = GetVariableRectange(availableSize);

                if (IsMouseOverVariable)
                {
                    DrawFrameRect(dc, ref rect, 5, 5, 18, Palette.BrushMouseOverVariable, Palette.PenMouseOverVariable);
                }

                // The draw point is the rectangle's top plus the glyph height, i.e. its lower left
                // corner.
                glyphRun = _glyphMeasuresTextInstance.CreateGlyphRun(new Point(rect.Location.X, rect.Location.Y + _glyphMeasuresTextInstance.Height), _networkView);

                if (glyphRun != null)
                {
                    dc.DrawGlyphRun(Palette.BrushText, glyphRun);
                }
            }

            heightHalf = availableSize.Height * 0.5;
            foreach (IBaseConnectionPoint point in InputConnectionPoints)
            {
                // Skips points whose Index lies outside the model's input list, where ElementAt
                // would throw.
                if (point.Index >= 0 && point.Index < _block.BlockInputs.Count())
                {
                    var text = _block.BlockInputs.ElementAt(point.Index).Name;

                    var glyphMeasureText = _glyphMeasuresTextInputs.ElementAt(point.Index);

                    double y = point.VisualRow * availableSize.Height + heightHalf;
                    // Names start just inside the frame: past the left padding plus 2% of the
                    // width, then 2 more units.
                    double x = Left + halfPadding + (0.02 * availableSize.Width);

                    if (!string.IsNullOrEmpty(text))
                    {
                        glyphRun = glyphMeasureText.CreateGlyphRun(new Point(x + 2, y + glyphMeasureText.Height / 2.0), _networkView);

                        if (glyphRun != null)
                        {
                            dc.DrawGlyphRun(Palette.BrushText, glyphRun);
                        }
                    }

                    //#*: Don't draw [+] when is debugging
                    //#54:  Don't draw [+] over a dataView
                    if (!IsDebugging && !(point.SourceView is DataView))
                    {
                        // Input buttons pass the column left of the block (VisualColumn - 1),
                        // which GetAddImageButtonSize matches against the hovered column on the
                        // left side.
                        Size sizeToPass = GetAddImageButtonSize(point.VisualRow, VisualColumn - 1);
                        point.ReDrawCore(dc, sizeToPass, GetLeftWithPadding(), y);
                    }
                }
            }

            foreach (IBaseConnectionPoint point in OutputConnectionPoints)
            {
                if (point.Index >= 0 && point.Index < _block.BlockOutputs.Count())
                {
                    var text = _block.BlockOutputs.ElementAt(point.Index).Name;

                    var glyphMeasureText = _glyphMeasuresTextOutputs.ElementAt(point.Index);

                    double y = point.VisualRow * availableSize.Height + heightHalf;
                    // Output names are right-aligned by subtracting their own width. With Right
                    // 300, a 100-wide cell and a 40-wide name, x = 300 - 10 - 2 - 40 = 248, and
                    // the text starts at 246.
                    double x = Right - halfPadding - (0.02 * availableSize.Width) - glyphMeasureText.Width;

                    if (!string.IsNullOrEmpty(text))
                    {
                        glyphRun = glyphMeasureText.CreateGlyphRun(new Point(x - 2, y + glyphMeasureText.Height / 2.0), _networkView);

                        if (glyphRun != null)
                        {
                            dc.DrawGlyphRun(Palette.BrushText, glyphRun);
                        }
                    }

                    //#*: Don't draw [+] when is debugging
                    //#54:  Don't draw [+] over a dataView
                    if (!IsDebugging && !(point.DestinationView is DataView))
                    {
                        // Output buttons pass VisualColumn; GetAddImageButtonSize adds VisualWidth
                        // - 1 to reach the block's rightmost column.
                        Size sizeToPass = GetAddImageButtonSize(point.VisualRow, VisualColumn);
                        point.ReDrawCore(dc, sizeToPass, GetRightWithPadding(), y);
                    }
                }

            }

            // Draw Type
            if (!string.IsNullOrEmpty(_block.Type))
            {
                rect = GetTypeRectange(availableSize);

                if (IsMouseOverType)
                {
                    DrawFrameRect(dc, ref rect, 5, 5, 18, Palette.BrushMouseOverVariable, Palette.PenMouseOverVariable);
                }

                glyphRun = _glyphMeasuresTextType.CreateGlyphRun(new Point(rect.Location.X, rect.Location.Y + _glyphMeasuresTextType.Height), _networkView);

                if (glyphRun != null)
                {
                    dc.DrawGlyphRun(Palette.BrushText, glyphRun);
                }
            }

            //Draw the ST Code
            if (_block.BlockType == BlockType.Execute && _glyphMeasuresTextSTCode.Any())
            {
                var position = 0;

                foreach (var glModel in _glyphMeasuresTextSTCode)
                {
                    // Code lines start at 40% of the width and half a cell below Top, each one
                    // glyph height lower than the previous one.
                    GlyphRun gr = glModel.CreateGlyphRun(new Point(Left + (availableSize.Width * 0.4), Top + position * glModel.Height + (availableSize.Height * 0.5)), _networkView);
                    position++;
                    if (gr != null)
                    {
                        dc.DrawGlyphRun(Palette.BrushText, gr);
                    }
                }
            }

            // If have Icon
            if (_block.BlockIconImage != null)
            {
                Size blockIconImageSize = new Size(_block.BlockIconImage.Width, _block.BlockIconImage.Height);
                // The icon is centred horizontally and drawn 24 units high whatever its own
                // height; its top is the two label heights below Top, minus half the image height.
                double y = Top + _glyphMeasuresTextInstance.Height + _glyphMeasuresTextType.Height - (_block.BlockIconImage.Height * 0.5);
                dc.DrawImage(_block.BlockIconImage, new Rect(Left + (availableSize.Width * VisualWidth * 0.5) - (_block.BlockIconImage.Width * 0.5), y, blockIconImageSize.Width, 24));
            }
        }

        /// <summary>
        /// Returns the width in whole cells: the smallest count whose total width exceeds the type
        /// label plus 10, the instance label, and the pin-name width.
        /// </summary>
        internal override int GetVisualWidth()
        {
            double maxWidthInput = 0;
            double maxWidthOutput = 0;

            if (_glyphMeasuresTextInputs.Any())
            {
                foreach (Views.CustomGlyph gmt in _glyphMeasuresTextInputs)
                {
                    if (gmt.Width > maxWidthInput)
                    {
                        maxWidthInput = gmt.Width;
                    }
                }
            }

            if (_glyphMeasuresTextOutputs.Any())
            {
                foreach (Views.CustomGlyph gmt in _glyphMeasuresTextOutputs)
                {
                    if (gmt.Width > maxWidthOutput)
                    {
                        maxWidthOutput = gmt.Width;
                    }
                }
            }

            // Widest input name plus widest output name plus a 25-unit gap; for names 30 and 40
            // wide this is 95.
            var newWidth = maxWidthInput + maxWidthOutput + 25;

            // Execute blocks adjust the ST Code
            if (_block.BlockType == BlockType.Execute)
            {
                // Execute blocks widen to newWidth plus their widest code line plus 20, so the
                // code fits beside the pin names.
                double currentWidth = newWidth;
                foreach (Views.CustomGlyph gmt in _glyphMeasuresTextSTCode)
                {
                    if (currentWidth < (newWidth + gmt.Width + 20))
                    {
                        currentWidth = newWidth + gmt.Width + 20;
                    }
                }
                newWidth = currentWidth;
            }

            //Calculate the visual width
            int counter = 1;
            // Worked case: preferred width 50, type 60 wide, newWidth 95. Counter 1 fails (70 >=
            // 50), and counter 2 passes if the instance is also under 100, since 70 and 95 are
            // both below 100, so 2 is returned.
            while (_glyphMeasuresTextType.Width + 10 >= (counter * GetPreferredSize().Width) || _glyphMeasuresTextInstance.Width >= (counter * GetPreferredSize().Width) || newWidth >= (counter * GetPreferredSize().Width))
            {
                counter = counter + 1;
            }

            return counter;
        }

        /// <summary>
        /// Keeps the base result unless the text needs more cells; text width only ever widens the
        /// view.
        /// </summary>
        internal override void CalculateVisualWidth()
        {
            int futureWidth = this.GetVisualWidth();
            base.CalculateVisualWidth();

            if (VisualWidth < futureWidth)
            {
                VisualWidth = futureWidth;
            }
        }

        /// <summary>
        /// Height in rows is the larger of the rows stacked on the input side and on the output
        /// side, or the code-line estimate for execute blocks.
        /// </summary>
        internal override void CalculateHeight()
        {
            int inputs = 0;
            foreach (BaseConnectionPoint point in _inputConnectionPoints)
            {
                // A free pin counts as one row. A linked pin first recomputes its neighbour's
                // height, so that the value read below is current.
                if (point == null || point.SourceView == null)
                {
                    inputs++;
                }
                else
                {
                    (point.SourceView as CellView).CalculateHeight();
                    // Example: one free input plus one input fed by a view two rows high gives
                    // inputs = 3.
                    inputs += point.SourceView.VisualHeight;
                }
            }

            int outputs = 0;
            foreach (BaseConnectionPoint point in _outputConnectionPoints)
            {
                if (point == null || point.DestinationView == null)
                {
                    outputs++;
                }
                else
                {
                    (point.DestinationView as CellView).CalculateHeight();
                    outputs += point.DestinationView.VisualHeight;
                }
            }

            int stCodeLinesCounter = 0;
            if (_block.BlockType == BlockType.Execute)
            {
                //Calculate the number of lines in this block. Depends on the spaces within the string
                stCodeLinesCounter = _block.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length / 4;
            }

            VisualHeight = Math.Max(stCodeLinesCounter, Math.Max(inputs, outputs));
            // The model height is the larger pin count plus 2; with 3 inputs and 2 outputs it is
            // 5.
            Model.Height = _inputConnectionPoints.Count > _outputConnectionPoints.Count ? _inputConnectionPoints.Count + 2 : _outputConnectionPoints.Count + 2;
        }

        internal override void MouseOver(double x, double y)
        {
            IsMouseOverAddElement = false;
            var size = GetPreferredSize();
            // With a 40-high cell, y = 130 gives row 3.
            _mouseOverRow = (int)(y / size.Height);
            _mouseOverColumn = (int)(x / size.Width);

            int heightBasedOnScreenMode = 10;

            // Add-button hotspots are tested only on the block's top row or below it.
            if (_mouseOverRow >= VisualRow)
            {
                Size sizeToPass = GetAddImageButtonSize(_mouseOverRow, _mouseOverColumn);

                // Each edge band runs from 5 units before the edge to 5 units past the button
                // width.
                _insertOnRigthSide = x >= Right - 5 && x <= Right + sizeToPass.Width + 5;
                _insertOnLeftSide = x >= Left - 5 && x <= Left + sizeToPass.Width + 5;
                // On the left, the hotspot counts when some input on the hovered row is not fed by
                // a DataView. A block with no inputs instead uses a vertical band around the row
                // middle, button height plus 5 each way. The right side does the same with
                // outputs.
                IsMouseOverAddElement |= _insertOnLeftSide && (InputConnectionPoints.Any() ? InputConnectionPoints.Any(oc => oc.VisualRow == _mouseOverRow && !(oc.SourceView is DataView)) : y >= _mouseOverRow * size.Height + size.Height * 0.5 - sizeToPass.Height - 5 && y <= _mouseOverRow * size.Height + size.Height * 0.5 + sizeToPass.Height + 5);
                IsMouseOverAddElement |= _insertOnRigthSide && (OutputConnectionPoints.Any() ? OutputConnectionPoints.Any(oc => oc.VisualRow == _mouseOverRow && !(oc.DestinationView is DataView)) : y >= _mouseOverRow * size.Height + size.Height * 0.5 - sizeToPass.Height - 5  && y <= _mouseOverRow * size.Height + size.Height * 0.5 + sizeToPass.Height + 5);
            }

            Rect rect = GetVariableRectange(size);
            // The instance and type labels get a 5-unit tolerance on every side.
            IsMouseOverVariable = x >= rect.X - 5 && x <= rect.X + rect.Width + 5 && y >= rect.Y - 5 && y <= rect.Y + rect.Height + 5;

            Rect rect2 = GetTypeRectange(size);
            IsMouseOverType = x >= rect2.X - 5 && x <= rect2.X + rect2.Width + 5 && y >= rect2.Y - 5 && y <= rect2.Y + rect2.Height + 5;

            if (_block.BlockType == BlockType.Execute)
            {
                // Execute code counts as hovered from 10 below Top down through VisualHeight cell
                // heights.
                IsMouseOverSTCode = y >= Top + heightBasedOnScreenMode && y <= Top + heightBasedOnScreenMode + VisualHeight * GetPreferredSize().Height;
            }
            else
            {
                IsMouseOverSTCode = false;
            }
            
            base.MouseOver(x, y);
        }

        /// <summary>
        /// Outside debugging, a single click picks the first match among add button, instance label
        /// and type label; a double click on the code area edits it. In debugging, a double click
        /// navigates, except on execute blocks.
        /// </summary>
        internal override bool Click(int clickCount, MouseButtonEventArgs e)
        {
            bool result = false;
         
            if (IsDebugging == false)
            {
                if (clickCount == 1 && IsMouseOverAddElement)
                {
                    // Index of the pin on the hovered row, taken from the outputs when the right
                    // edge is flagged and from the inputs otherwise; -1 when the row has no pin.
                    var validCP = _insertOnRigthSide ? OutputConnectionPoints.FirstOrDefault(p => p.VisualRow == _mouseOverRow)?.Index : InputConnectionPoints.FirstOrDefault(p => p.VisualRow == _mouseOverRow)?.Index;
                    var args = new AddCellArgs
                    {
                        Mask = GetAddElementMask(),
                        AddLeft = _insertOnLeftSide,
                        ConnectionPointIndex = validCP ?? -1,
                    };

                    OnAddButtonClicked(this, args);
                    result = true;
                }
                else if (clickCount == 1 && IsMouseOverVariable)
                {
                    OnCellEditText(this, EventArgs.Empty);
                    result = true;
                }
                else if (clickCount == 1 && IsMouseOverType)
                {
                    OnBlockTypeEdit(this, EventArgs.Empty);
                    result = true;
                }
                else if (clickCount == 2 && IsMouseOverSTCode)
                {
                    OnCellEditText(this, EventArgs.Empty);
                    result = true;
                }
            }
            else if ((ProgramElement as Block).BlockType != BlockType.Execute && IsDebugging == true &&  clickCount == 2)
            { 
                OnBlockNavigate((ProgramElement as Block).Type, (ProgramElement as Block).Instance);
                result = true;
            }

            // The base click always runs as well, and its result is combined with this one.
            result |= base.Click(clickCount, e);
            return result;
        }

        /// <summary>
        /// The frame spans VisualWidth cells minus the padding. Its height stops half a row short
        /// of VisualHeight rows, at the last pin's middle, then adds half a name height and a
        /// margin so the last name fits.
        /// </summary>
        private Rect GetBlockRect(Size availableSize)
        {
            double halfPadding = 0.1 * availableSize.Width;
            // Uses the last glyph of the side with more pins, or of the inputs when the counts are
            // equal; Last() needs that list to have at least one entry.
            Views.CustomGlyph lastOutputName = _block.BlockInputs.Count() < _block.BlockOutputs.Count() ? _glyphMeasuresTextOutputs.Last() : _glyphMeasuresTextInputs.Last();
            double heightToDraw = VisualHeight * availableSize.Height - (availableSize.Height * 0.5) + (lastOutputName.Height * 0.5) + SmallMarginValue;
            return new Rect(Left + halfPadding, Top, VisualWidth * availableSize.Width - (halfPadding * 2), heightToDraw);
        }

        private Rect GetTypeRectange(Size availableSize)
        {
            // Type label is centred on the block's full width, 5 units below Top.
            return new Rect(Left + availableSize.Width * VisualWidth * 0.5 - _glyphMeasuresTextType.Width * 0.5, Top + 5, _glyphMeasuresTextType.Width, _glyphMeasuresTextType.Height);
        }

        protected override Rect GetVariableRectange(Size availableSize)
        {
            // Instance label is centred on the same width and placed above Top by its own height
            // plus 5.
            return new Rect(Left + (availableSize.Width * VisualWidth) * 0.5 - (_glyphMeasuresTextInstance.Width * 0.5), Top - _glyphMeasuresTextInstance.Height - 5, _glyphMeasuresTextInstance.Width, _glyphMeasuresTextInstance.Height);
        }

        internal override void OnDelete()
        {
            base.OnDelete();
        }

        /// <summary>
        /// Only the button under the pointer is drawn enlarged by the scale factor; every other
        /// button keeps the base size.
        /// </summary>
        private Size GetAddImageButtonSize(int row, int col)
        {
            // Left side matches the hovered column against col itself; right side against col +
            // VisualWidth - 1. With VisualColumn 3 and VisualWidth 2, that is 4.
            bool condition = IsMouseOverAddElement && _mouseOverRow == row && (_insertOnLeftSide ? _mouseOverColumn == col : _mouseOverColumn == col + VisualWidth - 1);
            double width = condition ? _addButtonImageSize.Width * _scaleAddButtonImageSize.Width : _addButtonImageSize.Width;
            double height = condition ? _addButtonImageSize.Height * _scaleAddButtonImageSize.Height : _addButtonImageSize.Height;
            return new Size(width, height);
        }

        /// <summary>
        /// Decides which element kinds may be added at the hovered edge and row, checking the
        /// narrower cases first and returning early.
        /// </summary>
        internal override AddElementMask GetAddElementMask()
        {
            // The following lines enable to add a new cell to the right of blocks
            // All block types has output availibility
            if (_insertOnRigthSide && _mouseOverRow != VisualRow)
            {
                return AddElementMask.DataOut | AddElementMask.PasteFromClipboard;
            }

            //Inserting on the left side of the block
            if (_insertOnLeftSide)
            {
                var connectionPoint = InputConnectionPoints.FirstOrDefault(p => p.VisualRow == _mouseOverRow);
                var index = connectionPoint?.Index ?? -1;
                //Insert data on for anything different than a BOOL, so STRING types or functionBlocks
                if (index >= 0 && _block.BlockInputs.ElementAt(index).Type != "BOOL")
                {
                    return AddElementMask.DataIn | AddElementMask.InvertedDataIn | AddElementMask.PasteFromClipboard;
                }

                //Check if the connection is free to add a contact
                if (_mouseOverRow != VisualRow && connectionPoint != null && connectionPoint.SourceView == null)
                {
                    // Refreshes the grid snapshot before reading Cells below.
                    _networkView.UpdateSnapshotCells();

                    for (int i = 0; i < LogicalColumn; i++)
                    {
                        if (_networkView.Cells.ContainsKey(connectionPoint.Row) && _networkView.Cells[connectionPoint.Row].ContainsKey(i)
                            && _networkView.Cells[connectionPoint.Row][i] != null
                            && _networkView.Cells[connectionPoint.Row][i].Any(x => !(x is RailView)))
                        {
                            return AddElementMask.DataIn | AddElementMask.InvertedDataIn | AddElementMask.PasteFromClipboard;
                        }
                    }
                }

                // An input already fed by a view that is not a DataView accepts only a contact.
                if (connectionPoint?.SourceView != null && !(connectionPoint.SourceView is DataView))
                {
                    return AddElementMask.Contact | AddElementMask.PasteFromClipboard;
                }
            }

            // Default set. The right edge adds coils and blocks, plus jump, return and data output
            // when the row's output is free; the left edge adds data inputs.
            AddElementMask result = AddElementMask.Contact;
            if (_insertOnRigthSide)
            {
                result |= AddElementMask.Coil | AddElementMask.Block | AddElementMask.ExecuteBlock | AddElementMask.RemoveAfter;

                var connectionpoint = OutputConnectionPoints.FirstOrDefault(p =>  p.VisualRow == _mouseOverRow);
                if (connectionpoint == null || connectionpoint.DestinationView == null)
                {
                    result |= AddElementMask.Jump | AddElementMask.Return | AddElementMask.DataOut;
                }
            }
            else
            {
                result |= AddElementMask.DataIn | AddElementMask.InvertedDataIn;
            }

            result |= AddElementMask.PasteFromClipboard;

            return result;
        }

        /// <summary>
        /// Empty or null text becomes "???" when a placeholder is requested, and an empty string
        /// otherwise.
        /// </summary>
        private string InstanceText(string text, bool placeholder)
        {
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }

            if (placeholder)
            {
                return "???";
            }

            return string.Empty;
        }

        private void _block_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Text changes rebuild every cached glyph, because label widths feed GetVisualWidth,
            // then ask the network view to redraw.
            if (e.PropertyName == "Type" || e.PropertyName == "Instance" || e.PropertyName == "STCode")
            {
                _glyphMeasuresTextType = new Views.CustomGlyph(InstanceText(_block.Type, true), FontSize, TypeFaceName);
                _glyphMeasuresTextInstance = new Views.CustomGlyph(InstanceText(_block.Instance, true), FontSize, TypeFaceName);
                BuildIOGlyphs();
                BuildSTCodeGlyphs();
                _networkView.UpdateAndRedrawCellGridView(false);
            }

            // A change in pin counts rebuilds the name glyphs, then grows or trims the point lists
            // from the end to match the model.
            if (e.PropertyName == "BlockIOs")
            {
                BuildIOGlyphs();
                BuildSTCodeGlyphs();
                while (_inputConnectionPoints.Count < _block.BlockInputs.Count())
                {
                    _inputConnectionPoints.Add(new BaseConnectionPoint(null, this));
                }

                // Remove from end
                while (_block.BlockInputs.Count() != _inputConnectionPoints.Count)
                {
                    _inputConnectionPoints[_block.BlockInputs.Count()].SourceView?.Dispose();
                    _inputConnectionPoints.RemoveAt(_block.BlockInputs.Count());
                }

                if (_outputConnectionPoints.Count < _block.BlockOutputs.Count())
                {
                    while (_outputConnectionPoints.Count < _block.BlockOutputs.Count())
                    {
                        // A new output's index is its position in the list at the time it is
                        // added.
                        _outputConnectionPoints.Add(new BlockConnectionPoint(this, null, _outputConnectionPoints.Count));
                    }
                }
                else
                {
                    // Remove from end
                    var nextViews = new Stack<ICellView>();
                    while (_block.BlockOutputs.Count() != _outputConnectionPoints.Count)
                    {
                        if (_outputConnectionPoints[_block.BlockOutputs.Count()].DestinationView != null)
                        {
                            CellView.TraverseNextCells(_outputConnectionPoints[_block.BlockOutputs.Count()].DestinationView, nextViews);
                        }

                        _outputConnectionPoints.RemoveAt(_block.BlockOutputs.Count());
                    }

                    _networkView.ProgramView.RemoveCells(nextViews);
                }    
                
                _networkView.UpdateAndRedrawCellGridView(false);
            }
        }

        public override T AcceptVisitor<T>(ICellViewVisitor<T> visitor)
        {
            return visitor.VisitBlockView(this);
        }

        internal override bool IsReplacableBy(CellView cellView)
        {
            return cellView is BlockView;
        }

        /// <summary>
        /// Simulates a hover on the left edge at the block's row plus index, then accepts the
        /// candidate only if every bit of its mask is allowed. This overwrites the hover fields
        /// that later Click and drawing read.
        /// </summary>
        public override bool CouldAddToLeftSide(ICellView cellView, int index)
        {
            _insertOnLeftSide = true;
            _insertOnRigthSide = false;
            _mouseOverRow = VisualRow + index;

            AddElementMask availableAddElements = GetAddElementMask();
            if((cellView.ElementMaskValue & availableAddElements) == cellView.ElementMaskValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same test for the right edge; it also leaves the hover fields set to that edge and row.
        /// </summary>
        public override bool CouldAddToRightSide(ICellView cellView, int index)
        {
            _insertOnRigthSide = true;
            _insertOnLeftSide = false;
            _mouseOverRow = VisualRow + index;

            AddElementMask availableAddElements = GetAddElementMask();

            if ((cellView.ElementMaskValue & availableAddElements) == cellView.ElementMaskValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first pin on the hovered row, on the flagged side, that is not linked to a
        /// DataView, or null when there is none.
        /// </summary>
        internal override IBaseConnectionPoint GetSelectedConnection()
        {
            return _insertOnLeftSide ?
                InputConnectionPoints.FirstOrDefault(oc => oc.VisualRow == _mouseOverRow && !(oc.SourceView is DataView)) :
                OutputConnectionPoints.FirstOrDefault(oc => oc.VisualRow == _mouseOverRow && !(oc.DestinationView is DataView));
        }

        public override void Dispose()
        {
            // Unsubscribed before the base disposes, so model changes no longer reach this view.
            _block.PropertyChanged -= _block_PropertyChanged;

            base.Dispose();
        }
    }
}
