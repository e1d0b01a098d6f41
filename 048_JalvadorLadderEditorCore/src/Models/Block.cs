/*
 * Models a block cell whose kind is worked out from its Text. Empty text, or text starting with
 * "{", makes an Execute block that holds code lines. Text with a colon makes a FunctionBlock
 * written as instance:type, and any other text makes a Function named by the whole text. Instance,
 * Type and STCode parse Text on each read and rebuild it on each write, so every write passes
 * through the Text setter, which classifies the block again. Assigning BlockIOs sorts the pins
 * into inputs and outputs, puts a BOOL pin first on each side and sets Height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;

namespace Jalvador.LadderEditorCore.Models
{
    public class Block : Cell
    {
        #region Fields

        /// <summary>
        /// Set by the Text setter. Instance, Type and STCode read it to choose how Text is parsed,
        /// and setting it on its own does not rewrite Text.
        /// </summary>
        private BlockType _blockType;
        private IEnumerable<BlockIOInfo> _blocksIOs;

        private ComponentResourceKey _blockIcon;
        private ImageSource _blockIconImage;

        private List<BlockIOInfo> _blockOutputs = new List<BlockIOInfo>();
        private List<BlockIOInfo> _blockInputs = new List<BlockIOInfo>();

        #endregion

        #region Constructor

        public Block(Network owner)
            : base(owner)
        {
        }

        #endregion

        #region Properties

        public BlockType BlockType
        {
            get
            {
                return _blockType;
            }
            set
            {
                if (_blockType != value)
                {
                    _blockType = value;
                }
            }
        }

        public string Instance
        {
            get
            {
                // For "Motor1:Ctrl" this yields "Motor1". Split returns at least one part, so text
                // without a colon comes back whole.
                if (BlockType == BlockType.FunctionBlock)
                {
                    var splits = Text.Split(':');
                    return splits.Length == 0 ? string.Empty : splits[0];
                }

                return string.Empty;
            }

            set
            {
                if (BlockType == BlockType.FunctionBlock)
                {
                    Text = string.Format("{0}:{1}", value, Type);
                }
            }
        }

        public IEnumerable<BlockIOInfo> BlockIOs
        {
            get { return _blocksIOs; }
            set
            {
                if (_blocksIOs != value)
                {
                    _blocksIOs = value;
                    SetBlockInfo();

                    NotifyPropertyChanged("BlockIOs");
                }
            }
        }

        public IEnumerable<BlockIOInfo> BlockOutputs
        {
            get { return _blockOutputs; }
        }

        public IEnumerable<BlockIOInfo> BlockInputs
        {
            get { return _blockInputs; }
        }

        /// <summary>
        /// Refills both lists in BlockIOs order, and entries whose Kind is neither Input nor Output
        /// count as inputs. A null or empty BlockIOs leaves only the default pins added below.
        /// </summary>
        private void SetBlockInfo()
        {
            _blockInputs.Clear();
            _blockOutputs.Clear();

            if (BlockIOs != null && BlockIOs.Any())
            {
                foreach (var ioInfo in BlockIOs)
                {
                    if (ioInfo.Kind == BlockIOKind.Input)
                    {
                        _blockInputs.Add(ioInfo);
                    }
                    else if (ioInfo.Kind == BlockIOKind.Output)
                    {
                        _blockOutputs.Add(ioInfo);
                    }
                    else
                    {
                        _blockInputs.Add(ioInfo);
                    }
                }
            }

            // If the first input is missing or is not BOOL, an "En" input goes in at index 0, and
            // the same rule adds an "OK" output. So inputs (A:INT, B:BOOL) become En, A, B, while
            // (X:BOOL, A:INT) stay as given.
            if (!_blockInputs.Any() || _blockInputs.First().Type != "BOOL") _blockInputs.Insert(0, new BlockIOInfo() { Name = "En", Type = "BOOL", Kind = BlockIOKind.Input, });
            if (!_blockOutputs.Any() || _blockOutputs.First().Type != "BOOL") _blockOutputs.Insert(0, new BlockIOInfo() { Name = "OK", Type = "BOOL", Kind = BlockIOKind.Output, }); 

            // Execute blocks are always 3 high. Other blocks take the longer list plus 2, so 3
            // inputs (including En) and 2 outputs give a height of 5.
            Height = BlockType == BlockType.Execute ? 3 : (_blockInputs.Count > _blockOutputs.Count ? _blockInputs.Count : _blockOutputs.Count) + 2;
        }

        public ComponentResourceKey BlockIcon
        {
            get { return _blockIcon; }
            set
            {
                if (_blockIcon != value)
                {
                    _blockIcon = value;
                    SetBlockImage();
                }
            }
        }

        public ImageSource BlockIconImage
        {
            get { return _blockIconImage; }
        }

        private void SetBlockImage()
        {
            _blockIconImage = null;
            if (BlockIcon != null)
            {
                _blockIconImage = ImageHelper.LoadCurrentImageFromResources(BlockIcon);
            }
        }

        public string Type
        {
            get
            {
                if (BlockType == BlockType.FunctionBlock)
                {
                    var splits = Text.Split(':');
                    // For "Motor1:Ctrl" this yields "Ctrl". When there are more colons only the
                    // second part is used, so "a:b:c" yields "b".
                    return splits.Length > 1 ? splits[1] : string.Empty;
                }

                if (BlockType == BlockType.Function)
                {
                    return Text;
                }

                return string.Empty;
            }

            set
            {
                if (BlockType == BlockType.FunctionBlock)
                {
                    // Instance is parsed from the old Text before the write, so the instance part
                    // is kept.
                    Text = string.Format("{0}:{1}", Instance, value);
                }
                else if (BlockType == BlockType.Function)
                {
                    Text = value;
                }
            }
        }

        public string STCode
        {
            get
            {
                if (BlockType != BlockType.Execute)
                {
                    return string.Empty;
                }

                // Execute text holds "{ST", then one "ST:"-prefixed line per code line, then "}",
                // each on its own line. After the braces are stripped, the first four characters
                // ("ST" and a two-character newline) and the last two (the final newline) are cut.
                // That leaves "ST:a := 1;" and "ST:b := 2;" for the step below.
                var stCode = Text.TrimStart(new[] { '{' }).TrimEnd(new[] { '}' });
                if (stCode.StartsWith("ST" + Environment.NewLine))
                {
                    stCode = stCode.Substring(4);
                }

                if (stCode.EndsWith(Environment.NewLine))
                {
                    stCode = stCode.Substring(0, stCode.Length - 2);
                }

                // The "ST:" prefix is removed from the start of each line only.
                return string.Join(Environment.NewLine,
                    stCode.Split(new[] { Environment.NewLine }, StringSplitOptions.None)
                        .Select(s => s.StartsWith("ST:") ? s.Substring(3) : s)).Trim();
            }

            set
            {
                if (BlockType != BlockType.Execute)
                {
                    return;
                }

                // The value is compared with the parsed code, so a value equal to the current code
                // rewrites nothing and raises no notification.
                if (STCode != value)
                {
                    // The value is split on '\n' and any '\r' is trimmed from each line. Each line
                    // is mapped to "ST:" plus the line and handed to Format with NewLine. The
                    // result sits between "{ST" and "}" with a newline on each side; the doubled
                    // braces are literal braces.
                    Text = string.Format("{{ST{0}{1}{0}}}",
                        Environment.NewLine,
                        value.Split('\n').Format(
                            Environment.NewLine,
                            s => string.Format("ST:{0}", s.Trim('\r'))
                        )
                    );
                }
            }
        }

        public override string Text
        {
            get
            {
                return base.Text;
            }

            set
            {
                if (value != base.Text)
                {
                    base.Text = value;

                    // The STCode getter returns code only for Execute blocks, so STCode is
                    // announced when the block becomes one.
                    if (string.IsNullOrEmpty(value) || value.StartsWith("{"))
                    {
                        BlockType = BlockType.Execute;
                        NotifyPropertyChanged("STCode");
                    }
                    else
                    {
                        BlockType = BlockType.Function;
                        // Any text containing a colon splits into at least two parts, so
                        // "Motor1:Ctrl" becomes a FunctionBlock and "ADD" stays a Function.
                        if (!string.IsNullOrEmpty(value) && value.IndexOf(':') >= 0 && value.Split(':').Length > 1)
                        {
                            BlockType = BlockType.FunctionBlock;
                        }

                        if (BlockType == BlockType.FunctionBlock)
                        {
                            NotifyPropertyChanged("Instance");
                            NotifyPropertyChanged("Type");
                        }
                        else if (BlockType == BlockType.Function)
                        {
                            NotifyPropertyChanged("Type");
                        }
                    }
                }
            }
        }

        #endregion

        public override T AcceptVisitor<T>(IElementVisitor<T> visitor)
        {
            return visitor.VisitBlock(this);
        }
    }
}
