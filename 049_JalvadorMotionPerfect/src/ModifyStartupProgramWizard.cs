/*
 * Builds a two-page wizard that selects drives on the controller's modules and edits the STARTUP
 * program's header section. DevicesContext owns the dialog, the variable table read from that
 * section, the flat device list bound by the selection page, and one editor per selected module
 * Id. Selecting devices rebuilds the editors and their pages, which are inserted between the
 * selection page and the confirmation page. On finish, editor variables are merged and written
 * back before each editor applies its changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Jalvador.MotionPerfect.LocalResources;
using System.ComponentModel;
using System.Reflection;
using Pelrorix.Windows.Controls;


namespace Jalvador.MotionPerfect
{
  public class ModifyStartupProgramWizard
  {
    /// <summary>
    /// Only the dialog is returned; the context stays reachable through the pages' data contexts
    /// and event handlers.
    /// </summary>
    public static WizardDialog CreateWizardDialog(IProgramSectionEditHelper startupProgramEditHelper, IController controller)
    {
      DevicesContext context = new DevicesContext(startupProgramEditHelper, controller);
      return context.Wizard;
    }

    /// <summary>
    /// Groups the devices of one controller module so that the whole module can be selected or
    /// cleared at once.
    /// </summary>
    public class ModuleInfo : NotifyPropertyChangedBase
    {
      public ControllerModule Module { get; private set; }
      public string Description { get; private set; }
      /// <summary>
      /// The getter is true when at least one device is selected, so a module with no devices reads
      /// false. The setter pushes the value down to every device.
      /// </summary>
      public bool IsSelected { get { return _deviceInfos.Any(di => di.IsSelected); } set { foreach (var di in _deviceInfos) { di.IsSelected = value; } } }
      private List<DeviceInfo> _deviceInfos = new List<DeviceInfo>();
      public List<DeviceInfo> DeviceInfos { get { return _deviceInfos; } }
      public ModuleInfo(ControllerModule module)
      {
        this.Module = module;
        if (module == null) 
          throw new ArgumentNullException("module");
        this.Description = string.Format(StringTable.Str_0_ModuleOnSlot_1_, module.ShortName, module.Slot);
      }
      public DeviceInfo AddDevice(IIntelligentDevice device, IIntelligentAxis axis)
      {
        if (device == null) throw new ArgumentNullException("device");
        // Only devices whose parent is this module's control are accepted.
        if (device.Parent != this.Module.Control) throw new ArgumentException(StringTable.StrDeviceIsNotConnectedTheSameModule, "device");
        DeviceInfo di = new DeviceInfo(device, axis, this);
        // A device's selection change is re-raised as this module's IsSelected change, so bindings
        // on the module refresh.
        di.PropertyChanged += OnDeviceInfo_PropertyChanged;
        _deviceInfos.Add(di);
        return di;
      }
      private void OnDeviceInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        if (e.PropertyName == nameof(IsSelected))
          NotifyPropertyChanged(nameof(IsSelected));
      }
    }
    public class DeviceInfo : NotifyPropertyChangedBase
    {
      public ModuleInfo ModuleInfo { get; private set; }
      public IIntelligentDevice Device { get; private set; }
      public IIntelligentAxis Axis { get; private set; }
      /// <summary>
      /// Devices start selected, so every discovered device is processed unless the user clears it.
      /// </summary>
      bool _isSelected = true;
      public bool IsSelected { get { return _isSelected; } set { if (_isSelected != value) { _isSelected = value; NotifyPropertyChanged(nameof(IsSelected));  } } }
      public DeviceInfo(IIntelligentDevice device, IIntelligentAxis axis, ModuleInfo moduleInfo) { Device = device; this.Axis = axis; this.ModuleInfo = moduleInfo; }
    }

    /// <summary>
    /// Holds the wizard state that both pages bind to and rebuilds the editor pages whenever the
    /// selection changes.
    /// </summary>
    public class DevicesContext : NotifyPropertyChangedBase
    {
      IController _controller;
      IProgramSectionEditHelper _startupProgramEditHelper;
      WizardDialog _wizard;
      ModifyStartupProgramWizardPage_SelectDevices _devicesPage;
      ModifyStartupProgramWizardPage_FinalConfirm _finalPage;

      public WizardDialog Wizard { get { return _wizard; } }

      private List<ModuleInfo> _moduleInfos = new List<ModuleInfo>();
      private List<ModuleInfo> ModuleInfos { get { return _moduleInfos; } }
      private ObservableCollectionEx<DeviceInfo> _deviceInfos = new ObservableCollectionEx<DeviceInfo>();
      public ObservableCollectionEx<DeviceInfo> DeviceInfos { get { return _deviceInfos; } }
      public bool AnyDeviceSelected { get { return DeviceInfos.Any(di => di.IsSelected); } }
      public List<IStartupProgramEditor> Editors { get { return _editors; } }
      public int CurrentModule { get { return _currentModule; } set { if (_currentModule != value) { _currentModule = value; NotifyPropertyChanged(nameof(CurrentModule)); } } }

      public DevicesContext(IProgramSectionEditHelper startupProgramEditHelper, IController controller)
      {
        _startupProgramEditHelper = startupProgramEditHelper;
        _controller = controller;
        _wizard = new WizardDialog(null);
        _wizard.Cancel += OnCancel;

        _wizard.Width = 800;
        _wizard.Height = 600;  
        _wizard.Title = StringTable.StrModifySTARTUPProgram;

        // Editor pages are later inserted between these two pages, so the selection page must be
        // added before the final page.
        _devicesPage = new ModifyStartupProgramWizardPage_SelectDevices(_wizard, this);
        _wizard.AddPage(_devicesPage);

        _finalPage = new ModifyStartupProgramWizardPage_FinalConfirm(_wizard, this);
        _wizard.AddPage(_finalPage);

        PopulateVariables();
      }
      const string _tagHeaderSection = "Header Section";
      /// <summary>
      /// Maps a variable type to its variable names, both matched case-insensitively, for the
      /// header section of the program.
      /// </summary>
      Dictionary<string, HashSet<string>> _variables = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
      void PopulateVariables()
      {
        _variables.Clear();
        foreach (var kv in _startupProgramEditHelper.GetVariables(_tagHeaderSection))
          _variables.Add(kv.Key, kv.Value);
      }
      /// <summary>
      /// Merges every editor's declared variables into the table read at construction, creating a
      /// name set for a new type. Duplicate names collapse in the set. The table is written back
      /// only if it holds at least one type.
      /// </summary>
      void AddVariables()
      {
        foreach (var e in _editors)
        {
          var alledvars = e.Variables;
          if (alledvars != null && alledvars.Any())
          {
            foreach (var v in alledvars)
            {
              HashSet<string> l;
              if (!_variables.TryGetValue(v.Type, out l))
                _variables[v.Type] = l = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
              l.Add(v.Name);
            }
          }
        }

        if (_variables.Count > 0)
          _startupProgramEditHelper.SetVariables(_variables, _tagHeaderSection);
      }

      public void PopulateDevices()
      {
        // Discovery runs once: the page calls this on every activation, and later calls return
        // while both lists are filled.
        if (ModuleInfos.Any() && DeviceInfos.Any()) 
          return;

        // Discovery runs as a cancelable background operation, initialising modules and devices
        // that are not yet initialised.
        CancelableOperation.ExecuteInThread((oc) =>
        {
          CancelableOperation.Progress.LogMessage(StringTable.StrInitializingDevices___);

          foreach (ControllerModule module in _controller.Modules)
          {
            if (module.StaticData.ControlsDrives)
            {
              var moduleControl = module.Control;
              if (moduleControl.IsInitialized == false)
                moduleControl.Initialize(false, false, oc);
              if (moduleControl.IsInitialized == true)
              {
                // A module is listed only if it can modify STARTUP and has child devices; devices
                // that still fail to initialise are skipped.
                if (moduleControl.CanModifySTARTUP && moduleControl.Children != null && moduleControl.Children.Count() > 0)
                {
                  var mi = new ModuleInfo(module);
                  _moduleInfos.Add(mi);
                  foreach (var device in moduleControl.Children.OfType<IIntelligentDevice>())
                  {
                    if (device.IsInitialized == false)
                      device.Initialize(false, false, oc);
                    if (device.IsInitialized == true)
                    { 
                      // One entry is made per axis driven by the device. With no such axis, the
                      // one-element null array yields a single entry whose axis is null.
                      var axes = moduleControl.Axes.Where(a => a.Drive == device);
                      if (!axes.Any())
                        axes = _noAxes;
                      foreach (var axis in axes)
                      { 
                        var di = mi.AddDevice(device, axis);
                        // The context also watches each device, so the page's next-button state
                        // and the editor set follow the selection.
                        di.PropertyChanged += OnDeviceInfo_PropertyChanged;
                        DeviceInfos.Add(di);
                      }
                    }
                  }
                }
              }
            }
          }
        }, new SimpleCommunicationsContext(), 500);

        PopulateEditors(false);
      }

      private void OnDeviceInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        if (e.PropertyName == nameof(DeviceInfo.IsSelected))
        {
          NotifyPropertyChanged(nameof(AnyDeviceSelected));
          // The rebuild reuses cached editors, so edits made on existing editor pages survive a
          // selection change.
          PopulateEditors(true);
        }
      }
      List<IStartupProgramEditor> _editors = new List<IStartupProgramEditor>();
      List<IStartupProgramEditor> _editorsCache = new List<IStartupProgramEditor>();
      /// <summary>
      /// With reuseCached, the current editors are moved to the cache and taken back by module Id.
      /// Without it, the cache is emptied and fresh editors are created.
      /// </summary>
      void PopulateEditors(bool reuseCached)
      {
        if (reuseCached)
          _editorsCache.AddRange(_editors);
        else
          _editorsCache.Clear();

        _editors.Clear();

        
        // Removes every page between the selection page and the final page, leaving only those two
        // before editor pages are reinserted.
        int pos = _wizard.IndexOfPage(_devicesPage) + 1;
        while (_wizard.IndexOfPage(_finalPage) > pos)
          _wizard.RemovePage(pos);

        // Modules sharing an Id share one editor. For example, two modules with the same Id in
        // different slots give one editor that receives the selected devices of both.
        foreach (var g in _moduleInfos.GroupBy(mi => mi.Module.Id))
        {

          if (g.Any(mi => mi.IsSelected))
          {
            var moduleId = g.Key;
            var dd = ModuleDescriptorRegistry.SafeGetDescriptor(moduleId);
            if (dd != null)
            {
              IStartupProgramEditor editor = null;
              if (reuseCached)
              {
                editor = _editorsCache.FirstOrDefault(e => e.ModuleId == moduleId);
                if (editor != null)
                  _editorsCache.Remove(editor);
              }
              if (editor == null)
                editor = dd.CreateStartupProgramEditor(_wizard, _startupProgramEditHelper);
              if (editor != null)
              {
                // Only selected (device, axis) pairs are passed. An editor that rejects them gets
                // neither a place in the list nor a page.
                if (editor.AssignDevicesForProcessing(g.SelectMany(mi => mi.DeviceInfos, (mi, di) => new { mi = mi, di = di }).Where(a => a.di.IsSelected).Select(a => Tuple.Create(a.di.Device, a.di.Axis))))
                {
                  _editors.Add(editor);
                  var page = editor.WizardPage;
                  if (page != null)
                    _wizard.InsertPage(page, pos++, false);
                }
              }
            }
          }
        }
      }
      public void ApplyAllChanges()
      {
        // Variables are written first, then each editor applies its own changes.
        AddVariables();
        foreach (var pce in _editors)
          pce.ApplyChanges();        
      }
      void OnCancel(object sender, CancelEventArgs e)
      {
        if (CancelableOperation.DisplayMessageIfAnyOperationsInProgress(_wizard))
        {
          e.Cancel = true; //Cancel dialog close since a CancelableOperation is currently in progress
        }
        else
        {
          // A missing DialogResult counts as not accepted. Only then, and only if some editor has
          // changes, is the user asked; any answer but Yes keeps the dialog open.
          if (!(Wizard.DialogResult ?? false))
          {
            //the Wizard got cancelled, ensure the user is aware that all the changes he potentially made will not be applied
            if (_editors.Any(ed => ed.HasChanges))
            {
              var res = MPMessageBox.Show(MPMessageBox.Outlook.Warning, _wizard, StringTable.StrModifySTARTUPProgram, StringTable.StrWARNINGAllChangesWillBeDiscarded___, TaskDialogButton.YesNo, TaskDialogResult.No);
              e.Cancel = (res != TaskDialogResult.Yes);
            }
          }
        }
      }
      /// <summary>
      /// Holds one null element, so a device without axes still produces exactly one entry.
      /// </summary>
      private static IIntelligentAxis[] _noAxes = new IIntelligentAxis[1];

      private int _currentModule;
    }
  }

}
