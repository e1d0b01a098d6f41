using System.Collections.Generic;
using System.ComponentModel;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
    /// <summary>
    /// The controller axis index one module of a device profile is set up for. An axis linked to a
    /// base axis follows it at its offset: base 4 and offset 2 give 6. The index chosen is kept in
    /// the shared list of indices at the module's position, so the next profile built offers it
    /// again. -1 means not set.
    /// </summary>
    internal class AxisIndexConfig : NotifyPropertyChangedBase
    {
        private int _index;
        private readonly AxisIndexConfig _baseAxis;
        private readonly int _offset;
        private readonly IList<int> _indeces;
        private readonly int _position;

        public AxisIndexConfig(int index, AxisIndexConfig baseAxis, int offset, IList<int> indeces, int position, bool forcedReadOnly)
        {
            _baseAxis = baseAxis;
            _offset = offset;
            _indeces = indeces;
            _position = position;
            IsReadOnly = forcedReadOnly || baseAxis != null;
            _index = baseAxis != null && baseAxis.IsConfigured ? baseAxis.Index + offset : index;
            Store();

            if (_baseAxis != null)
                _baseAxis.PropertyChanged += OnBaseAxisPropertyChanged;
        }

        /// <summary>
        /// The axis index; following the base axis it is not set by itself.
        /// </summary>
        public int Index
        {
            get => _index;
            set
            {
                if (_index != value)
                {
                    _index = value;
                    Store();
                    NotifyPropertyChanged(nameof(Index));
                    NotifyPropertyChanged(nameof(IsConfigured));
                }
            }
        }

        public bool IsConfigured => _index >= 0;

        public bool IsReadOnly { get; }

        public AxisIndexConfig BaseAxis => _baseAxis;

        public int Offset => _offset;

        private void OnBaseAxisPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Index))
                Index = _baseAxis.IsConfigured ? _baseAxis.Index + _offset : -1;
        }

        private void Store()
        {
            if (_indeces == null || _position < 0)
                return;
            while (_indeces.Count <= _position)
                _indeces.Add(-1);
            _indeces[_position] = _index;
        }
    }
}
