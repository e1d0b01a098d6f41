/*
 * A WPF text block that shows an Intellisense parameter list and bolds one parameter inside it.
 * Changing DataSource stores the new list, clears the remembered selection and redraws for the
 * current ActiveIndex. Changing ActiveIndex goes through SetActiveIndex, which redraws only when
 * the bolded parameter actually changes. HighlightIndex does the drawing by rewriting the text of
 * three fixed runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    ///  Special control used to highlight specified argument in item parameters (as in classic Intellisense) </summary>
    public class IntellisenseParameterPresenter : TextBlock
    {
        #region DependencyProperties
        /// <summary>
        /// Each change of this property runs OnDataSourceChanged, which rebuilds the content
        /// through InitContent.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(IntellisenseItem.ParamList), typeof(IntellisenseParameterPresenter), new FrameworkPropertyMetadata(OnDataSourceChanged));

        public IntellisenseItem.ParamList DataSource
        {
            get => (IntellisenseItem.ParamList) this.GetValue(DataSourceProperty);
            set => this.SetValue(DataSourceProperty, value);
        }

        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (IntellisenseParameterPresenter) d;
            var value = e.NewValue as IntellisenseItem.ParamList;

            owner.InitContent(value);
        }

        public static readonly DependencyProperty ActiveIndexProperty = DependencyProperty.Register("ActiveIndex", typeof(int), typeof(IntellisenseParameterPresenter), new FrameworkPropertyMetadata(OnActiveIndexChanged));
        public int ActiveIndex
        {
            get => (int) this.GetValue(ActiveIndexProperty);
            set => this.SetValue(ActiveIndexProperty, value);
        }

        private static void OnActiveIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (IntellisenseParameterPresenter) d;
            var value = (int) e.NewValue;
            owner.SetActiveIndex(value);
        }
        #endregion DependencyProperties

        #region PrivateData
        private Run[] _inlines;
        private IntellisenseItem.ParamList _params;

        /// <summary>
        /// Index of the parameter currently drawn bold, or -1 for none, so SetActiveIndex can skip
        /// redundant redraws.
        /// </summary>
        private int _selected = -1;
        #endregion PrivateData

        public IntellisenseParameterPresenter()
        {
            // The runs hold the text before the active parameter, the parameter itself (bold) and
            // the text after it; only their Text changes later.
            _inlines = new Run[3];
            for (int i = 0; i < _inlines.Length; i++)
            {
                _inlines[i] = new Run();
            }

            _inlines[1].FontWeight = System.Windows.FontWeights.Bold;

            this.Inlines.AddRange(_inlines);
        }

        private void InitContent(IntellisenseItem.ParamList parms)
        {
            _params = parms;
            // HighlightIndex first draws ActiveIndex, or the plain text if it is out of range;
            // SetActiveIndex may then move the bold to the last parameter.
            _selected = -1;
            HighlightIndex(ActiveIndex);
            SetActiveIndex(ActiveIndex);
        }

        private void SetActiveIndex(int index)
        {
            if (_params == null || _params.Params.Count == 0)
            {
                return;
            }

            // Example: with Params.Count 2, MaxParamCount 5 and index 3, the last parameter (index
            // 1) stays bold; index 5 falls to the branch below and shows unbolded text.
            if (_params.Params.Count <= index && index < _params.MaxParamCount)
            {
                if (_selected != _params.Params.Count - 1)
                {
                    HighlightIndex(_params.Params.Count - 1);
                    _selected = _params.Params.Count - 1;
                }
            }
            else if (_selected != index)
            {
                HighlightIndex(index);
                _selected = index;
            }
        }

        private void HighlightIndex(int index)
        {
            if (_params != null && index >= 0 && index < _params.Params.Count)
            {
                // These Substring calls need StartPos and Length to lie within Text.
                _inlines[0].Text = _params.Text.Substring(0, _params.Params[index].StartPos);
                _inlines[1].Text = _params.Text.Substring(_params.Params[index].StartPos, _params.Params[index].Length);
                _inlines[2].Text = _params.Text.Substring(_params.Params[index].StartPos + _params.Params[index].Length);
            }
            else
            {
                // With no data or an out-of-range index, the whole text goes into the unbolded
                // third run.
                _inlines[0].Text = string.Empty;
                _inlines[1].Text = string.Empty;
                _inlines[2].Text = _params?.Text ?? string.Empty;
            }
        }
    }
}
