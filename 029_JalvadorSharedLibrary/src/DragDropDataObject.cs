using System;
using System.Collections.Generic;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Drag data filled by several drag sources at once. Data set once under a format is read
    /// back as it is; data set several times under the same format is read back as an array of
    /// all of them, e.g. three dragged items that each set typeof(IGroupableItem) give an
    /// object[] of the three.
    /// </summary>
    public class DragDropDataObject : IDataObject
    {
        private readonly DataObject _data = new DataObject();
        private readonly Dictionary<string, List<object>> _values = new Dictionary<string, List<object>>();

        public object GetData(string format) => _data.GetData(format);

        public object GetData(Type format) => _data.GetData(format);

        public object GetData(string format, bool autoConvert) => _data.GetData(format, autoConvert);

        public bool GetDataPresent(string format) => _data.GetDataPresent(format);

        public bool GetDataPresent(Type format) => _data.GetDataPresent(format);

        public bool GetDataPresent(string format, bool autoConvert) => _data.GetDataPresent(format, autoConvert);

        public string[] GetFormats() => _data.GetFormats();

        public string[] GetFormats(bool autoConvert) => _data.GetFormats(autoConvert);

        public void SetData(object data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            SetData(data.GetType(), data);
        }

        public void SetData(string format, object data) => SetData(format, data, true);

        public void SetData(Type format, object data)
        {
            if (format == null)
                throw new ArgumentNullException(nameof(format));
            SetData(format.FullName, data, true);
        }

        public void SetData(string format, object data, bool autoConvert)
        {
            if (!_values.TryGetValue(format, out List<object> list))
            {
                list = new List<object>();
                _values.Add(format, list);
            }
            list.Add(data);
            _data.SetData(format, list.Count == 1 ? data : list.ToArray(), autoConvert);
        }
    }
}
