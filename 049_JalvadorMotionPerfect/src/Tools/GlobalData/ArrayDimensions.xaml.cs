/*
 * Lets the user enter up to three array dimensions as text and exposes them as a comma-separated
 * Dimensions string plus an Error string for the hosting dialog. DimensionCount decides how many
 * of Dim1, Dim2 and Dim3 are active. It is set by the in-place editors' edit-mode handlers, and
 * also from the number of parts when Dimensions is assigned. Every setter raises change
 * notifications for Error and Dimensions as well as for itself, because both are recomputed on
 * each read from the current fields. The OnVerifyValue handlers give per-field feedback while
 * editing, whereas Error checks the whole set, including the total element count.
 */
using System;
using System.Linq;
using System.Text;
using Jalvador.BaseLib;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// Editor for Array Dimensions for use from Table Editor and Data Editor dialogs.
    /// </summary>
    public partial class ArrayDimensions : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Largest allowed product of the active dimensions. Error adds a message only when the
        /// product exceeds it, so a product of exactly 65535 is accepted.
        /// </summary>
        private const int MAX_ARRAY_SIZE = 65535;
        /// <summary>
        /// How many of Dim1..Dim3 are in use. Text in fields beyond this count is kept but ignored
        /// by Error and Dimensions.
        /// </summary>
        private int _dimensionCount = 0;
        private string _dim1 = string.Empty;
        private string _dim2 = string.Empty;
        private string _dim3 = string.Empty;

        public ArrayDimensions()
        {
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Separates messages with CRLF, so the first message has no leading line break and each
        /// later one starts on its own line.
        /// </summary>
        private static void AppendError(StringBuilder sb, string error)
        {
            if (sb.Length == 0)
            {
                sb.Append(error);
            }
            else
            {
                sb.Append("\r\n");
                sb.Append(error);
            }
        }
        
        /// <summary>
        /// Rebuilt on every read. Each active dimension must parse as a positive int, and the
        /// product of the valid ones must not exceed MAX_ARRAY_SIZE. An empty result means the
        /// current input is acceptable.
        /// </summary>
        public string Error
        {
            get
            {
                StringBuilder error = new StringBuilder();
                int totalSize = 1;

                // Checks run from the third dimension down, so a multi-line message lists the
                // third-dimension problem first. A dimension that fails to parse contributes no
                // factor to totalSize.
                if (DimensionCount > 2)
                {
                    int val = 0;
                    if (!int.TryParse(Dim3, out val) || val <= 0)
                    {
                        AppendError(error, LocalResources.StringTable.StrInvalidThirdDimension);
                    }
                    else
                    {
                        totalSize *= val;
                    }
                }
                if (DimensionCount > 1)
                {
                    int val = 0;
                    if (!int.TryParse(Dim2, out val) || val <= 0)
                    {
                        AppendError(error, LocalResources.StringTable.StrInvalidSecondDimension);
                    }
                    else
                    {
                        totalSize *= val;
                    }
                }
                if (DimensionCount > 0)
                {
                    int val = 0;
                    if (!int.TryParse(Dim1, out val) || val <= 0)
                    {
                        AppendError(error, LocalResources.StringTable.StrInvalidFirstDimension);
                    }
                    else
                    {
                        totalSize *= val;
                    }
                }
                // Example: Dim1 = 300 and Dim2 = 300 with DimensionCount 2 give totalSize 90000,
                // which exceeds 65535 and adds the size message. 255 x 257 = 65535 passes.
                if (totalSize > MAX_ARRAY_SIZE)
                {
                    AppendError(error, string.Format(LocalResources.StringTable.StrMaxArraySizeIs_0_, MAX_ARRAY_SIZE));
                }
                return error.ToString();
            }
        }

        /// <summary>
        /// Yields an empty string when no dimensions are active or Error is non-empty, so callers
        /// only receive text that passed validation.
        /// </summary>
        public string Dimensions
        {
            get
            {
                if (DimensionCount == 0 || !string.IsNullOrEmpty(Error))
                {
                    return string.Empty;
                }
                // Takes the first DimensionCount entries and passes them to the Format extension
                // with a comma separator. For example, Dim1 "4", Dim2 "8" and Dim3 "2" with a
                // count of 2 contribute only "4" and "8".
                return new string[] { Dim1, Dim2, Dim3 }.Take<string>(DimensionCount).Format(",");
            }
            set
            {
                // Compares with the computed getter, so assigning text equal to the current valid
                // result does nothing.
                if (Dimensions != value)
                {
                    // Null or empty input only sets the count to zero; Dim1..Dim3 keep their text.
                    if (string.IsNullOrEmpty(value))
                    {
                        DimensionCount = 0;
                    }
                    else
                    {
                        // Each part is trimmed. For example, "10, 20" sets Dim1 to "10", Dim2 to
                        // "20" and then DimensionCount to 2. Fields past the number of parts are
                        // left unchanged.
                        string[] dimensions = value.Split(new char[] { ',' });
                        if (dimensions.Length > 2)
                        {
                            Dim3 = dimensions[2].Trim();
                        }
                        if (dimensions.Length > 1)
                        {
                            Dim2 = dimensions[1].Trim();
                        }
                        if (dimensions.Length > 0)
                        {
                            Dim1 = dimensions[0].Trim();
                        }
                        DimensionCount = dimensions.Length;
                        // Raised unconditionally here, because the DimensionCount setter stays
                        // silent when the count is unchanged.
                        NotifyPropertyChanged("DimensionCount");
                        NotifyPropertyChanged("Error");
                        NotifyPropertyChanged("Dimensions");
                    }
                }
            }
        }

        public int DimensionCount
        {
            get
            {
                return _dimensionCount;
            }
            set
            {
                // Equal values return early, so an edit-mode handler assigning the count it
                // already has does nothing.
                if (_dimensionCount != value)
                {
                    _dimensionCount = value;
                    NotifyPropertyChanged("DimensionCount");
                    NotifyPropertyChanged("Error");
                    NotifyPropertyChanged("Dimensions");
                    // Once the control is loaded, the editor for the last active dimension is
                    // switched into edit mode. A count of 0, or above 3, selects no editor.
                    if (IsLoaded)
                    {
                        if (_dimensionCount == 1)
                        {
                            __edit1.IsInEditMode = true;
                        }
                        else if (_dimensionCount == 2)
                        {
                            __edit2.IsInEditMode = true;
                        }
                        else if (_dimensionCount == 3)
                        {
                            __edit3.IsInEditMode = true;
                        }
                    }
                }
            }
        }

        public string Dim1
        {
            get
            {
                return _dim1;
            }
            set
            {
                // Error and Dimensions are derived from this field, so they are notified alongside
                // it. Dim2 and Dim3 follow the same pattern.
                if (_dim1 != value)
                {
                    _dim1 = value;
                    NotifyPropertyChanged("Dim1");
                    NotifyPropertyChanged("Error");
                    NotifyPropertyChanged("Dimensions");
                }
            }
        }
        
        public string Dim2
        {
            get
            {
                return _dim2;
            }
            set
            {
                if (_dim2 != value)
                {
                    _dim2 = value;
                    NotifyPropertyChanged("Dim2");
                    NotifyPropertyChanged("Error");
                    NotifyPropertyChanged("Dimensions");
                }
            }
        }

        public string Dim3
        {
            get
            {
                return _dim3;
            }
            set
            {
                if (_dim3 != value)
                {
                    _dim3 = value;
                    NotifyPropertyChanged("Dim3");
                    NotifyPropertyChanged("Error");
                    NotifyPropertyChanged("Dimensions");
                }
            }
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every call passes the property name explicitly. The CallerMemberName default would
        /// otherwise supply the calling member's name.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Entering edit mode on the first editor makes exactly one dimension active, so the editor
        /// the user opens decides how many dimensions the array has. Leaving edit mode changes
        /// nothing.
        /// </summary>
        private void InPlaceEditorControl1_EditMode(object sender, EventArgs e)
        {
            Jalvador.SharedLibrary.InPlaceEditorControl inPlaceEditorControl = sender as Jalvador.SharedLibrary.InPlaceEditorControl;
            if (inPlaceEditorControl != null && inPlaceEditorControl.IsInEditMode)
            {
                DimensionCount = 1;
            }
        }

        /// <summary>
        /// Opening the second editor makes two dimensions active.
        /// </summary>
        private void InPlaceEditorControl2_EditMode(object sender, EventArgs e)
        {
            Jalvador.SharedLibrary.InPlaceEditorControl inPlaceEditorControl = sender as Jalvador.SharedLibrary.InPlaceEditorControl;
            if (inPlaceEditorControl != null && inPlaceEditorControl.IsInEditMode)
            {
                DimensionCount = 2;
            }
        }

        /// <summary>
        /// Opening the third editor makes all three dimensions active.
        /// </summary>
        private void InPlaceEditorControl3_EditMode(object sender, EventArgs e)
        {
            Jalvador.SharedLibrary.InPlaceEditorControl inPlaceEditorControl = sender as Jalvador.SharedLibrary.InPlaceEditorControl;
            if (inPlaceEditorControl != null && inPlaceEditorControl.IsInEditMode)
            {
                DimensionCount = 3;
            }
        }

        /// <summary>
        /// Per-field check used while editing. It returns false with no message when this dimension
        /// is not active, so an inactive field shows no error text.
        /// </summary>
        private bool OnVerifyValue1(object sender, string value, ref string errorString)
        {
            errorString = string.Empty;
            if (DimensionCount == 0)
            {
                return false;
            }
            // An empty first field gets the "empty" message only when later dimensions exist. With
            // a count of 1 it falls through to the parse test and gets the invalid-value message
            // instead.
            if (string.IsNullOrEmpty(value) && DimensionCount > 1)
            {
                errorString = LocalResources.StringTable.StrFirstDimensionIsEmpty;
                return false;
            }
            int val = 0;
            // Accepts zero and larger values; Error separately requires each active dimension to
            // be at least 1.
            if (!int.TryParse(value, out val) || val < 0)
            {
                errorString = LocalResources.StringTable.StrInvalidValueForFirstDimension;
                return false;
            }
            return true;
        }

        private bool OnVerifyValue2(object sender, string value, ref string errorString)
        {
            errorString = string.Empty;
            if (DimensionCount < 2)
            {
                return false;
            }
            // An empty second field gets its own message only when a third dimension follows it.
            if (string.IsNullOrEmpty(value) && DimensionCount > 2)
            {
                errorString = LocalResources.StringTable.StrSecondDimensionIsEmpty;
                return false;
            }
            int val = 0;
            if (!int.TryParse(value, out val) || val < 0)
            {
                errorString = LocalResources.StringTable.StrInvalidValueForSecondDimension;
                return false;
            }
            return true;
        }

        private bool OnVerifyValue3(object sender, string value, ref string errorString)
        {
            errorString = string.Empty;
            if (DimensionCount < 3)
            {
                return false;
            }
            // The third field is the last possible one, so once it is active an empty value always
            // gets the "empty" message.
            if (string.IsNullOrEmpty(value))
            {
                errorString = LocalResources.StringTable.StrThirdDimensionIsEmpty;
                return false;
            }
            int val = 0;
            if (!int.TryParse(value, out val) || val < 0)
            {
                errorString = LocalResources.StringTable.StrInvalidValueForThirdDimension;
                return false;
            }
            return true;
        }
    }
}
