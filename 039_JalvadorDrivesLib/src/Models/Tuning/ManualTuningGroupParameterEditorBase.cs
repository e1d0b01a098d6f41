/*
 * Groups the tuning block editors that apply to one control mode. The constructor keeps the blocks
 * that are in both the available list and the supported list, and asks the builder for an editor
 * for each. From then on it forwards loading, saving and read-only changes to every one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.DrivesLib.Models.Tuning
{
    public abstract class ManualTuningGroupParameterEditorBase : ParametersEditorBase
    {
        private readonly List<ParametersEditorBase> _editors = new List<ParametersEditorBase>();

        public ManualTuningGroupParameterEditorBase(string key, string name, ManualTuningParametersEditorsBuilder builder, IEnumerable<String> supportedTuningBlocks,
            IEnumerable<String> availableTuningBlocks) : base(key, name)
        {
            if (supportedTuningBlocks == null)
                throw new ArgumentNullException("supportedTuningBlocks");
            if (availableTuningBlocks == null)
                throw new ArgumentNullException("availableTuningBlocks");
            // Intersect keeps the order of the available list and drops duplicates, so editors
            // follow the mode's order. A block missing from either list gets no editor.
            foreach (var block in availableTuningBlocks.Intersect(supportedTuningBlocks))
            {
                var editor = builder.BuildEditor(block);
                // Copies the initial read-only state. OnReadOnlyChanged keeps it in step
                // afterwards.
                editor.ReadOnly = ReadOnly;
                _editors.Add(editor);
            }
        }

        public IEnumerable<ParametersEditorBase> Editors
        {
            get { return _editors; }
        }

        public override void LoadParameters()
        {
            _editors.ForEach(item => item.LoadParameters());
        }

        public override void SaveParameters()
        {
            _editors.ForEach(item => item.SaveParameters());
        }

        protected override void OnReadOnlyChanged()
        {
            base.OnReadOnlyChanged();
            _editors.ForEach(editor => editor.ReadOnly = ReadOnly);
        }

        /// <summary>
        /// Only the list is cleared, because the builder caches and disposes the editors and the
        /// same editor can belong to several groups.
        /// </summary>
        public override void Dispose()
        {
            _editors.Clear();
            base.Dispose();
        }
    }
}
