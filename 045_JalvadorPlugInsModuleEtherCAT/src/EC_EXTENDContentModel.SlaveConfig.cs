/*
 * Models one EtherCAT slave configuration as a chain of value entries, each constructed with the
 * entry before it as its predecessor. Some index entries carry change callbacks that look up a
 * shared configuration object in the model root by its index or name. The property setters for
 * those objects keep each object's user list current. The mailbox protocol entries form a
 * variable-length run in the chain, rebuilt from XML on load and edited through a combined string
 * with undo support, then relinked so that MbxRate follows the last one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XmlContentModel;
using Window = System.Windows.Window;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
  public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
  {
    public partial class SlaveConfig : EntryWithUsers<SlaveConfigCollection, SlaveConfig, Profile>, ISimilar<SlaveConfig>, IEntryWithIndex
    {
      public IntValueEntry<SlaveConfig> Dout { get; }
      public IntValueEntry<SlaveConfig> Ain { get; }
      public IntValueEntry<SlaveConfig> Aout { get; }
      public ValueEntry<SlaveConfig> MbxStartupProtocol { get; }
      /// <summary>
      /// Joins the values of the protocol entries in list order, so entries "A" and "B" give "A,B";
      /// an empty list gives an empty string.
      /// </summary>
      public string MbxProtocolsCombined { get { return String.Join(",", from mbxProto in MbxProtocols select mbxProto.Value); } }
      public IEnumerable<ValueEntry<SlaveConfig>> MbxProtocols { get { return _mbxProtocols; } }
      public IntValueEntry<SlaveConfig> MbxRate { get; }
      public ValueEntry<SlaveConfig> EscCfgIndex { get; }
      /// <summary>
      /// The setter runs only on a real change: it removes this slave from the old object's users,
      /// stores and announces the new value, then registers with the new object, so a slave is
      /// never listed as a user of two configs for the same role.
      /// </summary>
      public EscConfig EscConfig { get { return _escConfig; } private set { if (_escConfig != value) { if (_escConfig != null) _escConfig.RemoveUser(this); _escConfig = value; NotifyPropertyChanged(); if (_escConfig != null) _escConfig.AddUser(this); } } }
      public ValueEntry<SlaveConfig> SdoInitCmdIndex { get; }
      /// <summary>
      /// Same user bookkeeping as EscConfig; PDO configs below follow it too.
      /// </summary>
      public SdoInitCmdList SdoInitCmdList { get { return _sdoInitCmdList; } private set { if (_sdoInitCmdList != value) { if (_sdoInitCmdList != null) _sdoInitCmdList.RemoveUser(this); _sdoInitCmdList = value; NotifyPropertyChanged(); if (_sdoInitCmdList != null) _sdoInitCmdList.AddUser(this); } } }
      public ValueEntry<SlaveConfig> RxPdoIndex { get; }
      public PdoConfig RxPdoConfig { get { return _rxPdoConfig; } private set { if (_rxPdoConfig != value) { if (_rxPdoConfig != null) _rxPdoConfig.RemoveUser(this); _rxPdoConfig = value; NotifyPropertyChanged(); if (_rxPdoConfig != null) _rxPdoConfig.AddUser(this); } } }
      public ValueEntry<SlaveConfig> TxPdoIndex { get; }
      public PdoConfig TxPdoConfig { get { return _txPdoConfig; } private set { if (_txPdoConfig != value) { if (_txPdoConfig != null) _txPdoConfig.RemoveUser(this); _txPdoConfig = value; NotifyPropertyChanged(); if (_txPdoConfig != null) _txPdoConfig.AddUser(this); } } }
      public ControlWord ControlWord { get; }
      public CyclicData CyclicData { get; }
      public Dc Dc { get; }
      public Vr Vr { get; }
      public IntValueEntry<SlaveConfig> IdentificationReg134 { get; }
      public ValueEntry<SlaveConfig> SlotPdoIncrement { get; }
      public ValueEntry<SlaveConfig> SlotIndexIncrement { get; }

      /// <summary>
      /// Each entry is passed the one created just before it, so the order of these statements
      /// defines the sequence of entries; reordering them changes that chain.
      /// </summary>
      public SlaveConfig(SlaveConfigCollection container) : base(container, null, "SlvCfg", false)
      {
        Index = new IntValueEntry<SlaveConfig>(this, null, "Index", (ov, nv) => UpdateTitle());
        SlaveType = new ValueEntry<SlaveConfig>(this, Index, _keySlaveType);
        Axes = new IntValueEntry<SlaveConfig>(this, SlaveType, _keyAxes);
        Din = new IntValueEntry<SlaveConfig>(this, Axes, _keyDin);
        Dout = new IntValueEntry<SlaveConfig>(this, Din, _keyDout);
        Ain = new IntValueEntry<SlaveConfig>(this, Dout, _keyAin);
        Aout = new IntValueEntry<SlaveConfig>(this, Ain, _keyAout);
        CyclicData = new CyclicData(this, Aout);
        Dc = new Dc(this, CyclicData);
        ControlWord = new ControlWord(this, Dc);
        IdentificationReg134 = new IntValueEntry<SlaveConfig>(this, ControlWord, _keyIdentificationReg134);
        MbxStartupProtocol = new ValueEntry<SlaveConfig>(this, IdentificationReg134, _keyMbxStartupProtocol);
        // The list starts empty, so MbxRate is first linked straight after MbxStartupProtocol;
        // SetRawXML and UpdateMbxProtocolListLinks later insert the protocol entries between them.
        _mbxProtocols = new ObservableCollection<ValueEntry<SlaveConfig>>();
        MbxRate = new IntValueEntry<SlaveConfig>(this, MbxStartupProtocol, _keyMbxRate);
        // Whenever these index values change, the matching Update method resolves the new value
        // into a referenced object, or into null when nothing matches.
        EscCfgIndex = new ValueEntry<SlaveConfig>(this, MbxRate, _keyEscCfgIndex, (ov, nv) => UpdateEscConfig(nv));
        SdoInitCmdIndex = new ValueEntry<SlaveConfig>(this, EscCfgIndex, _keySdoInitCmdIndex, (ov, nv) => UpdateSdoInitCmdList(nv));
        RxPdoIndex = new ValueEntry<SlaveConfig>(this, SdoInitCmdIndex, _keyRxPdoIndex, (ov, nv) => UpdateRxPdoConfig(nv));
        TxPdoIndex = new ValueEntry<SlaveConfig>(this, RxPdoIndex, _keyTxPdoIndex, (ov, nv) => UpdateTxPdoConfig(nv));
        Vr = new Vr(this, TxPdoIndex);
        SlotPdoIncrement = new ValueEntry<SlaveConfig>(this, Vr, _keySlotPdoIncrement);
        SlotIndexIncrement = new IntValueEntry<SlaveConfig>(this, SlotPdoIncrement, _keySlotIndexIncrement);
      }

      /// <summary>
      /// After the base load, one entry is created for every matching child element and chained in
      /// document order. With two elements the chain becomes MbxStartupProtocol, p1, p2, MbxRate;
      /// with none, MbxRate follows MbxStartupProtocol directly.
      /// </summary>
      public override void SetRawXML(XElement rawXML)
      {
        base.SetRawXML(rawXML);
        _mbxProtocols.Clear();
        EntryBase prevEntry = MbxStartupProtocol;
        foreach (var rawMbxProto in RawXML.Elements(_keyMbxProtocols))
        {
          // Each entry raises a change for MbxProtocolsCombined, so bindings to the joined string
          // refresh when a single protocol value changes.
          ValueEntry<SlaveConfig> newEntry = new ValueEntry<SlaveConfig>(this, prevEntry, _keyMbxProtocols, (ov, nv) => NotifyPropertyChanged(nameof(MbxProtocolsCombined))) {TitleIsAlternative = false};
          newEntry.SetRawXML(rawMbxProto);
          _mbxProtocols.Add(newEntry);
          prevEntry = newEntry;
        }

        // Fixed at load time by the number of protocol elements read. It selects the splitting or
        // single-value branch in SetMbxProtocolsCombined.
        _multiMbxProtocols = _mbxProtocols.Count > 1;
        MbxRate.SetPrev(prevEntry);
        NotifyPropertyChanged(nameof(MbxProtocolsCombined));
      }
      
      private void UpdateMbxProtocolListLinks()
      {
        // To keep links valid after modification of list entries.
        EntryBase prevEntry = MbxStartupProtocol;
        foreach (var mbxProto in _mbxProtocols)
        {
          mbxProto.SetPrev(prevEntry);
          prevEntry = mbxProto;
        }
        MbxRate.SetPrev(prevEntry);
      }

      /// <summary>
      /// All changes are grouped into one undo step. The second delegate passed to
      /// AddSimpleUndoActionAndExecute reverses the change and the third performs it, as the add
      /// and remove pairs below show.
      /// </summary>
      public void SetMbxProtocolsCombined(string strMbxProtocolsCombined)
      {
        using (new UndoGroupScope(Model.UndoStack, "Modify MbxProtocols"))
        {
          // This step does nothing forward. Because undo runs in reverse order, its undo half runs
          // last and relinks the chain after every list change has been reverted.
          Model.AddSimpleUndoActionAndExecute(null, () => { UpdateMbxProtocolListLinks(); NotifyPropertyChanged(nameof(MbxProtocolsCombined)); }, _ => { });
          // A null or empty string removes every entry from the end, clearing each value before it
          // is taken out of the list.
          if (String.IsNullOrEmpty(strMbxProtocolsCombined))
          {
            while (MbxProtocols.Any())
            {
              var lastEntry = MbxProtocols.Last();
              lastEntry.Value = null;
              Model.AddSimpleUndoActionAndExecute(null, () => _mbxProtocols.Add(lastEntry), redo => _mbxProtocols.Remove(lastEntry));
            }
          }
          else if (_multiMbxProtocols)
          {
            // Splits with CommaSplitter, drops empty pieces and removes case-insensitive
            // duplicates. For example, "CoE,,coe,FoE" becomes ["CoE", "FoE"].
            string[] strMbxProtocolsArray = strMbxProtocolsCombined.Split(CommaSplitter, StringSplitOptions.RemoveEmptyEntries).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            
            // remove obsolete
            var existingMbxProtocols = _mbxProtocols.ToArray();
            foreach (ValueEntry<SlaveConfig> entry in existingMbxProtocols)
            {
              if (!strMbxProtocolsArray.Contains(entry.Value, StringComparer.OrdinalIgnoreCase))
              {
                entry.Value = null;
                // The position is captured so that undo puts the entry back where it was.
                var index = _mbxProtocols.IndexOf(entry);
                Model.AddSimpleUndoActionAndExecute(null, () => _mbxProtocols.Insert(index, entry), redo => _mbxProtocols.Remove(entry));
              }
            }
            // add new
            foreach (string strMbxProto in strMbxProtocolsArray)
            {
              if (!_mbxProtocols.Any(mbxProto => String.Equals(strMbxProto, mbxProto.Value, StringComparison.OrdinalIgnoreCase)))
              {
                // The new entry is linked after MbxStartupProtocol only for now. It is appended
                // after the kept entries, and the final step relinks the whole chain.
                ValueEntry<SlaveConfig> newEntry = new ValueEntry<SlaveConfig>(this, MbxStartupProtocol, _keyMbxProtocols) {Value = strMbxProto};
                Model.AddSimpleUndoActionAndExecute(null, () => _mbxProtocols.Remove(newEntry), redo => _mbxProtocols.Add(newEntry));
              }
            }
          }
          else
          {
            // Single-protocol mode keeps the whole string in one entry without splitting, so
            // "CoE,FoE" is stored as one value.
            while (_mbxProtocols.Count > 1)   // remove excess mbx protocol entries
            {
              var lastEntry = MbxProtocols.Last();
              lastEntry.Value = null;
              Model.AddSimpleUndoActionAndExecute(null, () => _mbxProtocols.Add(lastEntry), redo => _mbxProtocols.Remove(lastEntry));
            }

            if (_mbxProtocols.Count == 0)
            {
              ValueEntry<SlaveConfig> newEntry = new ValueEntry<SlaveConfig>(this, MbxStartupProtocol, _keyMbxProtocols) {Value = strMbxProtocolsCombined};
              Model.AddSimpleUndoActionAndExecute(null, () => _mbxProtocols.Remove(newEntry), redo => _mbxProtocols.Add(newEntry));
            }
            else // _mbxProtocols.Count== 1
              _mbxProtocols[0].Value = strMbxProtocolsCombined;
          }

          // Mirror of the first step: the relink and notification run forward, after all additions
          // and removals, and do nothing on undo.
          Model.AddSimpleUndoActionAndExecute(null, () => { }, redo => { UpdateMbxProtocolListLinks(); NotifyPropertyChanged(nameof(MbxProtocolsCombined)); });
        }
      }

      private void UpdateTitle()
      {
        // Rebuilt on every Index change through the callback set in the constructor.
        Title = String.Format(Properties.Localizable.StrSlaveConfig_0_, Index);
      }
      private void UpdateEscConfig(string value)
      {
        // Matches by Index only and takes the first hit. A null value or no match yields null,
        // which unregisters this slave through the setter.
        EscConfig = value != null ? Model.Root.EscConfigs.Entries.FirstOrDefault(sc=>sc.Index.Value == value) : null;
      }
      private void UpdateSdoInitCmdList(string value)
      {
        // Accepts either the list's Name or its Index, taking the first entry that matches either
        // one; the PDO lookups below work the same way.
        SdoInitCmdList = value != null ? Model.Root.SdoInitCmdLists.Entries.FirstOrDefault(list => list.Name.Value == value || list.Index.Value == value) : null;
      }
      private void UpdateRxPdoConfig(string value)
      {
        RxPdoConfig = value != null ? Model.Root.RxPdoConfigs.Entries.FirstOrDefault(pc => pc.Name.Value == value || pc.Index.Value == value) : null;
      }
      private void UpdateTxPdoConfig(string value)
      {
        TxPdoConfig = value != null ? Model.Root.TxPdoConfigs.Entries.FirstOrDefault(pc=>pc.Name.Value == value || pc.Index.Value == value) : null;
      }
    }

  }
}
