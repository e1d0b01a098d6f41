/*
 * Base for cells that show a runtime value in their text. It listens to the network view and
 * rebuilds the text whenever IsDebugging or ShowValueInText changes. While debugging with
 * ShowValueInText on, and with at least one provider, the text reads "base text = value" using the
 * first provider's value; otherwise it is the base text. When the text changes, ignoring case, or
 * no glyph exists yet, it raises the Text notification, builds a new measuring glyph and runs the
 * base update. Dispose removes the handler.
 */
using Jalvador.LadderEditorCore.Models;
using Jalvador.LadderEditorCore.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary;
using System.ComponentModel;

namespace Jalvador.LadderEditorCore
{
    internal abstract class CellViewWithRuntimeValue : CellView
    {
        /// <summary>
        /// Measures the current Text and is rebuilt whenever that text changes.
        /// </summary>
        protected CustomGlyph _glyphMeasuresText;
        public override string Text => _currentText;

        string _currentText = string.Empty;

        #region constructor

        public CellViewWithRuntimeValue(Cell model, NetworkView networkTopologyView, string id) : base(model, networkTopologyView, id)
        {
            // This handler keeps the view referenced by the network view until Dispose removes it.
            networkTopologyView.PropertyChanged += OnNetworkPropertyChanged;
            // The glyph is still null here, so this first call always sets the text and builds the
            // glyph.
            UpdateRuntimeValues();
        }

        private void OnNetworkPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "IsDebugging") || (e.PropertyName == "ShowValueInText"))
            {
                UpdateRuntimeValues();
            }
        }

        #endregion //constructor

        #region public methods

        public override void Dispose()
        {
            // The handler is removed only when NetworkView implements INotifyPropertyChanged.
            if (this.NetworkView is INotifyPropertyChanged propertyChanged)
            {
                propertyChanged.PropertyChanged -= OnNetworkPropertyChanged;
            }
            base.Dispose();
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Used to figure out the current TRUE / FALSE state of the contact
        /// There can only be one value provider for a contact so we will return the first
        /// </summary>
        /// <returns></returns>
        protected bool IsRuntimeValueTRUE()
        {
            // The result is false when there is no provider or when the first provider's value
            // does not parse as a boolean.
            var retVal = false;
            var valMon = _valueProviders?.FirstOrDefault();
            if (valMon != null)
            {
                return bool.TryParse(valMon.RuntimeValue, out retVal) && retVal;
            }
            return retVal;
        }

        #endregion

        protected override void UpdateRuntimeValues()
        {
            var newText = string.Empty;
            if (IsDebugging && ShowValueInText && _valueProviders?.FirstOrDefault() != null)
            {
                newText = $"{base.Text} = {_valueProviders?.FirstOrDefault().RuntimeValue}";
            }
            else
            {
                newText = base.Text;
            }
            // Because the comparison ignores case, a value that changes only in case does not
            // refresh the text or the glyph.
            if (!string.Equals(newText, _currentText, StringComparison.OrdinalIgnoreCase) || _glyphMeasuresText == null)
            {
                _currentText = newText;
                NotifyPropertyChanged("Text");
                _glyphMeasuresText = new CustomGlyph(Text, FontSize, TypeFaceName);
                base.UpdateRuntimeValues();
            }
        }

        protected override void CreateValueProviders(IList<IProcessVariable> valueProviders)
        {
            // Adds one provider, keyed by the model text; nothing is added when the host returns
            // null, and the base method is not called.
            var value = _networkView.ProgramView.Editor.Host.CreateValueProvider(Model.Text);
            if (value != null)
            {
                valueProviders.Add(value);
            }
        }
        internal override void CalculateVisualWidth()
        {
            base.CalculateVisualWidth();
        }
    }
}
