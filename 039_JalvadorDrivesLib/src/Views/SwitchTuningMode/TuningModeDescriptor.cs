/*
 * Wraps one tuning mode choice for binding and ties its IsSelected flag to the NewTuningMode value
 * of a shared v.SwitchTuningMode model. Several descriptors share one model, so selecting one
 * writes its ID there. The model's change event then makes every descriptor re-report IsSelected.
 * Dispose removes that event handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Jalvador.BaseLib;
using v = Jalvador.DrivesLib.Models.Functions.SwitchTuningMode;

namespace Jalvador.DrivesLib.Views.SwitchTuningMode
{
    public class TuningModeDescriptor : NotifyPropertyChangedBase, IDisposable
    {
        public TuningModeDescriptor(string id, IEnumerable<string> altIDs, string displayName, string description, ResourceKey iconBigKey, v.SwitchTuningMode mode)
        {
            ID = id;
            AltIDs = altIDs;
            DisplayName = displayName;
            Description = description;
            IconBigKey = iconBigKey;
            Model = mode;
            Model.PropertyChanged += OnModelPropertyChanged;
        }

        public string ID { get; private set; }

        public IEnumerable<string> AltIDs { get; private set; }

        public string DisplayName { get; private set; }

        public string Description { get; }

        public ResourceKey IconBigKey { get; private set; }

        private v.SwitchTuningMode Model { get; set; }

        public bool IsSelected
        {
            get
            {
                // True when the model's NewTuningMode equals ID or any entry of AltIDs.
                return (Model != null && Model.NewTuningMode == ID)
                    || (AltIDs != null && AltIDs.FirstOrDefault(m => m == Model.NewTuningMode) != null);
            }
            set
            {
                if (IsSelected != value)
                {
                    // Setting false is ignored; a descriptor is deselected only when another one
                    // writes its ID. With descriptors "1" and "5", selecting "5" sets
                    // NewTuningMode to "5", and "1" then reports false.
                    if (value)
                    {
                        Model.NewTuningMode = ID;
                    }
                }
            }
        }

        public void Dispose()
        {
            // A second call finds Model null and does nothing.
            if (Model != null)
            {
                Model.PropertyChanged -= OnModelPropertyChanged;
                Model = null;
            }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NewTuningMode")
            {
                NotifyPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
