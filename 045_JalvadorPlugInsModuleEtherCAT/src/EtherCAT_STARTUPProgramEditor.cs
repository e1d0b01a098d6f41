using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Edits the EtherCAT section of the STARTUP program for the EtherCAT slaves the user picked
    /// in the "Modify STARTUP program" wizard: the CoE objects written to each of them when the
    /// controller starts (<see cref="EtherCATStartupSection"/>). Entries of slaves not picked stay
    /// as they are.
    /// </summary>
    internal class EtherCAT_STARTUPProgramEditor : NotifyPropertyChangedBase, IStartupProgramEditor
    {
        private readonly WizardDialog _dialog;
        private readonly IProgramSectionEditHelper _helper;
        private readonly List<EtherCATStartupSection.Entry> _otherEntries = new List<EtherCATStartupSection.Entry>();
        private EtherCAT_STARTUPProgramEditorPage _page;
        private bool _hasChanges;

        public EtherCAT_STARTUPProgramEditor(WizardDialog dialog, IProgramSectionEditHelper startupProgramEditHelper)
        {
            _dialog = dialog;
            _helper = startupProgramEditHelper ?? throw new ArgumentNullException(nameof(startupProgramEditHelper));
            Entries.CollectionChanged += OnEntriesChanged;
        }

        public int ModuleId => EtherCATPlugIn.ID;

        /// <summary>
        /// The section declares no variables of its own.
        /// </summary>
        public IEnumerable<VarNameAndType> Variables => Enumerable.Empty<VarNameAndType>();

        /// <summary>
        /// The slaves picked.
        /// </summary>
        public ObservableCollection<IIntelligentDevice> Devices { get; } = new ObservableCollection<IIntelligentDevice>();

        /// <summary>
        /// The values written to the slaves picked.
        /// </summary>
        public ObservableCollection<EtherCATStartupSection.Entry> Entries { get; } = new ObservableCollection<EtherCATStartupSection.Entry>();

        public bool HasChanges
        {
            get => _hasChanges;
            private set
            {
                if (_hasChanges != value)
                {
                    _hasChanges = value;
                    NotifyPropertyChanged(nameof(HasChanges));
                }
            }
        }

        /// <summary>
        /// Takes the EtherCAT slaves among the devices (an axis counts as its slave) and reads
        /// the section's entries; false when there are none to edit.
        /// </summary>
        public bool AssignDevicesForProcessing(IEnumerable<Tuple<IIntelligentDevice, IIntelligentAxis>> devices)
        {
            Devices.Clear();
            foreach (var device in devices.Select(d => SlaveOf(d.Item1) ?? SlaveOf(d.Item2)).Where(d => d != null).Distinct())
                Devices.Add(device);
            if (Devices.Count == 0)
                return false;

            Entries.Clear();
            _otherEntries.Clear();
            foreach (var entry in EtherCATStartupSection.Parse(_helper.GetSectionContent(EtherCATStartupSection.SectionName)))
            {
                if (Devices.OfType<EtherCATDevice>().Any(d => entry.IsOfDevice(d.Slot, d.Position)))
                    Entries.Add(entry);
                else
                    _otherEntries.Add(entry);
            }
            HasChanges = false;
            return true;
        }

        private static EtherCATDevice SlaveOf(IIntelligentDevice device)
        {
            return device as EtherCATDevice ?? (device as EtherCATAxis)?.Drive;
        }

        /// <summary>
        /// A new entry for the slave given.
        /// </summary>
        public EtherCATStartupSection.Entry AddEntry(EtherCATDevice device)
        {
            var entry = new EtherCATStartupSection.Entry(device.Slot, device.Position);
            Entries.Add(entry);
            return entry;
        }

        /// <summary>
        /// Writes the section: the other slaves' entries, then the picked slaves'; with none the
        /// section goes.
        /// </summary>
        public void ApplyChanges()
        {
            var lines = EtherCATStartupSection.Generate(_otherEntries.Concat(Entries));
            if (lines.Length == 0)
                _helper.RemoveSection(EtherCATStartupSection.SectionName);
            else
                _helper.SetSectionContent(EtherCATStartupSection.SectionName, lines);
            HasChanges = false;
        }

        public WizardPageBase WizardPage => _page ?? (_page = new EtherCAT_STARTUPProgramEditorPage(_dialog, this));

        private void OnEntriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var entry in e.OldItems?.OfType<EtherCATStartupSection.Entry>() ?? Enumerable.Empty<EtherCATStartupSection.Entry>())
                entry.PropertyChanged -= OnEntryChanged;
            foreach (var entry in e.NewItems?.OfType<EtherCATStartupSection.Entry>() ?? Enumerable.Empty<EtherCATStartupSection.Entry>())
                entry.PropertyChanged += OnEntryChanged;
            HasChanges = true;
        }

        private void OnEntryChanged(object sender, PropertyChangedEventArgs e)
        {
            HasChanges = true;
        }
    }
}
